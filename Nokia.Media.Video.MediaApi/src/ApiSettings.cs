/*
 * Builds a settings object from a string dictionary of configuration entries, reading every value
 * once in the constructor and exposing it through read-only properties. Keys are checked in a
 * fixed order: version, token, base URL, secure URL, timeout, consumer, secret, environment. The
 * first missing or unparsable entry in that order is the one reported. Timeout is the only
 * optional key; all others are required.
 */
using System;
using System.Collections.Generic;

namespace Nokia.Media.Video.MediaApi
{
    /// <summary>
    /// Every property has a private setter and is assigned only in the constructor, so an instance
    /// cannot change after it is built.
    /// </summary>
    public class ApiSettings : IApiSettings
    {
        /// <summary>
        /// A null configuration throws NullReferenceException at the first lookup, before any
        /// property is set.
        /// </summary>
        public ApiSettings(IDictionary<string, string> configuration)
        {
            // Reused for every lookup, so each value must be assigned before the next TryGetValue.
            string buffer = string.Empty;

            // Every required key throws a plain Exception naming the missing setting.
            if (!configuration.TryGetValue(VersionSettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", VersionSettingName));

            // Only the key's presence is checked, so a present key with an empty or null value is
            // accepted and stored as it is.
            Version = buffer;

            if (!configuration.TryGetValue(TokenSettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", TokenSettingName));

            RequestToken = buffer;

            if (!configuration.TryGetValue(BaseURLSettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", BaseURLSettingName));

            BaseUrl = buffer;

            if (!configuration.TryGetValue(SecureURLSettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", SecureURLSettingName));

            SecureUrl = buffer;

            // Default timeout for all API requests
            int timeout = 10;
            // Timeout is optional and defaults to 10 seconds; present but non-numeric text throws.
            if (configuration.TryGetValue(TimeoutSettingName, out buffer))
                if (!int.TryParse(buffer, out timeout))
                    throw new Exception(string.Format("Cannot parse {0}", TimeoutSettingName));

            // Converts seconds to 100-nanosecond ticks, e.g. 10 gives 100,000,000 ticks; the
            // multiplication is done in long, so long timeouts do not overflow.
            RequestTimeout = new TimeSpan(timeout * 1000L * 1000 * 10);

            // Consumer is read after Timeout, so when both are faulty, a bad Timeout is reported
            // before a missing Consumer.
            if (!configuration.TryGetValue(ConsumerKeySettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", ConsumerKeySettingName));

            ConsumerKey = buffer;

            if (!configuration.TryGetValue(SecretKeySettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", SecretKeySettingName));

            SecretKey = buffer;

            if (!configuration.TryGetValue(EapiEnvironmentSettingName, out buffer))
                throw new Exception(string.Format("{0} not defined", EapiEnvironmentSettingName));

            EapiEnvironment = buffer;
        }

        #region IApiSettings Members

        /// <summary>
        /// These strings are the exact dictionary keys, matched with the passed dictionary's own
        /// key comparer.
        /// </summary>
        public const string VersionSettingName = "Version";
        public const string TokenSettingName = "Token";
        public const string BaseURLSettingName = "BaseURL";
        public const string SecureURLSettingName = "SecureURL";
        public const string TimeoutSettingName = "Timeout";
        public const string ConsumerKeySettingName = "Consumer";
        public const string SecretKeySettingName = "Secret";
        public const string EapiEnvironmentSettingName = "EapiEnvironment";

        public const string SectionName = "EAPI";

        public string Territory
        {
            // Territory is fixed and never read from configuration.
            get { return "fi"; }
        }

        public string Version
        {
            get;
            private set;
        }

        public string RequestToken
        {
            get;
            private set;
        }

        public string BaseUrl
        {
            get;
            private set;
        }

        public string SecureUrl
        {
            get;
            private set;
        }

        public string ConsumerKey
        {
            get;
            private set;
        }

        public string SecretKey
        {
            get;
            private set;
        }

        public string EapiEnvironment
        {
            get;
            private set;
        }

        /// <summary>
        /// Any parsed integer passes through, including zero or negatives; for example, "0" yields
        /// TimeSpan.Zero and "-5" a negative span.
        /// </summary>
        public TimeSpan RequestTimeout
        {
            get;
            private set;
        }

        #endregion
    }
}
