/*
 * Holds a smaller set of the same analytics settings as a data contract, with DeviceName and
 * DeviceFirmware for device details and no language, opt-out or kill switch members. Its
 * constructor sets the same defaults for the counters, the logging flag and the backend URI.
 */
using System;
using System.Runtime.Serialization;

namespace Nokia.InAppAnalytics
{
    [DataContract]
    internal class SharedAnalyticsData
    {
        public SharedAnalyticsData()
        {
            this.FilesInCache = 0;
            this.LoggingEnabled = true;
            // MaxBundlesInCache starts at 20 and FilesInCache at 0, and both date properties stay
            // at DateTime.MinValue.
            this.MaxBundlesInCache = 20;
            this.CDBRequestMade = false;
            this.BackendUri = null;
        }

        [DataMember]
        public String AssemblyVersion { get; set; }

        [DataMember]
        public String DeviceName { get; set; }

        [DataMember]
        public String DeviceId { get; set; }

        [DataMember]
        public String DeviceFirmware { get; set; }

        [DataMember]
        public Uri BackendUri { get; set; }

        [DataMember]
        public DateTime LastCDBRequestTime { get; set; }

        [DataMember]
        public DateTime CDBExprirationTime { get; set; }

        [DataMember]
        public bool LoggingEnabled { get; set; }

        [DataMember]
        public int FilesInCache { get; set; }

        [DataMember]
        public int MaxBundlesInCache { get; set; }

        [DataMember]
        public bool CDBRequestMade { get; set; }
    }
}
