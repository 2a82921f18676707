using System;
using System.IO.IsolatedStorage;

namespace Nokia.Media.Video.Utils
{
    public class IsolatedStorageManager : IIsolatedStorageManager
    {
        private IsolatedStorageSettings settings;
        /// <summary>
        /// Static, so all instances serialize on one lock over the shared ApplicationSettings.
        /// </summary>
        static object lockObj = new object();
        public IsolatedStorageManager()
        {
            // Holds the app-wide settings store; changes go to that shared dictionary.
            settings = IsolatedStorageSettings.ApplicationSettings;
        }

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
        public void SaveSettings<T>(string key, T data) //throws ArgumentNullException
        {
            // Whitespace-only keys are rejected too, though the exception message mentions only
            // null.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("Key cannot be null");
            }
            lock (lockObj)
            {
                // Overwrites an existing key instead of letting Add throw on a duplicate.
                if (settings.Contains(key)) settings[key] = data;
                else settings.Add(key, data);
            }
        }


        public bool TryReadSettings<T>(string key, ref T output)
        {
            // Output keeps the caller's value whenever false is returned.
            try
            {
                output = ReadSettings<T>(key);
                return true;
            }
            catch (Exception)
            {

                // Missing key, wrong stored type and bad key all land here as false.
                return false;
            }
        }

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
        public T ReadSettings<T>(string key) //throws ArgumentNullException, IsolatedStorageException
        {
            lock (lockObj)
            {
                // The cast throws InvalidCastException when the stored value is not a T.
                if (settings.Contains(key)) return (T)settings[key];
            }
            // Thrown outside the lock, only when the key is absent.
            throw new IsolatedStorageException("Key not found");
        }

        /// <summary>
        /// Deletes the data from the isolated storage with the given key
        /// </summary>
        /// <param name="key">
        /// Key for the data. Key cannot be null or empty. It is also not 
        /// case insensitive. <exception cref="ArgumentNullException">
        /// Thrown when the key is null
        /// </exception>
        public void DeleteSettings(string key)
        {
            lock (lockObj)
            {
                // Deleting an absent key does nothing.
                if (settings.Contains(key)) settings.Remove(key);
            }
        }
    }
}
