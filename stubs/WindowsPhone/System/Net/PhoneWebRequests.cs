// Stand-in for the phone's HTTP stack as the app reaches it through WebRequest.Create: on the phone
// a response is read in full before the app gets it (AllowReadStreamBuffering is true unless the
// app says otherwise), so its stream can seek and has a Length. .NET reads as the app reads, so
// this stand-in asks for the phone's buffering on every http and https request, from the moment
// the stand-in is loaded. Creators the app registers for its own prefixes are used as before.
using System.Runtime.CompilerServices;

namespace System.Net
{
    internal static class PhoneWebRequests
    {
#pragma warning disable CA2255 // the stand-in is the phone's platform, which the app finds ready
        [ModuleInitializer]
        internal static void Register()
        {
            var buffered = new BufferedRequestCreator();
            WebRequest.RegisterPrefix("http://", buffered);
            WebRequest.RegisterPrefix("https://", buffered);
        }
#pragma warning restore CA2255

        private sealed class BufferedRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.AllowReadStreamBuffering = true;
                return request;
            }
        }
    }
}
