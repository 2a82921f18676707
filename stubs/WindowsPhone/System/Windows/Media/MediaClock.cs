// Part of the stand-in for the phone's media playback (no type of its own on the phone): the clock
// that MediaElement and SmoothStreamingMediaElement play by, and their HTTP client. The position is
// computed from the time elapsed since playing started, so it moves with the clock without
// anything ticking; one timer posts the end of the media to the UI thread.
using System.Diagnostics;
using System.Net.Http;
using System.Threading;

namespace System.Windows.Media
{
    internal sealed class MediaClock
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Action ended;
        private readonly Stopwatch running = new Stopwatch();
        private TimeSpan origin;
        private TimeSpan duration;
        private Timer endTimer;
        private int generation;

        // ended: called on the UI thread when the position reaches the end while playing.
        internal MediaClock(Action ended)
        {
            this.ended = ended;
        }

        internal TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; Schedule(); }
        }

        internal TimeSpan Position
        {
            get
            {
                TimeSpan position = origin + running.Elapsed;
                return position > duration ? duration : position;
            }
            set
            {
                origin = value < TimeSpan.Zero ? TimeSpan.Zero : value > duration ? duration : value;
                if (running.IsRunning) running.Restart();
                Schedule();
            }
        }

        internal void Start()
        {
            if (running.IsRunning) return;
            running.Start();
            Schedule();
        }

        internal void Pause()
        {
            origin = Position;
            running.Reset();
            Schedule();
        }

        // Back to the start, not running (Stop, a new source, Dispose).
        internal void Reset()
        {
            origin = TimeSpan.Zero;
            running.Reset();
            Schedule();
        }

        private void Schedule()
        {
            int current = ++generation;
            if (endTimer != null) endTimer.Dispose();
            endTimer = null;
            if (!running.IsRunning) return;
            TimeSpan left = duration - Position;
            endTimer = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (current != generation || !running.IsRunning) return;
                if (Position < duration)
                {
                    Schedule();
                    return;
                }
                origin = duration;
                running.Reset();
                Schedule();
                ended();
            }), null, left < TimeSpan.Zero ? TimeSpan.Zero : left, Timeout.InfiniteTimeSpan);
        }
    }
}
