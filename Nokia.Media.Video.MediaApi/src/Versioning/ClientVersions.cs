/*
 * Json.NET models of a version-check reply with two top-level objects, optional and mandatory. In
 * each of them, the string under the key version binds to Value.
 */
using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Versioning
{
    [JsonObject]
    public class ClientVersions
    {
        [JsonProperty(PropertyName = "optional")]
        public ClientVersion Optional { get; set; }

        [JsonProperty(PropertyName = "mandatory")]
        public ClientVersion Mandatory { get; set; }
    }
    [JsonObject]
    public class ClientVersion
    {
        [JsonProperty(PropertyName = "version")]
        public string Value { get; set; }
    }
}
