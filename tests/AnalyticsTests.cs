/*
 * Checks, through the analytics singleton, how sessions and events end up as bundle files in the
 * isolated store's InAppAnalytics folder. Each test starts with Fresh, which empties that folder
 * and sets the static bundle limits, and reads the files back with Read. The singleton, its static
 * limits and the store are shared, so the assembly turns off parallel test runs.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Nokia.InAppAnalytics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Deletes every file in the folder before Initialize (the folder itself stays), so a test
        /// sees only the bundles it causes.
        /// </summary>
        private static Analytics Fresh(int bundleSize, int bundlesInCache)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists("InAppAnalytics"))
                    foreach (string file in store.GetFileNames("InAppAnalytics/*")) store.DeleteFile("InAppAnalytics/" + file);
            }
            Analytics analytics = Analytics.Instance();
            analytics.Initialize("key", "1.0.23.1");
            Analytics.MinimumBundleSize = bundleSize;
            Analytics.MaximumBundlesInCache = bundlesInCache;
            return analytics;
        }

        private static List<string> Read(string pattern)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Returns each file's full text, sorted by file name.
                return store.GetFileNames("InAppAnalytics/" + pattern).OrderBy(f => f).Select(f =>
                {
                    using (var reader = new StreamReader(store.OpenFile("InAppAnalytics/" + f, FileMode.Open)))
                        return reader.ReadToEnd();
                }).ToList();
            }
        }

        [Fact]
        public void SessionsAndEventsEndUpInBundlesAndTheOldestLeavesAFullCache()
        {
            // With a bundle size of 2, one session start and one event fill a single bundle. After
            // four more Stop and Start calls, the cache limit of 2 leaves two bundles, the one
            // with the first event is gone, and the persistent data records the count.
            Analytics analytics = Fresh(2, 2);
            analytics.Start("territoryFeaturedScreen");
            analytics.LogEvent(Analytics.EventTypes.UsageEvent, "playerScreen", "mediaStreamOpen",
                new Dictionary<string, string> { { "productID", "prod-1" } });

            string bundle = Assert.Single(Read("Bundle*"));
            Assert.Contains("SessionStart", bundle);
            Assert.Contains("territoryFeaturedScreen", bundle);
            Assert.Contains("mediaStreamOpen", bundle);
            Assert.Contains("prod-1", bundle);

            analytics.Stop("a");
            analytics.Start("b");
            analytics.Stop("c");
            analytics.Start("d");
            List<string> bundles = Read("Bundle*");
            Assert.Equal(2, bundles.Count);
            Assert.DoesNotContain(bundles, b => b.Contains("mediaStreamOpen"));
            Assert.Contains("<FilesInCache>2</FilesInCache>", Read("PersistentAnalyticsData.xml").Single());
        }

        [Fact]
        public void NothingIsRecordedWhileLoggingIsOffAndTheChoiceIsKept()
        {
            // Logging is turned off before Initialize runs again, and it stays off through that
            // call. With a bundle size of 1, the first Start after it is turned back on writes one
            // bundle.
            Analytics analytics = Fresh(1, 5);
            analytics.LoggingEnabled = false;
            analytics.Initialize("key", "1.0.23.1");
            analytics.Start("mainScreen");
            analytics.LogEvent(Analytics.EventTypes.UsageEvent, "mainScreen", "x", null);
            Assert.Empty(Read("Bundle*"));

            analytics.LoggingEnabled = true;
            analytics.Start("mainScreen");
            Assert.Single(Read("Bundle*"));
        }
    }
}
