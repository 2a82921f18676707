// Stand-in for Silverlight's System.Windows.Media.Imaging.BitmapImage: an image by URI (not
// downloaded or decoded here).
namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public Uri UriSource { get; set; }
    }
}
