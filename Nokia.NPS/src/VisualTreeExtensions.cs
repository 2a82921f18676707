/*
 * Extension helpers that walk the visual tree through VisualTreeHelper. They check whether an
 * element sits under an ancestor (by default the application's root visual), find the nearest
 * ancestor of an exact type, and find the first descendant of a type.
 */
using System.Windows;
using System.Windows.Media;

namespace Nokia.NPS
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Uses Application.Current.RootVisual as the ancestor, so it needs a running application
        /// whose root visual is set.
        /// </summary>
        public static bool IsInVisualTree(this DependencyObject element)
        {
            return element.IsInVisualTree(Application.Current.RootVisual);
        }

        public static bool IsInVisualTree(this DependencyObject element, DependencyObject ancestor)
        {
            // The element itself counts as a match, so element.IsInVisualTree(element) is true.
            var current = element;
            while (current != null)
            {
                if (current == ancestor)
                {
                    return true;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return false;
        }

        public static T FindParentByType<T>(this DependencyObject child) where T : DependencyObject
        {
            var parentType = typeof(T);
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
                return null;

            // Requires an exact type match: a parent whose type derives from T is skipped and the
            // search keeps climbing.
            if (parent.GetType() == parentType)
                return parent as T;

            return parent.FindParentByType<T>();
        }

        /// <summary>
        /// Searches depth-first in child order, covering each child's whole subtree before its next
        /// sibling. The first match wins and may be a subclass of TChildItem; null is returned when
        /// there is none.
        /// </summary>
        public static TChildItem FindVisualChild<TChildItem>(this DependencyObject element) where TChildItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);

                if (child != null && child is TChildItem)
                    return (TChildItem)child;

                else
                {
                    TChildItem childOfChild = FindVisualChild<TChildItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

    }
}
