/*
 * Adds a playback position in seconds and a provider logo address to a production entity; the
 * constructors set or copy both values.
 */
using Nokia.Media.Video.Utils;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.MediaApi;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// A watched video. Includes the progress of the video
    /// </summary>
    public class WatchedProductionEntity : ProductionEntity
    {
        /// <summary>
        /// Leaves SecondsPlayed and ProviderLogoUri null.
        /// </summary>
        public WatchedProductionEntity() : base() { }

        /// <summary>
        /// Starts a watched entry from a plain production, with the logo address empty rather than
        /// null.
        /// </summary>
        public WatchedProductionEntity(ProductionEntity productionEntity, double secondsPlayed = 0)
            : base(productionEntity)
        {
            this.SecondsPlayed = secondsPlayed;
            this.ProviderLogoUri = string.Empty;
        }

        /// <summary>
        /// Copies both watched values from the source entity.
        /// </summary>
        public WatchedProductionEntity(WatchedProductionEntity watchedProductionEntity)
            : base(watchedProductionEntity)
        {
            this.SecondsPlayed = watchedProductionEntity.SecondsPlayed;
            this.ProviderLogoUri = watchedProductionEntity.ProviderLogoUri;
        }

        /// <summary>
        /// Last watched position in seconds
        /// </summary>
        public double? SecondsPlayed { get; set; }

        public string ProviderLogoUri { get; set; }
    }
}
