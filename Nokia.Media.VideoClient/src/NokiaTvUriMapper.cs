/*
 * Redirects URIs that carry a PlayHistoryItemName parameter straight to a player page for the
 * matching watch-history entry. MapUri parses the key/value pairs, finds the entry in WatchHistory
 * by EntityId, prepares the player with it and chooses the smooth-streaming or regular player
 * page. Any other URI passes through unchanged. WatchHistory must be set before such a URI
 * arrives, or MapUri throws.
 */
#region Using Directives

using System;
using System.Windows.Navigation;
using System.Collections.Generic;
using System.Resources;
using System.Text.RegularExpressions;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Pages;

#endregion

namespace Nokia.Media.VideoClient
{
    public class NokiaTvUriMapper : UriMapperBase
    {
        private const string RegExpPattern = @"(?<key>\w*)=(?<value>[^&]*)";
        private const string RegExpPatternKey = "key";
        private const string RegExpPatternValue = "value";

        public IWatchedProductionHistory WatchHistory { get; set; }

        public override Uri MapUri(Uri uri)
        {
            Uri mappedUri = null;
            // The init page is skipped. The other check is a plain substring test, so the
            // parameter name anywhere in the URI starts the mapping.
            if(!uri.ToString().StartsWith("/Pages/InitPage.xaml") && IsStartedFromMusicAndVideos(uri.ToString()))
            {
                string entityId;
                var parsedParams = ParseUri(uri);
                // A missing parameter leaves entityId null.
                parsedParams.TryGetValue("PlayHistoryItemName", out entityId);
                if(WatchHistory != null)
                {
                    int index = WatchHistory.IndexOf(new WatchedProductionEntity { EntityId = entityId });
                    // When no entry matches, mappedUri stays null and the original URI is
                    // returned.
                    if (index >= 0)
                    {
                        var item = WatchHistory[index];
                        VideoPlayerPageBase.PreparePlayerForNavigationFromZune(item, item.ProviderLogoUri);
                        App.TvvAnalyticsInstance.MediaOpenSourceScreen = "zuneScreen";
                        string nextPage = item.ProductionMedia.IsSmoothStreaming ? "/Pages/SmoothPlayerPage.xaml" : "/Pages/PlayerPage.xaml";
                        mappedUri = new Uri(nextPage, UriKind.Relative);
                    }
                }
                else
                {
                    throw new NullReferenceException("NokiaTvUriMapper - WatchHistory is NULL");
                }
            }
            return mappedUri ?? uri;
        }


        private static bool IsStartedFromMusicAndVideos(string uri)
        {
            return uri.Contains("PlayHistoryItemName");
        }
        private Dictionary<string, string> ParseUri(Uri uri)
        {
            // The whole unescaped URI is scanned, path included. Each match is a key of word
            // characters, "=", and the text up to the next "&". A repeated key makes
            // Dictionary.Add throw ArgumentException.
            var matches = Regex.Matches(Uri.UnescapeDataString(uri.ToString()), RegExpPattern);
            var parsedParams = new Dictionary<string, string>();
            foreach (Match match in matches)
            {
                var groups = match.Groups;

                parsedParams.Add(groups[RegExpPatternKey].Value, groups[RegExpPatternValue].Value);
            }

            return parsedParams;
        }
    }
}
