using Newtonsoft.Json;  

namespace Nokia.Media.Video.MediaApi
{
    /// <summary>
    /// Serializes EAPI media objects.
    /// </summary>
    public class MediaApiSerializer
    {
        /// <summary>
        /// Deserializes EAPI API endpoint response.
        /// </summary>
        /// <typeparam name="T">Type of the data structure to be deserialized.</typeparam>
        /// <param name="json">Raw data to be deserialized.</param>
        /// <returns>Deserialized response.</returns>
        public T DeserializeResponse<T>(string json) where T : class
        {
            // Calls are serialized on one lock per serializer instance, so concurrent callers of
            // the same instance deserialize one at a time.
            lock (serializationLock)
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        private object serializationLock = new object();
    }
}
