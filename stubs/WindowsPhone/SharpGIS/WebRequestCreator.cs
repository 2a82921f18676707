// Stand-in for SharpGIS.WebRequestCreator of the GZipWebClient library: the GZip creator hands
// each request to .NET's HttpWebRequest with gzip accepted and inflated.
using System;
using System.Net;

namespace SharpGIS
{
    public static class WebRequestCreator
    {
        private static readonly IWebRequestCreate gzip = new GZipRequestCreator();

        public static IWebRequestCreate GZip
        {
            get { return gzip; }
        }

        private class GZipRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.AutomaticDecompression = DecompressionMethods.GZip;
                return request;
            }
        }
    }
}
