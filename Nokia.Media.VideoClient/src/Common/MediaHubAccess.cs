/*
 * Writes the production being played into the phone's media history, together with its thumbnail.
 * AddToMusicVideoHubHistory stores the production in a field, subscribes to the content client's
 * thumbnail event and requests the large thumbnail. The callback runs either when that event fires
 * or directly when setting up the request throws. It copies the image into memory, writes a
 * recent-play item through MediaHistory and then unsubscribes. The stored production is the state
 * carried from the request to the callback.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System;
    using System.IO;
    using Microsoft.Devices;
    using Nokia.Media.Video.MediaApi;
    using Nokia.Media.VideoClient.Models;
    using VideoCommon = Nokia.Media.VideoClient.Common;

    public class MediaHubAccess
    {
        public const string PlayHistoryItemNameKey = "PlayHistoryItemName";
        public const int MaximumThumbnailSize = 76800;

        private WatchedProductionEntity watchedPlayingProduction;
        private IMediaHubContentClient mediaHubContentClient;

        public MediaHubAccess(CommonSettings commonSettings, IMediaHubContentClient mediaHubContentClient)
        {
            this.mediaHubContentClient = mediaHubContentClient;
        }

        public void AddToMusicVideoHubHistory(WatchedProductionEntity playingProduction, string providerLogoUri)
        {
            if (playingProduction == null)
            {
                throw new ArgumentNullException("PlayingProduction not available");
            }

            // The callback reads this field, not a parameter, so it saves whichever production was
            // stored last when the thumbnail arrives.
            this.watchedPlayingProduction = playingProduction;

            try
            {
                // Throws when Large is null or not an absolute URI; the catch below then still
                // saves the item, with an empty image.
                Uri thumbnailUri = new Uri(this.watchedPlayingProduction.Thumbnails.Large, UriKind.Absolute);
                // Subscribing before the request means a client that raises the event
                // synchronously is not missed.
                this.mediaHubContentClient.ThumbnailForMediaHubHistoryAvailable +=
                    this.OnGetThumbnailForMediaHubHistoryCallback;
                this.mediaHubContentClient.GetThumbnailForMediaHubHistory(thumbnailUri);
            }
            catch (Exception ex)
            {
                Logger.WriteToLogger("MediaHubAccess AddToMusicVideoHubHistory, unable to get thumbnail: " + ex.Message);
                // Called directly with no stream, so the history item is still written with an
                // empty image and the handler removal at the end of the callback also runs.
                this.OnGetThumbnailForMediaHubHistoryCallback(null, ex);
            }
        }

        /// <summary>
        /// Protected virtual, so a subclass can replace the platform history write.
        /// </summary>
        protected virtual void SaveItemToMusicHubHistory(string productionTitle, string productionId, Stream imageStream)
        {
            MediaHistoryItem mediaHistoryItem = new MediaHistoryItem();
            // An empty title is written as a single space; a null title is passed through
            // unchanged.
            mediaHistoryItem.Title = productionTitle == String.Empty ? " " : productionTitle;
            mediaHistoryItem.Source = String.Empty;
            mediaHistoryItem.PlayerContext[PlayHistoryItemNameKey] = productionId;
            mediaHistoryItem.ImageStream = imageStream;
            try
            {
                // Only InvalidOperationException is caught and logged; any other failure
                // propagates to whoever invoked the callback.
                MediaHistory.Instance.WriteRecentPlay(mediaHistoryItem);
            }
            catch (InvalidOperationException) //Because Zune is connected.
            {
                Logger.WriteToLogger("MediaHubAccess: Can't update history when connected to Zune");
            }
        }

        private void OnGetThumbnailForMediaHubHistoryCallback(Stream result, Exception error)
        {
            Stream imageStream = null;
            if (this.watchedPlayingProduction != null)
            {
                // A null, unreadable or oversized stream falls back to an empty stream; for
                // example a 100000-byte thumbnail exceeds the 76800-byte limit and is dropped.
                if (result != null && result.CanRead && result.Length <= MaximumThumbnailSize)
                {
                    Byte[] imageBytes = new Byte[result.Length];
                    // Disposing the BinaryReader also closes result, so the source stream cannot
                    // be used after this block.
                    using (var reader = new BinaryReader(result))
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            imageBytes[i] = reader.ReadByte();
                        }
                    }

                    imageStream = new MemoryStream(imageBytes);
                }
                else
                {
                    // save item with empty stream
                    Logger.WriteToLogger("MediaHubAccess::OnGetThumbnailForMediaHubHistoryCallback: No image available or imageStream.Length is more than " + MaximumThumbnailSize + " bytes. Using empty stream instead to avoid MediaHistory crash!");
                    imageStream = new MemoryStream();
                }
                this.SaveItemToMusicHubHistory(this.watchedPlayingProduction.Name, this.watchedPlayingProduction.EntityId, imageStream);
                // The save must finish reading imageStream before it returns, because the stream
                // is closed right after.
                imageStream.Close();
            }

            // Runs even when no production was stored, so the subscription made for each request
            // is removed every time the callback runs.
            this.mediaHubContentClient.ThumbnailForMediaHubHistoryAvailable -= this.OnGetThumbnailForMediaHubHistoryCallback;
        }
    }
}
