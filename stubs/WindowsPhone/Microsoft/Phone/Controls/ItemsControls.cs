// Stand-in for the phone's Microsoft.Phone.Controls.Pivot, PivotItem, Panorama, PanoramaItem and
// LongListSelector (its ItemsSource, the groups, kept as given). No swiping here: a panorama shows
// its default item (or its first).
using System;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class Pivot : ItemsControl
    {
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
    }

    public class Panorama : ItemsControl
    {
        public object DefaultItem { get; set; }

        public object SelectedItem
        {
            get { return DefaultItem ?? (Items.Count > 0 ? Items[0] : null); }
        }

        public int SelectedIndex
        {
            get { return SelectedItem != null ? Items.IndexOf(SelectedItem) : -1; }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class PanoramaItem : ContentControl
    {
    }

    public class LongListSelector : Control
    {
        private object selectedItem;

        public System.Collections.IEnumerable ItemsSource { get; set; }

        // A change raises SelectionChanged at once, as ListBox does.
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value)) return;
                selectedItem = value;
                SelectionChangedEventHandler handler = SelectionChanged;
                if (handler != null) handler(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}
