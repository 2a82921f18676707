// Stand-in for Silverlight's System.Windows.Media.MediaElementState, MediaStreamType and Stretch.
namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    public enum MediaStreamType
    {
        Audio,
        Video,
        Script
    }

    /// <summary>
    /// Only None here; Silverlight also has Fill, Uniform and UniformToFill.
    /// </summary>
    public enum Stretch
    {
        None
    }
}
