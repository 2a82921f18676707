/*
 * Callback signature delivering a result Stream together with an Exception.
 */
using System;
using System.IO;

namespace Nokia.Media.Video.MediaApi
{
    public delegate void HttpClientEventHandler(Stream result, Exception error);
}
