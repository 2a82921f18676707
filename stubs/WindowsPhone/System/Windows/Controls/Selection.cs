// Stand-in for Silverlight's System.Windows.Controls.ListBox, SelectionChangedEventArgs and
// SelectionChangedEventHandler: a changed selection raises SelectionChanged at once (so a handler
// that resets the selection re-enters it, as on the phone).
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
