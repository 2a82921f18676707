using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// Settings of an optional update, holding the version offered to the user.
    /// </summary>
    [DataContract]
    public class OptionalUpdateSettings
    {
        /// <summary>
        /// Key under which these settings are stored.
        /// </summary>
        public const string OptionalUpdateSettingsKey = "OptionalUpdateSetting";

        /// <summary>
        /// Only Version is serialized; the key constant is not part of the contract.
        /// </summary>
        [DataMember]
        public string Version { get; set; }
    }
}
