// Stand-in for Silverlight's System.Windows.FrameworkElement: DataContext (a dependency property
// inherited down the element tree, whose changes reach the bindings below), names, size, style
// and the Loaded event.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows
{
    public abstract class FrameworkElement : UIElement
    {
        internal static readonly DependencyProperty DataContextProperty =
            DependencyProperty.RegisterInherited("DataContext", typeof(object));

        // The name scope this element roots (the root of a loaded .xaml): x:Name -> element.
        private Dictionary<string, object> names;

        protected FrameworkElement()
        {
            Width = double.NaN;
            Resources = new ResourceDictionary();
        }

        internal override DependencyObject InheritanceParent
        {
            get { return Parent; }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name { get; set; }

        public double Width { get; set; }

        // No layout: an element is as wide as it is told to be, or 0.
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public Thickness Margin { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public FlowDirection FlowDirection { get; set; }

        public XmlLanguage Language { get; set; }

        public Style Style { get; set; }

        public ResourceDictionary Resources { get; set; }

        public event RoutedEventHandler Loaded;

        // Raised when the DataContext this element reads changes: set here, set on an ancestor,
        // or the element moved into another tree (the XAML loader's bindings listen to it).
        internal event EventHandler DataContextChanged;

        // Looks the name up in the name scope of the nearest element (this or above) that has one.
        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.Parent)
            {
                FrameworkElement scoped = element as FrameworkElement;
                if (scoped != null && scoped.names != null)
                {
                    object found;
                    return scoped.names.TryGetValue(name, out found) ? found : null;
                }
            }
            return null;
        }

        // Raises Loaded on the element, then on the elements it holds (the frame, showing a page).
        internal static void RaiseLoaded(UIElement element)
        {
            FrameworkElement framework = element as FrameworkElement;
            if (framework != null && framework.Loaded != null)
            {
                framework.Loaded(framework, new RoutedEventArgs { OriginalSource = framework });
            }
            foreach (UIElement child in new List<UIElement>(element.ChildElements)) RaiseLoaded(child);
        }

        internal void RegisterName(string name, object scopedElement)
        {
            if (names == null) names = new Dictionary<string, object>();
            names.Add(name, scopedElement);
        }

        // Tells the element and the elements below it that read their DataContext from above.
        internal static void NotifyDataContextChanged(UIElement element, bool fromAbove)
        {
            FrameworkElement framework = element as FrameworkElement;
            if (framework != null)
            {
                if (fromAbove && framework.HasLocalValue(DataContextProperty)) return;
                EventHandler handler = framework.DataContextChanged;
                if (handler != null) handler(framework, EventArgs.Empty);
            }
            foreach (UIElement child in new List<UIElement>(element.ChildElements))
            {
                NotifyDataContextChanged(child, true);
            }
        }

        internal override void OnValueChanged(DependencyProperty dp)
        {
            if (dp == DataContextProperty) NotifyDataContextChanged(this, false);
            base.OnValueChanged(dp);
        }
    }
}
