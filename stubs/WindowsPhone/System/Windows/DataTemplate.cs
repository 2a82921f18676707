// Stand-in for Silverlight's System.Windows.DataTemplate (ListBox.ItemTemplate in XAML).
namespace System.Windows
{
    public class DataTemplate : DependencyObject
    {
    }
}
