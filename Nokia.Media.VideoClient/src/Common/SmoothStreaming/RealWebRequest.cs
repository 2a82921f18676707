/*
 * Creates web requests through WebRequest.Create while recording the URI of the last request,
 * which can be read back or set through RequestedUri.
 */
namespace Nokia.Media.VideoClient.Common.SmoothStreaming
{
    using System;
    using System.Net;

    public class RealWebRequest : IWebRequest
    {
        private Uri requestedUri;
        public Uri RequestedUri
        {
            get { return this.requestedUri; }

            set { this.requestedUri = value; }
        }
        public WebRequest Create(Uri requestUri)
        {
            // Recorded before creation, so the URI is kept even if WebRequest.Create throws.
            this.requestedUri = requestUri;
            return WebRequest.Create(requestUri);
        }
    }
}
