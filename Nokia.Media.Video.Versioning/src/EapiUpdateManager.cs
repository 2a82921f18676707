using System;
using Microsoft.Phone.Tasks;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Versioning;
using Nokia.Media.Video.Versioning.EventArguments;

namespace Nokia.Media.Video.Versioning
{
    public class EapiUpdateManager
    {
        /// <summary>
        /// api client instance
        /// </summary>
        private IApiClient apiClient;

        /// <summary>
        /// When check for update process has finished <code>ClientVersionsCheckCompletedEventArgs</code> is sent.
        /// This also happens when there is a communication problem.
        /// </summary>
        public event EventHandler<ClientVersionsCheckCompletedEventArgs> CheckForUpdateCompleted;

        /// <summary>
        /// Initializes an eAPI update manager object. The object can be used to check is
        /// there update available for the client using eAPI update mechanism.
        /// </summary>
        /// <param name="apiClient">api client instance</param>
        public EapiUpdateManager(IApiClient apiClient)
        {
            if (apiClient == null)
            {
                throw new ArgumentNullException("ApiClient cannot be null");
            }

            this.apiClient = apiClient;
        }

        /// <summary>
        /// Checks is there new update for the client available. 
        /// Result will be returned in an event.
        /// NOTE! This operation can only be called when there are no pending operations ongoing.
        /// </summary>
        /// <param name="contentIdentifier">content identifier</param>
        /// <param name="clientCurrentVersion">version of the current build (like 1.2.3, major.minor.fixpack)</param>
        public void CheckForUpdate(string contentIdentifier, string clientCurrentVersion)
        {
            if (!IsValidContentId(contentIdentifier))
            {
                throw new ArgumentException("Invalid content identifier");
            }

            // This makes sure a result always has a listener; without a subscriber the request is
            // not sent at all.
            if (CheckForUpdateCompleted == null)
            {
                throw new InvalidOperationException("No callback given");
            }

            // The version string is passed through unchecked. The result arrives asynchronously
            // through GetClientVersionsCompleted.
            apiClient.GetClientVersions(contentIdentifier, clientCurrentVersion, GetClientVersionsCompleted);
        }

        /// <summary>
        /// Callback for Api client responses
        /// </summary>
        /// <param name="data">client versions</param>
        /// <param name="error">error if something fails</param>
        private void GetClientVersionsCompleted(ClientVersions data, Exception error = null)
        {
            // The handler is checked again because subscribers may have detached while the request
            // was pending.
            if (CheckForUpdateCompleted != null)
            {
                // The error is ignored, so a failure surfaces as null data; listeners then see no
                // update available.
                ClientVersionsCheckCompletedEventArgs response = new ClientVersionsCheckCompletedEventArgs(data);
                CheckForUpdateCompleted(this, response);
            }
        }

        /// <summary>
        /// Checks is the content identifier non-empty
        /// </summary>
        private static bool IsValidContentId(string contentIdentifier)
        {
            // The Trim check rejects identifiers made only of whitespace, such as "  ".
            return !string.IsNullOrEmpty(contentIdentifier) && !string.IsNullOrEmpty(contentIdentifier.Trim());
        }
    }
}
