using System;

namespace Nokia.Media.Video.MediaApi
{
    /// <summary>
    /// Read-only values the client uses to build requests and authorize them.
    /// </summary>
    public interface IApiSettings
    {
        /// <summary>
        /// Establishes the API's region.
        /// </summary>
        string Territory { get; }

        /// <summary>
        /// Establishes the API version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// The device's unique ID.
        /// </summary>
        string RequestToken { get; }

        /// <summary>
        /// Main link to API.
        /// </summary>
        string BaseUrl { get; }

        /// <summary>
        /// The secure URL is used for passing login and customer information, and for initiating purchase flows.
        /// </summary>
        string SecureUrl { get; }

        /// <summary>
        /// Application ID used for authorizing client–API communications.
        /// </summary>
        string ConsumerKey { get; }

        /// <summary>
        /// Application Secret used for authorizing client–API communications.
        /// </summary>
        string SecretKey { get; }

        /// <summary>
        /// Integration layer to use.
        /// </summary>
        string EapiEnvironment { get; }

        /// <summary>
        /// Time after request is considered "never arrived" and is dequeued.
        /// </summary>
        TimeSpan RequestTimeout { get; }
    }
}
