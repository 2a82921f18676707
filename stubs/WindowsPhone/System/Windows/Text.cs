// Stand-in for Silverlight's System.Windows.TextWrapping and TextTrimming (stored only).
namespace System.Windows
{
    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }

    public enum TextTrimming
    {
        None,
        WordEllipsis
    }
}
