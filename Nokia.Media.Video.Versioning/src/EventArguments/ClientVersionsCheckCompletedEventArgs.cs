using System;
using Nokia.Media.Video.MediaApi.Versioning;
using Nokia.Media.Video.PhoneAppUtils;

namespace Nokia.Media.Video.Versioning.EventArguments
{
    /// <summary>
    /// Event arguments for the <see cref="EapiUpdateManager.CheckForUpdateCompleted"/>-event
    /// </summary>
    public class ClientVersionsCheckCompletedEventArgs : EventArgs
    {
        private ClientVersions clientVersions;

        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <param name="clientVersions">Client version information that was received from eAPI server</param>
        public ClientVersionsCheckCompletedEventArgs(ClientVersions clientVersions)
        {
            // The object is kept as it is and may be null; on a communication error every property
            // then reads null or false.
            this.clientVersions = clientVersions;
        }

        /// <summary>
        /// Mandatory update version that was received from eAPI server. Null if there isn't mandatory update available (NOTE! this doesn't tell
        /// is there mandatory update needed for the client. Check <code>MandatoryUpdateAvailable</code> for that knowledge).
        /// </summary>
        public Version MandatoryVersion
        {
            get
            {
                // A missing response, a missing mandatory entry and an unparsable version string
                // all yield null, so a bad server value never reaches the Version constructor and
                // never throws here.
                if (clientVersions == null ||
                    clientVersions.Mandatory == null ||
                    !IsValidVersion(clientVersions.Mandatory.Value))
                {
                    return null;
                }

                return new Version(clientVersions.Mandatory.Value);
            }
        }

        /// <summary>
        /// Optional update version that was received from eAPI server. Null if there isn't optional update available (NOTE! this doesn't tell
        /// is there optional update needed for the client. Check <code>OptionalUpdateAvailable</code> for that knowledge).
        /// </summary>
        public Version OptionalVersion
        {
            get
            {
                // Same guard as the mandatory version: a null response, a missing optional entry
                // or an invalid string gives null.
                if (clientVersions == null ||
                    clientVersions.Optional == null ||
                    !IsValidVersion(clientVersions.Optional.Value))
                {
                    return null;
                }

                return new Version(clientVersions.Optional.Value);
            }
        }

        /// <summary>
        /// Is there a mandatory update available
        /// </summary>
        public bool MandatoryUpdateAvailable
        {
            get
            {
                // This is recomputed on every read from the installed version, so it is never
                // cached.
                return IsUpdateNeeded(MandatoryVersion);
            }
        }

        /// <summary>
        /// Is there an optional update available
        /// </summary>
        public bool OptionalUpdateAvailable
        {
            get
            {
                return IsUpdateNeeded(OptionalVersion);
            }
        }

        /// <summary>
        /// Returns current client version
        /// </summary>
        protected virtual Version GetCurrentClientVersion()
        {
            return AppVersion.ClientVersion();
        }

        /// <summary>
        /// Is there update available for the client in question of given version
        /// </summary>
        /// <param name="version">version controlled</param>
        /// <returns>true if there is update available</returns>
        private bool IsUpdateNeeded(Version version)
        {
            // Only a strictly newer version counts; an equal version gives 0 and a null version
            // gives false. For example, 1.2.10 against an installed 1.2.9 returns true, because
            // Version compares component by component rather than as text.
            return version != null && version.CompareTo(GetCurrentClientVersion()) > 0;
        }

        /// <summary>
        /// Checks is there valid version present
        /// </summary>
        /// <param name="version">version string</param>
        /// <returns>true if valid version was found</returns>
        private bool IsValidVersion(string version)
        {
            return AppVersion.IsValidVersion(version);
        }
    }
}
