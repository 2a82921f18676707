/*
 * Pairs a thumbnail request by Uri with an event that carries the resulting Stream or an error.
 */
using System;

namespace Nokia.Media.Video.MediaApi
{
    public interface IMediaHubContentClient
    {
        void GetThumbnailForMediaHubHistory(Uri uri);
        event ThumbnailForMediaHubHistoryEventHandler ThumbnailForMediaHubHistoryAvailable;
    }
}
