using System;

namespace Nokia.Media.Video.Utils
{
    /// <summary>
    /// Interface for saving and reading data to and from Isolated storage
    /// </summary>
    public interface IIsolatedStorageManager
    {
        /// <summary>
        /// Reads the data from the isolated storage with the given key
        /// </summary>
        /// <typeparam name="T">The type of the data</typeparam>
        /// <param name="key">
        /// Key for the data. Key cannot be null or empty. It is also not 
        /// case insensitive.
        /// </param>
        /// <param name="output">The read data; left as it was when the read fails</param>
        /// <returns>True if read is successful. False otherwise</returns>
        bool TryReadSettings<T>(string key, ref T output);

        /// <summary>
        /// Reads the data from the isolated storage with the given key
        /// </summary>
        /// <typeparam name="T">The type of the data</typeparam>
        /// <param name="key">
        /// Key for the data. Key cannot be null or empty. It is also not 
        /// case insensitive.
        /// <returns>
        /// Returns the data in the isolated storage with the given key.
        /// </returns>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the key is null
        /// </exception>
        /// <exception cref="IsolatedStorageException">
        /// Thrown when the key is not found in Isolated storage
        /// </exception>
        T ReadSettings<T>(string key);

        /// <summary>
        /// Saves the data with the given key to isolated storage
        /// </summary>
        /// <typeparam name="T">The type of the data</typeparam>
        /// <param name="key">
        /// Key for the data. Key cannot be null or empty. It is also not 
        /// case insensitive. 
        /// </param>
        /// <param name="data">The data to be saved</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the key is null
        /// </exception>
        void SaveSettings<T>(string key, T data);

        /// <summary>
        /// Deletes the data from the isolated storage with the given key
        /// </summary>
        /// <param name="key">
        /// Key for the data. Key cannot be null or empty. It is also not 
        /// case insensitive. <exception cref="ArgumentNullException">
        /// Thrown when the key is null
        /// </exception>
        void DeleteSettings(string key);
    }
}
