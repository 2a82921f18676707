// Stand-in for the IIS Smooth Streaming client's manifest model: ManifestInfo, SegmentInfo,
// StreamInfo and TrackInfo, as the element builds them from a manifest. RestrictTracks keeps
// the tracks the element may play.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Microsoft.Web.Media.SmoothStreaming
{
    public class ManifestInfo
    {
        internal ManifestInfo(IList<SegmentInfo> segments)
        {
            Segments = segments;
        }

        public IList<SegmentInfo> Segments { get; private set; }
    }

    public class SegmentInfo
    {
        internal SegmentInfo(IList<StreamInfo> availableStreams)
        {
            AvailableStreams = availableStreams;
        }

        public IList<StreamInfo> AvailableStreams { get; private set; }
    }

    public class StreamInfo
    {
        internal StreamInfo(MediaStreamType type, IList<TrackInfo> availableTracks)
        {
            Type = type;
            AvailableTracks = availableTracks;
            SelectedTracks = availableTracks;
        }

        public MediaStreamType Type { get; private set; }

        public IList<TrackInfo> AvailableTracks { get; private set; }

        // The tracks the element may choose from: all, until RestrictTracks narrows them.
        internal IList<TrackInfo> SelectedTracks { get; private set; }

        public void RestrictTracks(IList<TrackInfo> tracks)
        {
            if (tracks == null) throw new ArgumentNullException("tracks");
            SelectedTracks = new List<TrackInfo>(tracks);
        }
    }

    public class TrackInfo
    {
        internal TrackInfo(ulong bitrate, IDictionary<string, string> attributes)
        {
            Bitrate = bitrate;
            Attributes = attributes;
        }

        public ulong Bitrate { get; private set; }

        public IDictionary<string, string> Attributes { get; private set; }
    }
}
