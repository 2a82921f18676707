// Stand-in for Silverlight's System.Windows.Resources.StreamResourceInfo: a packaged file's stream.
using System.IO;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
