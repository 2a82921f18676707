// Stand-in for Silverlight's System.Windows.DataTemplate (ListBox.ItemTemplate in XAML): the XAML
// loader keeps the template's markup; nothing expands it here.
using System.Xml.Linq;

namespace System.Windows
{
    public class DataTemplate : DependencyObject
    {
        // The template's root element, as written in the .xaml.
        internal XElement Markup { get; set; }
    }
}
