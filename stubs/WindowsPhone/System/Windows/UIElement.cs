// Stand-in for Silverlight's System.Windows.UIElement and Visibility: input events, visibility,
// opacity, hit testing (kept as a value), and the link to the parent element (there is no layout
// or drawing here).
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public abstract partial class UIElement : DependencyObject
    {
        private double opacity = 1;
        private bool isHitTestVisible = true;

        // Set when the element is put into another's Children, Content, Child or Items.
        internal UIElement Parent { get; private set; }

        // The elements this one holds (the visual tree is the element tree here).
        internal virtual IEnumerable<UIElement> ChildElements
        {
            get { yield break; }
        }

        public Visibility Visibility { get; set; }

        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public bool IsHitTestVisible
        {
            get { return isHitTestVisible; }
            set { isHitTestVisible = value; }
        }

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        public event KeyEventHandler KeyUp;

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> Hold;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        public event MouseEventHandler MouseMove;

        // No layout: every element sits at the origin, so the transform between two elements of
        // the same tree is the identity. Elements of different trees cannot be related.
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            if (visual != null && Root(visual) != Root(this))
            {
                throw new ArgumentException("The element is not in the same visual tree.", "visual");
            }
            return new GeneralTransform();
        }

        internal void RaiseGotFocus()
        {
            RoutedEventHandler handler = GotFocus;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseLostFocus()
        {
            RoutedEventHandler handler = LostFocus;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        // Keeps the parent links when a child is replaced in this element's content; the moved
        // elements may now read another DataContext.
        internal void ReplaceChild(object oldChild, object newChild)
        {
            UIElement old = oldChild as UIElement;
            if (old != null && old.Parent == this)
            {
                old.Parent = null;
                FrameworkElement.NotifyDataContextChanged(old, true);
            }
            UIElement child = newChild as UIElement;
            if (child != null)
            {
                child.Parent = this;
                FrameworkElement.NotifyDataContextChanged(child, true);
            }
        }

        private static UIElement Root(UIElement element)
        {
            while (element.Parent != null) element = element.Parent;
            return element;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }
}
