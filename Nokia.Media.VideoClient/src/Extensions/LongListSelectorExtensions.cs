using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Nokia.Media.VideoClient.Extensions
{
    /// <summary>
    /// Extension methods for The LongListSelector class
    /// </summary>
    public static class LongListSelectorExtensions
    {
        /// <summary>
        /// Recursively searches for internal ScrollHost of long list selector
        /// </summary>
        /// <param name="longListSelector">The list to seek from</param>
        /// <returns>An instance of ScrollViewer if found, null otherwise</returns>
        private static ScrollViewer GetScrollViewer(this LongListSelector longListSelector)
        {
            // Takes the first ScrollViewer found depth-first. If the list's visual tree is not
            // built yet, nothing is found and null is returned.
            return longListSelector.FindFirstElementOrDefault<ScrollViewer>();
        }

        /// <summary>
        /// Get the current vertical scroll offset of the list.
        /// </summary>
        /// <param name="longListSelector">LongListSelector from which to query the offset</param>
        /// <returns>Current vertical scroll offset</returns>
        public static double GetVerticalScrollOffset(this LongListSelector longListSelector)
        {
            var scroller = longListSelector.GetScrollViewer();
            // With no ScrollViewer this returns 0, which looks the same as a list scrolled to the
            // top.
            return scroller != null ? scroller.VerticalOffset : 0;
        }

        /// <summary>
        /// Programmatically scroll the list to new vertical scroll offset
        /// </summary>
        /// <param name="longListSelector">LongListSelector to scroll programmatically</param>
        /// <param name="verticalOffset">New vertical scroll offset</param>
        public static void SetVerticalScrollOffset(this LongListSelector longListSelector, double verticalOffset)
        {
            var scroller = longListSelector.GetScrollViewer();
            // With no ScrollViewer the call has no effect, so an offset set before the visual tree
            // exists is lost.
            if (scroller != null) scroller.ScrollToVerticalOffset(verticalOffset);
        }

    }
}
