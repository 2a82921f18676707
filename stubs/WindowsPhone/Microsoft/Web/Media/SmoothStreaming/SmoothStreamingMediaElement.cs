// Stand-in for the IIS Smooth Streaming client's SmoothStreamingMediaElement and its state.
// Fetching the manifest and playing are not written yet: Play, Pause, Stop, seeking and
// FlushBuffers throw.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public class SmoothStreamingMediaElement : Control, IDisposable
    {
        private TimeSpan position;

        public Uri SmoothStreamingSource { get; set; }

        public LicenseAcquirer LicenseAcquirer { get; set; }

        public ManifestInfo ManifestInfo { get; private set; }

        public SmoothStreamingMediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public bool CanSeek { get; private set; }

        public TimeSpan Position
        {
            get { return position; }
            set { throw new NotImplementedException("SmoothStreamingMediaElement.Position (seek): playback is not written yet."); }
        }

        public event EventHandler ManifestReady;

        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler MediaEnded;

        public event RoutedEventHandler CurrentStateChanged;

        public event EventHandler<SeekCompletedEventArgs> SeekCompleted;

        public event EventHandler<TrackChangedEventArgs> PlaybackTrackChanged;

        public void Play()
        {
            throw new NotImplementedException("SmoothStreamingMediaElement.Play: playback is not written yet.");
        }

        public void Pause()
        {
            throw new NotImplementedException("SmoothStreamingMediaElement.Pause: playback is not written yet.");
        }

        public void Stop()
        {
            throw new NotImplementedException("SmoothStreamingMediaElement.Stop: playback is not written yet.");
        }

        public void FlushBuffers(TimeSpan startPosition, bool flushVideo, bool flushAudio)
        {
            throw new NotImplementedException("SmoothStreamingMediaElement.FlushBuffers: playback is not written yet.");
        }

        // Nothing is held yet (no download, no playback).
        public void Dispose()
        {
        }
    }

    public enum SmoothStreamingMediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    public sealed class SeekCompletedEventArgs : EventArgs
    {
    }

    public sealed class TrackChangedEventArgs : EventArgs
    {
    }
}
