using System;
using System.IO;
namespace Nokia.Media.Video.MediaApi
{
    /// <summary>
    /// Handle requests for content from the MediaHub. 
    /// </summary>
    public class MediaHubContentClient : IMediaHubContentClient
    {
        /// <summary>
        /// Raised for every completed request, with either a stream or an error; with no subscriber
        /// the result is dropped.
        /// </summary>
        public event ThumbnailForMediaHubHistoryEventHandler ThumbnailForMediaHubHistoryAvailable;

        /// <summary>
        /// Creates the MediaHub Content handler.
        /// </summary>
        public MediaHubContentClient(HttpClient webClient)
        {
            this.webClient = webClient;
        }

        /// <summary>
        /// Gets thumbnail for currently playing.
        /// </summary>
        /// <param name="uri">URI for the thumbnail.</param>
        public void GetThumbnailForMediaHubHistory(Uri uri)
        {
            // The response is handed back asynchronously through the completion callback, not
            // returned here.
            webClient.Get(uri, PlayingProductionThumbnailReadCompleted);
        }

        private void PlayingProductionThumbnailReadCompleted(Stream result, Exception error)
        {
            // Checked first because invoking an event with no handlers throws a null reference
            // exception.
            if (ThumbnailForMediaHubHistoryAvailable != null)
            {
                ThumbnailForMediaHubHistoryAvailable(result, error);
            }
        }

        private HttpClient webClient;
    }
}
