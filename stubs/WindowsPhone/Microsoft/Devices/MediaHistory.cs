// Stand-in for the phone's media hub history (Microsoft.Devices.MediaHistory and
// MediaHistoryItem): WriteRecentPlay records and prints the item it was asked to write.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Devices
{
    public sealed class MediaHistory
    {
        /// <summary>
        /// This list exists only in the stub and has no counterpart on the phone, where a recent
        /// play goes to the Music + Videos hub.
        /// </summary>
        public static readonly List<MediaHistoryItem> RecentPlays = new List<MediaHistoryItem>();

        private static readonly MediaHistory instance = new MediaHistory();

        private MediaHistory()
        {
        }

        public static MediaHistory Instance
        {
            get { return instance; }
        }

        public void WriteRecentPlay(MediaHistoryItem item)
        {
            if (item == null) throw new ArgumentNullException("item");
            lock (RecentPlays) RecentPlays.Add(item);
            Console.WriteLine("MediaHistory: recent play \"{0}\" ({1})", item.Title, string.Join(", ", item.PlayerContext));
        }
    }

    public class MediaHistoryItem
    {
        public MediaHistoryItem()
        {
            PlayerContext = new Dictionary<string, string>();
        }

        public string Title { get; set; }

        public string Source { get; set; }

        public Stream ImageStream { get; set; }

        public IDictionary<string, string> PlayerContext { get; private set; }
    }
}
