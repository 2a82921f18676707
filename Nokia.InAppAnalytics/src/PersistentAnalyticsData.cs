/*
 * Holds analytics settings and device details as a data contract, so each property marked
 * DataMember is written and read by a data contract serializer. The constructor sets defaults for
 * the counters and flags, while the string and date properties it leaves alone start as null and
 * DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace Nokia.InAppAnalytics
{
    [DataContract]
    internal class PersistentAnalyticsData
    {
        public PersistentAnalyticsData()
        {
            // These defaults apply only to objects built in code, because a data contract
            // serializer does not run this constructor when it reads saved data.
            this.FilesInCache = 0;
            this.LoggingEnabled = true;
            this.MaxBundlesInCache = 20;
            this.CDBRequestMade = false;
            this.BackendUri = null;
            // AppLang starts as an empty string rather than null, unlike the other string
            // properties.
            this.AppLang = string.Empty;
            this.CloseSessionWithOptOut = false;
            this.IsKillSwitchOn = false;
        }

        [DataMember]
        public String AppLang { get; set; }

        [DataMember]
        public String AssemblyVersion { get; set; }

        [DataMember]
        public String DeviceModel { get; set; }

        [DataMember]
        public String DeviceId { get; set; }

        [DataMember]
        public String PlatformVersion { get; set; }

        [DataMember]
        public String PlatformName { get; set; }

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

        [DataMember]
        public bool CloseSessionWithOptOut { get; set; }

        [DataMember]
        public bool IsKillSwitchOn { get; set; }
    }
}
