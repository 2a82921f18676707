using System.Windows;
using System.Windows.Media;

namespace Nokia.Media.VideoClient.Extensions
{
    /// <summary>
    /// Extension methods for working with DependencyObject class
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Recursive method to search element in visual tree
        /// </summary>
        /// <typeparam name="T">The type to find</typeparam>
        /// <param name="parent">The parent to search from</param>
        /// <returns>Type T if is found in visual tree, default(T) otherwise</returns>
        public static T FindFirstElementOrDefault<T>(this DependencyObject parent) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parent);
            var result = default(T);
            // Depth-first and pre-order: each child's whole subtree is searched before its next
            // sibling, so the first match in that order wins. The loop stops as soon as result is
            // set.
            for (int i = 0; i < count && result == null; ++i)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // A child that is itself a T is returned without searching inside it.
                result = child as T ?? child.FindFirstElementOrDefault<T>();
            }
            return result;
        }

        /// <summary>
        /// Get the nearest object in visual tree
        /// </summary>
        /// <remarks>
        /// Works up from the given element until the first ancestor of type T is found.
        /// </remarks>
        /// <typeparam name="T">The type to search</typeparam>
        /// <param name="element">The element to start search</param>
        /// <returns>Returns the found object or default(T) if not found</returns>
        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            // The search starts at the parent, so the element itself is never returned, even when
            // it is a T.
            DependencyObject ancestor = VisualTreeHelper.GetParent(element);
            while (ancestor != null)
            {
                if (ancestor is T) return ancestor as T;
                ancestor = VisualTreeHelper.GetParent(ancestor);
            }
            return default(T);
        }
    }
}
