// Stand-in for Silverlight's System.Windows.Controls.MediaElement. Opening and playing media are
// not written yet: Play, Pause, Stop and seeking throw.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        private TimeSpan position;

        public MediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public bool CanSeek { get; private set; }

        public TimeSpan Position
        {
            get { return position; }
            set { throw new NotImplementedException("MediaElement.Position (seek): playback is not written yet."); }
        }

        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler MediaEnded;

        public event RoutedEventHandler CurrentStateChanged;

        public void Play()
        {
            throw new NotImplementedException("MediaElement.Play: playback is not written yet.");
        }

        public void Pause()
        {
            throw new NotImplementedException("MediaElement.Pause: playback is not written yet.");
        }

        public void Stop()
        {
            throw new NotImplementedException("MediaElement.Stop: playback is not written yet.");
        }
    }
}
