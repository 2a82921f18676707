/*
 * Holds the app-wide tunable defaults: page sizes for virtualised lists and long list selectors,
 * bitrate caps per network type, and a nested PlayerSettings. App.Settings creates one instance
 * lazily and SmoothStreamingMediaChooser.MaximumAllowedBitrate reads the caps by network type.
 */
namespace Nokia.Media.VideoClient.Common
{
    using System;

    public class CommonSettings
    {
        #region Constructors
        public CommonSettings()
        {
            this.PlayerSettings = new PlayerSettings();
            this.ProviderVirtualisedListPageSize = 20;
            this.ProviderProductionsVirtualisedListPageSize = 20;
            this.SearchProductionsVirtualisedListPageSize = 20;
            this.SearchSeriesVirtualisedListPageSize = 20;
            this.SeriesProductionsVirtualisedListPageSize = 20;
            this.AllSeriesLongListSelectorPageSize = 250;

            // ChooseMedia compares each track's Bitrate with one of these caps and stops at the
            // first track above it.
            this.WirelessMaximumBitrate = 1500000;
            this.GsmMaximumBitrate = 1000000;
            // Evaluates to 500001, so a track whose Bitrate is exactly 500000 still passes the
            // Bitrate > cap test.
            this.OtherNetworksMaximumBitrate = 500 * 1000 + 1; 
        }
        #endregion
        #region Properties & Fields
        public PlayerSettings PlayerSettings { get; private set; }

        public int ProviderVirtualisedListPageSize { get; set; }

        public int ProviderProductionsVirtualisedListPageSize { get; set; }

        public int SearchProductionsVirtualisedListPageSize { get; set; }

        public int SearchSeriesVirtualisedListPageSize { get; set; }

        public int SeriesProductionsVirtualisedListPageSize { get; set; }

        public int AllSeriesLongListSelectorPageSize { get; set; }

        public UInt64 WirelessMaximumBitrate { get; set; }

        public UInt64 GsmMaximumBitrate { get; set; }

        public UInt64 OtherNetworksMaximumBitrate { get; set; }

        #endregion
    }
}
