/*
 * Maps a provider reply to an Entity that also has a website URL and the channels the provider
 * owns; WebsiteUrl returns an empty string instead of null.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// Provider data
    /// </summary>
    [JsonObject]
    public class ProviderEntity : Entity
    {
        public ProviderEntity()
        {
            // Starting with an empty collection lets callers enumerate channels when a reply omits
            // them.
            ProviderChannels = new ObservableCollection<ChannelEntity>();
        }

        /// <summary>
        /// Tells providers website
        /// </summary>
        [JsonProperty("websiteurl")]
        public string WebsiteUrl
        {
            get { return websiteUrl ?? string.Empty; }
            set { websiteUrl = value; }
        }

        /// <summary>
        /// Channels the provider owns
        /// </summary>
        [JsonProperty("videochannels")]
        public ObservableCollection<ChannelEntity> ProviderChannels
        {
            get;
            set;
        }

        private string websiteUrl;
    }
}
