// Stand-in for Silverlight's System.Windows.Controls.MediaElement (progressive media). Setting
// Source opens it over HTTP: a successful reply with an X-Content-Duration header (seconds) opens
// the media (MediaOpened, NaturalDuration from the header), anything else fails it (MediaFailed).
// Play, Pause and Stop change CurrentState (CurrentStateChanged); Position moves with the clock
// while playing and MediaEnded comes at the end. Nothing is decoded or drawn. Every event comes on
// the UI thread, posted after the call that caused it.
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        private readonly MediaClock clock;
        private Uri source;
        private int openings;
        private bool opened;

        public MediaElement()
        {
            clock = new MediaClock(OnEnded);
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                if (Equals(source, value)) return;
                source = value;
                Open();
            }
        }

        public MediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public bool CanSeek { get; private set; }

        // Seeking before the media has opened does nothing.
        public TimeSpan Position
        {
            get { return clock.Position; }
            set { if (opened) clock.Position = value; }
        }

        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler MediaEnded;

        public event RoutedEventHandler CurrentStateChanged;

        public void Play()
        {
            if (!opened) return;
            clock.Start();
            SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            if (!opened) return;
            clock.Pause();
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            if (!opened) return;
            clock.Reset();
            SetState(MediaElementState.Stopped);
        }

        private void Open()
        {
            int current = ++openings;
            opened = false;
            CanSeek = false;
            NaturalDuration = new Duration(TimeSpan.Zero);
            clock.Reset();
            if (source == null)
            {
                SetState(MediaElementState.Closed);
                return;
            }
            SetState(MediaElementState.Opening);
            Uri uri = source;
            MediaClock.Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ContinueWith(reply =>
            {
                TimeSpan length = TimeSpan.Zero;
                Exception error = reply.Exception != null ? reply.Exception.GetBaseException() : null;
                if (error == null)
                {
                    using (HttpResponseMessage response = reply.Result)
                    {
                        string header = response.Headers.Concat(response.Content.Headers)
                            .Where(h => h.Key.Equals("X-Content-Duration", StringComparison.OrdinalIgnoreCase))
                            .SelectMany(h => h.Value).FirstOrDefault();
                        double seconds;
                        if (!response.IsSuccessStatusCode)
                            error = new HttpRequestException("The media server answered " + (int)response.StatusCode + " for " + uri + ".");
                        else if (header == null || !double.TryParse(header, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                            error = new InvalidOperationException("The media at " + uri + " has no length (X-Content-Duration).");
                        else
                            length = TimeSpan.FromSeconds(seconds);
                    }
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (current != openings) return;
                    if (error != null)
                    {
                        SetState(MediaElementState.Closed);
                        Post(() => MediaFailed, handler => handler(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this }));
                        return;
                    }
                    opened = true;
                    // Any opened media gets CanSeek true in this stub, whereas Silverlight takes
                    // it from the media and reports false for a live stream.
                    CanSeek = true;
                    NaturalDuration = new Duration(length);
                    clock.Duration = length;
                    // After opening, this stub always stops and waits for Play, whereas
                    // Silverlight's MediaElement has AutoPlay, true by default, and starts playing
                    // by itself.
                    SetState(MediaElementState.Stopped);
                    Post(() => MediaOpened, handler => handler(this, new RoutedEventArgs { OriginalSource = this }));
                });
            });
        }

        private void OnEnded()
        {
            SetState(MediaElementState.Paused);
            Post(() => MediaEnded, handler => handler(this, new RoutedEventArgs { OriginalSource = this }));
        }

        private void SetState(MediaElementState state)
        {
            CurrentState = state;
            Post(() => CurrentStateChanged, handler => handler(this, new RoutedEventArgs { OriginalSource = this }));
        }

        // The handlers are read when the event is raised, so one taken off before then is not called.
        private void Post<T>(Func<T> handlers, Action<T> raise) where T : class
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                T handler = handlers();
                if (handler != null) raise(handler);
            });
        }
    }
}
