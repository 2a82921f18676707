/*
 * Chooses which Smooth Streaming tracks may play on this device. MaximumAllowedBitrate maps the
 * current network type to one of the caps in App.Settings. ChooseMedia walks the stream's tracks
 * in their given order, groups consecutive tracks of the same size that fit within 720x480, and
 * stops at the first track whose bitrate is above the cap. The largest group wins, a later group
 * winning ties. Width and height come from the track attributes, falling back to the track's
 * position when a track has none.
 */
namespace Nokia.Media.VideoClient.Common.SmoothStreaming
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Phone.Net.NetworkInformation;
    using Microsoft.Web.Media.SmoothStreaming;

    public class SmoothStreamingMediaChooser
    {
        /// <summary>
        /// Tracks wider or taller than 720x480 are never added to a group.
        /// </summary>
        private const int MaximumAllowedWidth = 720;
        private const int MaximumAllowedHeight = 480;

        /// <summary>
        /// Wi-Fi and Ethernet use the wireless cap, GSM and CDMA the GSM cap, any other type the
        /// other-networks cap; with no network it returns 0, which makes ChooseMedia stop at the
        /// first track whose Bitrate is above 0.
        /// </summary>
        public ulong MaximumAllowedBitrate()
        {
            ulong maxMobileBitrate = 0;
            if (DeviceNetworkInformation.IsNetworkAvailable)
            {
                var networkType = NetworkInterface.NetworkInterfaceType;
                if ((networkType == NetworkInterfaceType.Wireless80211) || (networkType == NetworkInterfaceType.Ethernet))
                {
                    maxMobileBitrate = App.Settings.WirelessMaximumBitrate;
                }
                else if ((networkType == NetworkInterfaceType.MobileBroadbandGsm) || (networkType == NetworkInterfaceType.MobileBroadbandCdma))
                {
                    maxMobileBitrate = App.Settings.GsmMaximumBitrate;
                }
                else
                {
                    maxMobileBitrate = App.Settings.OtherNetworksMaximumBitrate;
                }
            }

            return maxMobileBitrate;
        }

        /// <summary>
        /// Example with cap 1500000: A 320x240 300k and B 320x240 400k form group [A,B]; C 640x480
        /// 800k closes it and starts [C]; D 1280x720 2M does not fit and is over the cap, so the
        /// loop stops; since [C] is smaller than [A,B], the result is [A,B].
        /// </summary>
        public List<TrackInfo> ChooseMedia(StreamInfo streamInfo, ulong maxMobileBitrate)
        {
            var maximizedTrackCollection = new List<TrackInfo>();
            var tempSelectedTrackCollection = new List<TrackInfo>();

            // Width and height are those of the last track added; starting at 0 makes the first
            // fitting track open a new group.
            ulong height = 0, width = 0, currentTrackIndex = 0;
            foreach (var track in streamInfo.AvailableTracks)
            {
                currentTrackIndex++;

                ulong trackWidth = currentTrackIndex, trackHeight = currentTrackIndex;
                this.ExtractWidthAndHeight(track, currentTrackIndex, out trackWidth, out trackHeight);
                // A change to a fitting size closes the current group; it replaces the best so far
                // only when it is at least as large, and a smaller one is dropped.
                if ((trackWidth != width) || (trackHeight != height))
                {
                    if ((trackWidth <= MaximumAllowedWidth) &&
                        (trackHeight <= MaximumAllowedHeight))
                    {
                        if (tempSelectedTrackCollection.Count >= maximizedTrackCollection.Count)
                        {
                            maximizedTrackCollection = tempSelectedTrackCollection;
                        }
                        tempSelectedTrackCollection = new List<TrackInfo>();
                    }
                }

                // Tested after the group check and before adding, so this track and all later ones
                // are left out.
                if (track.Bitrate > maxMobileBitrate)
                {
                    break;
                }

                if ((trackWidth <= MaximumAllowedWidth) && (trackHeight <= MaximumAllowedHeight))
                {
                    tempSelectedTrackCollection.Add(track);
                    width = trackWidth;
                    height = trackHeight;
                }
            }

            // Count > 0 keeps an empty trailing group from replacing the best one, and >= lets the
            // last group win a tie.
            if ((tempSelectedTrackCollection.Count >= maximizedTrackCollection.Count) && (tempSelectedTrackCollection.Count > 0))
            {
                maximizedTrackCollection = tempSelectedTrackCollection;
            }

            return maximizedTrackCollection;
        }

        /// <summary>
        /// MaxWidth is preferred over Width and MaxHeight over Height; with neither, the size stays
        /// at the track's position, so such tracks each differ and form one-track groups; an
        /// unparsable value becomes 0 because UInt64.TryParse sets its output to 0 on failure.
        /// </summary>
        private void ExtractWidthAndHeight(TrackInfo track, ulong trackIndex, out ulong width, out ulong height)
        {
            width = trackIndex;
            height = trackIndex;

            string value;
            if (track.Attributes.TryGetValue("MaxWidth", out value) || track.Attributes.TryGetValue("Width", out value))
            {
                UInt64.TryParse(value, out width);
            }

            if (track.Attributes.TryGetValue("MaxHeight", out value) || track.Attributes.TryGetValue("Height", out value))
            {
                UInt64.TryParse(value, out height);
            }
        }
    }
}
