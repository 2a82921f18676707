using System.Linq;
using System.Windows.Controls;

namespace Nokia.Media.VideoClient.Extensions
{
    /// <summary>
    /// Extension methods for working with Page class
    /// </summary>
    public static class PageExtensions
    {
        /// <summary>
        /// Remove all back page navigation entries.
        /// </summary>
        /// <param name="page">extension method parameter</param>
        public static void PurgeBackEntries(this Page page)
        {
            // Removes one entry per pass until the back stack is empty. A page with no back
            // entries is left unchanged.
            while (page.NavigationService.BackStack.Any())
            {
                page.NavigationService.RemoveBackEntry();
            }
        }
    }
}
