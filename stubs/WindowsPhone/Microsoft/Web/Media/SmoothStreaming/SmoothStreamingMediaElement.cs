// Stand-in for the IIS Smooth Streaming client's SmoothStreamingMediaElement and its state.
// Setting SmoothStreamingSource fetches the manifest over HTTP and builds ManifestInfo from it (one
// segment; a stream per StreamIndex, a track per QualityLevel with its attributes), then raises
// ManifestReady, where the app may RestrictTracks. Media with a Protection element need a licence
// from the LicenseAcquirer (the element's own one when none is set), which this stand-in never
// gets to play (see LicenseAcquirer). Clear media open once the first fragment of each stream,
// from the best track left to it, has been fetched: MediaOpened, with NaturalDuration from the
// manifest. Play, Pause, Stop, seeking (SeekCompleted) and the end of the media behave as in the
// stand-in MediaElement. Nothing is decoded or drawn; every event comes on the UI thread, posted
// after the call that caused it, and none after Dispose.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public class SmoothStreamingMediaElement : Control, IDisposable
    {
        private readonly MediaClock clock;
        private readonly Dictionary<StreamInfo, XElement> streamIndexes = new Dictionary<StreamInfo, XElement>();
        private Uri source;
        private int openings;
        private bool opened;
        private bool disposed;

        public SmoothStreamingMediaElement()
        {
            clock = new MediaClock(OnEnded);
        }

        public Uri SmoothStreamingSource
        {
            get { return source; }
            set
            {
                if (Equals(source, value)) return;
                source = value;
                Open();
            }
        }

        public LicenseAcquirer LicenseAcquirer { get; set; }

        public ManifestInfo ManifestInfo { get; private set; }

        public SmoothStreamingMediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public bool CanSeek { get; private set; }

        // Seeking before the media has opened does nothing; a seek ends with SeekCompleted.
        public TimeSpan Position
        {
            get { return clock.Position; }
            set
            {
                if (!opened) return;
                clock.Position = value;
                Post(() => SeekCompleted, handler => handler(this, new SeekCompletedEventArgs()));
            }
        }

        public event EventHandler ManifestReady;

        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler MediaEnded;

        public event RoutedEventHandler CurrentStateChanged;

        public event EventHandler<SeekCompletedEventArgs> SeekCompleted;

        /// <summary>
        /// Never raised in this stub, which picks one track per stream and never switches; the real
        /// element raises it whenever adaptive playback moves to a track of another bitrate.
        /// </summary>
        public event EventHandler<TrackChangedEventArgs> PlaybackTrackChanged;

        public void Play()
        {
            if (!opened) return;
            clock.Start();
            SetState(SmoothStreamingMediaElementState.Playing);
        }

        public void Pause()
        {
            if (!opened) return;
            clock.Pause();
            SetState(SmoothStreamingMediaElementState.Paused);
        }

        public void Stop()
        {
            if (!opened) return;
            clock.Reset();
            SetState(SmoothStreamingMediaElementState.Stopped);
        }

        // Nothing is buffered here.
        public void FlushBuffers(TimeSpan startPosition, bool flushVideo, bool flushAudio)
        {
        }

        public void Dispose()
        {
            disposed = true;
            openings++;
            opened = false;
            clock.Reset();
        }

        private void Open()
        {
            int current = ++openings;
            opened = false;
            CanSeek = false;
            ManifestInfo = null;
            streamIndexes.Clear();
            NaturalDuration = new Duration(TimeSpan.Zero);
            clock.Reset();
            if (source == null)
            {
                SetState(SmoothStreamingMediaElementState.Closed);
                return;
            }
            SetState(SmoothStreamingMediaElementState.Opening);
            Uri manifestUri = source;
            Fetch(manifestUri, current, OnManifest);
        }

        private void OnManifest(Uri manifestUri, string text, int current)
        {
            XElement manifest;
            var streams = new List<StreamInfo>();
            TimeSpan length;
            try
            {
                manifest = XElement.Parse(text);
                if (manifest.Name.LocalName != "SmoothStreamingMedia") throw new FormatException("not a Smooth Streaming manifest");
                foreach (XElement index in manifest.Elements("StreamIndex"))
                {
                    var tracks = index.Elements("QualityLevel").Select(level => new TrackInfo(
                        ulong.Parse((string)level.Attribute("Bitrate") ?? "0", CultureInfo.InvariantCulture),
                        level.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value))).ToList();
                    string type = (string)index.Attribute("Type");
                    var stream = new StreamInfo(type == "video" ? MediaStreamType.Video : type == "audio" ? MediaStreamType.Audio : MediaStreamType.Script, tracks);
                    streams.Add(stream);
                    streamIndexes[stream] = index;
                }
                double timeScale = double.Parse((string)manifest.Attribute("TimeScale") ?? "10000000", CultureInfo.InvariantCulture);
                length = TimeSpan.FromSeconds(double.Parse((string)manifest.Attribute("Duration") ?? "0", CultureInfo.InvariantCulture) / timeScale);
            }
            catch (Exception e)
            {
                Fail(new InvalidOperationException("The manifest at " + manifestUri + " cannot be read: " + e.Message, e));
                return;
            }
            ManifestInfo = new ManifestInfo(new List<SegmentInfo> { new SegmentInfo(streams) });
            NaturalDuration = new Duration(length);
            clock.Duration = length;

            EventHandler ready = ManifestReady;
            if (ready != null) ready(this, EventArgs.Empty);
            if (current != openings) return;

            XElement protection = manifest.Elements("Protection").Elements("ProtectionHeader").FirstOrDefault();
            if (protection != null)
            {
                AcquireLicence(protection.Value, current);
                return;
            }
            FetchFirstFragments(manifestUri, current);
        }

        private void AcquireLicence(string protectionHeader, int current)
        {
            LicenseAcquirer acquirer = LicenseAcquirer ?? new LicenseAcquirer();
            string rightsHeader = RightsHeader(protectionHeader) ?? string.Empty;
            Match laUrl = Regex.Match(rightsHeader, "<LA_URL>(.*?)</LA_URL>");
            Uri licenseServerUri = acquirer.LicenseServerUriOverride;
            if (licenseServerUri == null && laUrl.Success)
            {
                Uri.TryCreate(WebUtility.HtmlDecode(laUrl.Groups[1].Value), UriKind.Absolute, out licenseServerUri);
            }
            if (licenseServerUri == null)
            {
                Fail(new InvalidOperationException("The protected media name no licence server."));
                return;
            }
            // The stand-in's own challenge: the content's rights-management header, unsigned.
            string challenge = "<?xml version=\"1.0\" encoding=\"utf-8\"?><AcquireLicense><Challenge><LA><Version>1</Version><ContentHeader>" +
                rightsHeader + "</ContentHeader></LA></Challenge></AcquireLicense>";
            acquirer.Acquire(new MemoryStream(Encoding.UTF8.GetBytes(challenge)), licenseServerUri, error =>
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (current == openings) Fail(error);
                }));
        }

        // The rights-management header (WRMHEADER, UTF-16) of a PlayReady Object in Base64.
        private static string RightsHeader(string playReadyObject)
        {
            try
            {
                byte[] data = Convert.FromBase64String(playReadyObject.Trim());
                int records = BitConverter.ToUInt16(data, 4);
                for (int at = 6, i = 0; i < records; i++)
                {
                    int type = BitConverter.ToUInt16(data, at);
                    int length = BitConverter.ToUInt16(data, at + 2);
                    if (type == 1) return Encoding.Unicode.GetString(data, at + 4, length);
                    at += 4 + length;
                }
            }
            catch (FormatException)
            {
            }
            catch (ArgumentException)
            {
            }
            return null;
        }

        // One fragment per stream, from the highest bitrate among the tracks it may play.
        private void FetchFirstFragments(Uri manifestUri, int current)
        {
            var fragments = new List<Uri>();
            foreach (StreamInfo stream in ManifestInfo.Segments.SelectMany(s => s.AvailableStreams))
            {
                TrackInfo track = stream.SelectedTracks.OrderByDescending(t => t.Bitrate).FirstOrDefault();
                if (track == null)
                {
                    Fail(new InvalidOperationException("A " + stream.Type + " stream has no track to play."));
                    return;
                }
                XElement index = streamIndexes[stream];
                XElement chunk = index.Elements("c").FirstOrDefault();
                string start = chunk != null ? (string)chunk.Attribute("t") ?? "0" : "0";
                string template = (string)index.Attribute("Url") ?? string.Empty;
                fragments.Add(new Uri(manifestUri, template.Replace("{bitrate}", track.Bitrate.ToString(CultureInfo.InvariantCulture))
                    .Replace("{Bitrate}", track.Bitrate.ToString(CultureInfo.InvariantCulture))
                    .Replace("{start time}", start).Replace("{start_time}", start)));
            }
            Task.WhenAll(fragments.Select(uri => MediaClock.Http.GetAsync(uri))).ContinueWith(replies =>
            {
                Exception error = replies.Exception != null ? replies.Exception.GetBaseException() : null;
                if (error == null)
                {
                    HttpResponseMessage refused = replies.Result.FirstOrDefault(r => !r.IsSuccessStatusCode);
                    if (refused != null) error = new HttpRequestException("The media server answered " + (int)refused.StatusCode + " for " + refused.RequestMessage.RequestUri + ".");
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (current != openings) return;
                    if (error != null)
                    {
                        Fail(error);
                        return;
                    }
                    opened = true;
                    CanSeek = true;
                    // Opened media stays Stopped until Play is called, as this stub has no
                    // AutoPlay; the real element, whose AutoPlay is on by default, starts playing
                    // by itself once the media opens.
                    SetState(SmoothStreamingMediaElementState.Stopped);
                    Post(() => MediaOpened, handler => handler(this, new RoutedEventArgs { OriginalSource = this }));
                });
            });
        }

        private void Fetch(Uri uri, int current, Action<Uri, string, int> done)
        {
            MediaClock.Http.GetAsync(uri).ContinueWith(reply =>
            {
                Exception error = reply.Exception != null ? reply.Exception.GetBaseException() : null;
                string text = null;
                if (error == null && !reply.Result.IsSuccessStatusCode)
                    error = new HttpRequestException("The media server answered " + (int)reply.Result.StatusCode + " for " + uri + ".");
                else if (error == null)
                    text = reply.Result.Content.ReadAsStringAsync().Result;
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (current != openings) return;
                    if (error != null) Fail(error);
                    else done(uri, text, current);
                });
            });
        }

        private void Fail(Exception error)
        {
            opened = false;
            SetState(SmoothStreamingMediaElementState.Closed);
            Post(() => MediaFailed, handler => handler(this, new ExceptionRoutedEventArgs(error) { OriginalSource = this }));
        }

        private void OnEnded()
        {
            SetState(SmoothStreamingMediaElementState.Paused);
            Post(() => MediaEnded, handler => handler(this, new RoutedEventArgs { OriginalSource = this }));
        }

        private void SetState(SmoothStreamingMediaElementState state)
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
                if (handler != null && !disposed) raise(handler);
            });
        }
    }

    public enum SmoothStreamingMediaElementState
    {
        Closed,
        Opening,
        /// <summary>
        /// Never set by this stub, which goes straight from Opening to Stopped and from Play to
        /// Playing; the real element reports Buffering while it fills its buffer.
        /// </summary>
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    public sealed class SeekCompletedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Carries nothing here, unlike the real event arguments, which give the track that playback
    /// changed to.
    /// </summary>
    public sealed class TrackChangedEventArgs : EventArgs
    {
    }
}
