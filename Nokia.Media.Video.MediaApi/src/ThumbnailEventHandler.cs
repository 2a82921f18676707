/*
 * Thumbnail callback with a Stream result and an error argument that defaults to null.
 */
using System;
using System.IO;

namespace Nokia.Media.Video.MediaApi
{
    public delegate void ThumbnailForMediaHubHistoryEventHandler(Stream result, Exception error = null);
}
