// Stand-in for Silverlight's System.Windows.Controls.ListBox, SelectionChangedEventArgs and
// SelectionChangedEventHandler: a changed selection raises SelectionChanged at once (so a handler
// that resets the selection re-enters it, as on the phone). A tap on a built row (RaiseTap on one of
// its elements), or TapItem, is the user's tap on an item.
namespace System.Windows.Controls
{
    public class ListBox : ItemsControl
    {
        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count) throw new ArgumentOutOfRangeException("value");
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectedItem = value == -1 ? null : Items[value];
                SelectionChangedEventHandler handler = SelectionChanged;
                if (handler != null) handler(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }

        public object SelectedItem { get; private set; }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnRowTapped(int index)
        {
            SelectedIndex = index;
        }

        // Stand-in extra: the user taps item index, touching part, an element that stands for a
        // part of the item's row without building it (an Image for a thumbnail, a TextBlock for a
        // text). The touch is routed from the part through a container of its own and up through
        // this list (UIElement.RaiseTap), then the tapped item is selected.
        public void TapItem(int index, UIElement part)
        {
            if (index < 0 || index >= Items.Count) throw new ArgumentOutOfRangeException("index");
            if (part == null) throw new ArgumentNullException("part");
            var container = new ContentControl();
            ReplaceChild(null, container);
            try
            {
                container.Content = part;
                part.RaiseTap();
            }
            finally
            {
                container.Content = null;
                ReplaceChild(container, null);
            }
            SelectedIndex = index;
        }

        // Nothing to scroll: there is no layout here.
        public void ScrollIntoView(object item)
        {
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
