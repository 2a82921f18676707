using System;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// JSON data that holds:
    /// 
    /// toplevel entities e.g. sports list
    /// list entities    e.g. newest media
    /// item entities       e.g. product
    /// 
    /// </summary>
    [JsonObject]
    public class ProductionEntity : Entity
    {
        #region Ctor
        public ProductionEntity()
        {
            ProductionProvider = new Provider();
            ProductionChannel = new Channel();
            ProductionSeries = new Series();
            ProductionSeason = new Season();

            ProductionMediaArray = new ObservableCollection<Media>();
            // Has no effect, because the Playable setter below discards the value.
            Playable = true;
        }

        public ProductionEntity(ProductionEntity productionEntity) : base(productionEntity)
        {
            Duration = productionEntity.Duration;
            EpisodeSequence = productionEntity.EpisodeSequence;
            ReleaseDate = productionEntity.ReleaseDate;
            ExpiryDate = productionEntity.ExpiryDate;

            // Sub-objects are cloned rather than shared, so changes to the copy's channel, season,
            // provider or series do not reach the original.
            if (productionEntity.ProductionChannel != null) ProductionChannel = productionEntity.ProductionChannel.ShallowCopy();
            if (productionEntity.ProductionSeason != null) ProductionSeason = productionEntity.ProductionSeason.ShallowCopy();
            if (productionEntity.ProductionProvider != null) ProductionProvider = productionEntity.ProductionProvider.ShallowCopy();
            if (productionEntity.ProductionSeries != null) ProductionSeries = productionEntity.ProductionSeries.ShallowCopy();

            if (productionEntity.ProductionMediaArray != null)
            {
                var mediaLinks = new ObservableCollection<Media>();
                // Each media item is cloned into a new collection, so the copy's list and items
                // can change without touching the original.
                for (var i = 0; i < productionEntity.ProductionMediaArray.Count; i++)
                {
                    mediaLinks.Add(productionEntity.ProductionMediaArray[i].ShallowCopy());
                }
                ProductionMediaArray = mediaLinks;
            }
        }
        #endregion

        #region Properties

        public const string SmoothStreaming = "ism";

        /// <summary>
        /// Duration of the video
        /// </summary>
        [JsonProperty("duration")]
        public double? Duration
        {
            get;
            set;
        }

        /// <summary>
        /// Episode sequence number
        /// </summary>
        [JsonProperty("sequence")]
        public int EpisodeSequence
        {
            get;
            set;
        }

        /// <summary>
        /// Date (UTC) when the episode was released for the first time.
        /// </summary>
        [JsonProperty("aireddate")]
        public DateTime? ReleaseDate
        {
            get;
            set;
        }

        /// <summary>
        /// Expiration date after when the video cannot be accessed and playback stops.
        /// </summary>
        [JsonProperty("expirydate")]
        public DateTime? ExpiryDate
        {
            get;
            set;
        }

        /// <summary>
        /// Provider of this production
        /// </summary>
        [JsonProperty("videocontentpartner")]
        public Provider ProductionProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Channel on which the this production is available.
        /// </summary>
        [JsonProperty("videochannel")]
        public Channel ProductionChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Episode's series; a reply that gives it as null leaves an empty one, as a film's has.
        /// </summary>
        [JsonProperty("videoseries")]
        public Series ProductionSeries
        {
            get { return productionSeries; }
            set { productionSeries = value ?? new Series(); }
        }

        private Series productionSeries;

        /// <summary>
        /// Episode's season
        /// </summary>
        [JsonProperty("videoseason")]
        public Season ProductionSeason
        {
            get;
            set;
        }

        /// <summary>
        /// Array of equivalent media sources to this production. (Serves also as a parsing endpoint.)
        /// </summary>
        [JsonProperty("videomedia")]
        public ObservableCollection<Media> ProductionMediaArray
        {
            get;
            set;
        }

        /// <summary>
        /// Primary Production Media shortcut access.
        /// </summary>
        public Media ProductionMedia
        {
            get
            {
                // Reading this property adds an empty Media to the collection when it is empty, so
                // a read changes the data; it throws if the collection is null.
                if (ProductionMediaArray.Count == 0)
                {
                    ProductionMediaArray.Add(new Media());
                }

                return ProductionMediaArray[0];
            }
            set
            {
                // Inserts in front rather than replacing, so the previous primary item moves to
                // index 1.
                ProductionMediaArray.Insert(0, value);
            }
        }

        /// <summary>
        /// Derived only from expiry; values set here, including by the base copy constructor, are
        /// ignored.
        /// </summary>
        public override bool Playable
        {
            get
            {
                return !IsExpired;
            }
            set
            {
                ;
            }
        }

        public bool IsExpired
        {
            get
            {

                // Without an expiry date a production never expires.
                if (ExpiryDate != null)
                {
                    var epire = ExpiryDate.Value.Subtract(DateTime.UtcNow);
                    // Treated as expired when less than one minute remains, e.g. at 30 seconds
                    // left it already reports expired.
                    if (epire.TotalMinutes < 1)
                    {
                        return true;
                    }
                }
                
                return false;
            }
            protected set { ; }
        }

        #endregion


        #region Helper classes

        [JsonObject]
        public class Provider : EntityBase
        {
            /// <summary>
            /// Provides shallow copy for the Provider object.
            /// </summary>
            /// <returns>A shallow copy of the Provider object.</returns>
            public Provider ShallowCopy()
            {
                return (Provider)MemberwiseClone();
            }

        }

        [JsonObject]
        public class Channel : EntityBase
        {
            /// <summary>
            /// Provides shallow copy for the Channel object.
            /// </summary>
            /// <returns>A shallow copy of the Channel object.</returns>
            public Channel ShallowCopy()
            {
                return (Channel)MemberwiseClone();
            }

        }

        [JsonObject]
        public class Series : EntityBase
        {
            /// <summary>
            /// Provides shallow copy for the Series object.
            /// </summary>
            /// <returns>A shallow copy of the Series object.</returns>
            public Series ShallowCopy()
            {
                return (Series)MemberwiseClone();
            }

        }

        [JsonObject]
        public class Season : EntityBase
        {
            /// <summary>
            /// Provides shallow copy for the Season object.
            /// </summary>
            /// <returns>A shallow copy of the Season object.</returns>
            public Season ShallowCopy()
            {
                return (Season)MemberwiseClone();
            }

        }

        /// <summary>
        /// Media subclass for a production.
        /// </summary>
        public class Media
        {
            /// <summary>
            /// Bitrate
            /// </summary>
            public int Bitrate
            {
                get { return bitrate; }
                set { bitrate = value; }
            }

            /// <summary>
            /// Source height
            /// </summary>
            public int Height
            {
                get { return height; }
                set { height = value; }
            }

            /// <summary>
            /// Provides media format. Manifest for Smooth Streaming.
            /// </summary>
            public bool IsSmoothStreaming
            {
                // Ordinal match on "ism"; any other case or value reports false.
                get { return StreamType == SmoothStreaming; }
            }

            /// <summary>
            /// Provides license URL or empty string if it doesn't exist.
            /// </summary>
            public string LicenseUrl
            {
                get { return licenseurl ?? string.Empty; }
                set { licenseurl = value; }
            }

            /// <summary>
            /// Size indication of this media.
            /// </summary>
            public int SizeInBytes
            {
                get { return sizeinbytes; }
                set { sizeinbytes = value; }
            }

            /// <summary>
            /// Provides stream type as string or empty string if it doesn't exist.
            /// </summary>
            public string StreamType
            {
                get { return streamType ?? string.Empty; }
                set { streamType = value; }
            }

            /// <summary>
            /// Provides network URL or empty string if it doesn't exist.
            /// </summary>
            public string Url
            {
                get { return url ?? string.Empty; }
                set { url = value; }
            }

            /// <summary>
            /// Source width
            /// </summary>
            public int Width
            {
                get { return width; }
                set { width = value; }
            }

            /// <summary>
            /// Provides content protection information or empty string if it doesn't exist.
            /// </summary>
            public string ContentProtection
            {
                get { return contentProtection ?? string.Empty; }
                set { contentProtection = value; }
            }


            public bool IsProtected
            {
                get
                {
                    // Empty and the literal "none" both mean unprotected; the match is
                    // case-sensitive.
                    return !string.IsNullOrEmpty(ContentProtection) && ContentProtection != "none";
                }
            }

            /// <summary>
            /// Provides shallow copy for the Media object.
            /// </summary>
            /// <returns>A shallow copy of the Media object.</returns>
            public Media ShallowCopy()
            {
                // All fields are value types or strings, so the clone shares no mutable state.
                return (Media)MemberwiseClone();
            }

            private int bitrate;
            private int height;
            private string licenseurl;
            private int sizeinbytes;
            private string streamType;
            private string url;
            private int width;
            private string contentProtection;
        }

        #endregion
    }
}
