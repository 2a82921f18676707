/*
 * Extension methods that walk upward through the visual tree from an element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Nokia.Media.VideoClient.Effects.Tilt
{
    public static class TreeHelpers
    {
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            FrameworkElement parent = node.GetVisualParent();
            // The walk runs lazily as the caller iterates, and ends at the first parent that is
            // null or not a FrameworkElement.
            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
