// Stand-in for Silverlight's System.Windows.DataTemplate (ItemTemplate, ContentTemplate and the
// LongListSelector's templates in XAML): the XAML loader keeps the template's markup, and
// LoadContent builds a new element tree from it each time (System/Windows/Markup/XamlLoader.cs).
using System.Collections.Generic;
using System.Xml.Linq;

namespace System.Windows
{
    public class DataTemplate : DependencyObject
    {
        // The template's root element, as written in the .xaml.
        internal XElement Markup { get; set; }

        // Where it was written: the file, the component whose methods its events name, and the
        // resources it could see there, from the inside out.
        internal string File { get; set; }

        internal object Component { get; set; }

        internal List<ResourceDictionary> Scope { get; set; }

        public DependencyObject LoadContent()
        {
            return Markup == null ? null : System.Windows.Markup.XamlLoader.LoadTemplate(this);
        }
    }
}
