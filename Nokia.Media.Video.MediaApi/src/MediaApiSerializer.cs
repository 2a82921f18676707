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
        /// <param name="p">Raw data to be deserialized.</param>
        /// <returns>Deserialized response.</returns>
        public T DeserializeResponse<T>(string p) where T : class
        {
            // Calls are serialized on one lock per serializer instance, so concurrent callers of
            // the same instance deserialize one at a time.
            lock (serializationLock)
            {
                T result = JsonConvert.DeserializeObject<T>(p);
                return result;
            }
        }

        private object serializationLock = new object();
    }
}
