/*
 * Applies a vertical scroll offset to a LongListSelector only once it has loaded, through a Loaded
 * handler that removes itself after its first run.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Microsoft.Phone.Controls;
using Nokia.Media.VideoClient.Extensions;

namespace Nokia.Media.VideoClient.Pages
{
    [ExcludeFromCodeCoverage]
    public static class LongListSelectorViewUtils
    {
        public static void SetLongListSelectorVerticalScrollOffsetOnLoadComplete(LongListSelector longListSelector, double verticalOffset)
        {
            // Declared as null first so the lambda can refer to itself when unsubscribing; a
            // sender that isn't a LongListSelector leaves the handler attached.
            RoutedEventHandler handler = null;
            handler = (sender, eventArgs) =>
            {
                var listSelector = sender as LongListSelector;

                if (listSelector != null)
                {
                    listSelector.SetVerticalScrollOffset(verticalOffset);
                    listSelector.Loaded -= handler;
                }
            };
            longListSelector.Loaded += handler;
        }
    }
}
