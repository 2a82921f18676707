using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// Holds the properties of EntityBase objects. Available to general objects such as playlists.
    /// </summary>
    public class EntityBase
    {
        /// <summary>
        /// Getters return an empty string in place of null, so absent JSON fields read as empty.
        /// </summary>
        [JsonProperty("id")]
        public string EntityId
        {
            get { return entityId ?? string.Empty; }
            set { entityId = value; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return name ?? string.Empty; }
            set { name = value; }
        }

        private string entityId;
        private string name;
    }
}
