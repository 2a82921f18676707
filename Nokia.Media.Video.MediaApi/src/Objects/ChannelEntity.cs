using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// JSON data for a channel.
    /// </summary>
    [JsonObject]
    public class ChannelEntity : Entity
    {
        public ChannelEntity()
        {
            // Prevents a null provider when the JSON omits the partner.
            ChannelProvider = new EntityBase();
        }

        /// <summary>
        /// Provider of the channel.
        /// </summary>
        [JsonProperty("videocontentpartner")]
        public EntityBase ChannelProvider
        {
            get;
            set;
        }
    }
}
