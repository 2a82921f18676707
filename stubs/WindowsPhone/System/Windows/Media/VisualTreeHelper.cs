// Stand-in for Silverlight's System.Windows.Media.VisualTreeHelper and GeneralTransform. There
// are no control templates, so the visual tree is the element tree: a panel's children, a
// control's content (or what its ContentTemplate built), a border's child, an items control's
// element items or built rows.
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element != null ? element.Parent : null;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element != null ? element.ChildElements.Count() : 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            UIElement element = reference as UIElement;
            if (element == null || childIndex < 0 || childIndex >= element.ChildElements.Count())
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }
            return element.ChildElements.ElementAt(childIndex);
        }
    }

    // No layout: every element is at the origin, so a transform leaves a point as it is.
    public class GeneralTransform
    {
        internal GeneralTransform()
        {
        }

        public Point Transform(Point point)
        {
            return point;
        }
    }
}
