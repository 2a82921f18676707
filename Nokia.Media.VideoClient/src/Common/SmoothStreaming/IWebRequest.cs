using System;
using System.Net;

namespace Nokia.Media.VideoClient.Common.SmoothStreaming
{
    /// <summary>
    /// Represents a web request within the video player.
    /// </summary>
    public interface IWebRequest
    {
        /// <summary>
        /// Gets or sets the Uri of the requested resource.
        /// </summary>
        Uri RequestedUri { get; set; }

        /// <summary>
        /// Creates a web request on the device.
        /// </summary>
        /// <param name="requestUri">The Uri to create the request for.</param>
        /// <returns>The HTTP or FILE web request.</returns>
        WebRequest Create(Uri requestUri);
    }
}
