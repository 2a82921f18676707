// Stand-in for Silverlight's System.Windows.Interop.SilverlightHost, Content and Settings:
// the host's screen size and settings.
namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        internal SilverlightHost()
        {
            Content = new Content();
            Settings = new Settings();
        }

        public Content Content { get; private set; }

        public Settings Settings { get; private set; }
    }

    public class Content
    {
        internal Content()
        {
        }

        // The phone's screen (WVGA, portrait) is 480 wide.
        public double ActualWidth
        {
            get { return 480; }
        }
    }

    public class Settings
    {
        internal Settings()
        {
        }

        public bool EnableFrameRateCounter { get; set; }
    }
}
