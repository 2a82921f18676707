// Stand-in for Silverlight's System.Windows.Style and Setter, as App.xaml declares them. Styles
// are only stored (nothing is drawn), so a setter names its property rather than holding a
// DependencyProperty.
using System.Collections.ObjectModel;

namespace System.Windows
{
    public sealed class Style
    {
        public Style()
        {
            Setters = new Collection<Setter>();
        }

        public Type TargetType { get; set; }

        public Collection<Setter> Setters { get; private set; }
    }

    public sealed class Setter
    {
        public string Property { get; set; }

        public object Value { get; set; }
    }
}
