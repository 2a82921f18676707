// Stand-in for the phone's Microsoft.Phone.Controls.Pivot, PivotItem, Panorama, PanoramaItem (with
// their titles and headers) and the toolkit's LongListSelector (its ItemsSource, the groups, kept
// as given). No swiping here: a panorama shows its default item (or its first). The list builds a
// row when it is shown: ScrollTo builds the row of an item (ItemTemplate) or of a group (its
// GroupHeaderTemplate), DisplayAllGroups the jump list's tiles (GroupItemTemplate, one a group);
// built rows and tiles stay under the list, each with its item or group as its DataContext, and a
// tap on an item's row selects that item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class Pivot : ItemsControl
    {
        public object Title { get; set; }

        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Panorama : ItemsControl
    {
        public object Title { get; set; }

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
        public object Header { get; set; }
    }

    public class LongListSelector : Control
    {
        private object selectedItem;
        private System.Collections.IEnumerable itemsSource;
        private readonly Dictionary<object, ContentControl> rows = new Dictionary<object, ContentControl>();
        private readonly Dictionary<object, ContentControl> tiles = new Dictionary<object, ContentControl>();

        public System.Collections.IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                foreach (ContentControl built in rows.Values.Concat(tiles.Values).ToList()) ReplaceChild(built, null);
                rows.Clear();
                tiles.Clear();
            }
        }

        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate GroupHeaderTemplate { get; set; }

        public DataTemplate GroupItemTemplate { get; set; }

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

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return rows.Values.Concat(tiles.Values); }
        }

        // Shows the item (a group: its header), building its row.
        public void ScrollTo(object item)
        {
            if (rows.ContainsKey(item)) return;
            bool group = itemsSource != null && itemsSource.Cast<object>().Contains(item);
            ContentControl row = Build(rows, item, group ? GroupHeaderTemplate : ItemTemplate);
            if (!group) row.Tap += (sender, e) => SelectedItem = item;
        }

        // Opens the jump list: a tile for every group.
        public void DisplayAllGroups()
        {
            if (itemsSource == null) return;
            foreach (object group in itemsSource)
            {
                if (!tiles.ContainsKey(group)) Build(tiles, group, GroupItemTemplate);
            }
        }

        private ContentControl Build(Dictionary<object, ContentControl> built, object item, DataTemplate template)
        {
            var row = new ContentControl { ContentTemplate = template, Content = item };
            built.Add(item, row);
            ReplaceChild(null, row);
            return row;
        }
    }
}
