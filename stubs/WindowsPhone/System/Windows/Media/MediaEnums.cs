// Stand-in for Silverlight's System.Windows.Media.MediaElementState, MediaStreamType and Stretch.
namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused
    }

    public enum MediaStreamType
    {
        Video
    }

    public enum Stretch
    {
        None
    }
}
