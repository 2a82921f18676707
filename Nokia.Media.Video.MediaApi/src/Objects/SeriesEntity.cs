using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// Series entity that holds more information than a base entity.
    /// </summary>
    [JsonObject]
    public class SeriesEntity : Entity
    {
        public SeriesEntity()
        {
            // Both references default to empty objects so absent JSON fields read as empty names
            // and ids.
            SeriesChannel = new EntityBase();
            SeriesProvider = new EntityBase();
        }

        /// <summary>
        /// Series channel 
        /// </summary>
        [JsonProperty("videochannel")]
        public EntityBase SeriesChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Series website
        /// </summary>
        [JsonProperty("websiteurl")]
        public string WebsiteUrl
        {
            get { return websiteUrl ?? string.Empty; }
            set { websiteUrl = value; }
        }

        /// <summary>
        /// Series provider
        /// </summary>
        [JsonProperty("videocontentpartner")]
        public EntityBase SeriesProvider
        {
            get;
            set;
        }

        private string websiteUrl;
    }
}
