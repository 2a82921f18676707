using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;

namespace Nokia.InAppAnalytics
{
    /// <summary>
    /// The in-app analytics engine. Session starts and stops and events are recorded in bundles;
    /// a bundle is closed when it holds MinimumBundleSize entries and kept as a file in the
    /// isolated store, at most MaximumBundlesInCache of them. No backend address is known, so the
    /// bundles stay in the cache.
    /// </summary>
    public class Analytics
    {
        public enum EventTypes
        {
            UsageEvent
        }

        private const string StoreFolder = "InAppAnalytics";
        private const string StateFile = StoreFolder + "/PersistentAnalyticsData.xml";
        private const string BundleFilePrefix = "Bundle";

        private static Analytics instance;
        private static readonly object instanceLock = new object();

        private PersistentAnalyticsData data = new PersistentAnalyticsData();
        private List<AnalyticsEntry> bundle = new List<AnalyticsEntry>();
        private string applicationKey;

        private Analytics()
        {
        }

        public static Analytics Instance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new Analytics();
                }
                return instance;
            }
        }

        /// <summary>
        /// Entries a bundle holds before it is closed and written to the cache.
        /// </summary>
        public static int MinimumBundleSize { get; set; } = 10;

        /// <summary>
        /// Closed bundles kept in the cache; the oldest goes first.
        /// </summary>
        public static int MaximumBundlesInCache { get; set; } = 20;

        /// <summary>
        /// Nothing is recorded while logging is off. The choice is kept in the saved state.
        /// </summary>
        public bool LoggingEnabled
        {
            get { return data.LoggingEnabled; }
            set
            {
                lock (instanceLock)
                {
                    data.LoggingEnabled = value;
                    if (!value) bundle.Clear();
                    SaveState();
                }
            }
        }

        public void Initialize(string applicationKey, string version)
        {
            lock (instanceLock)
            {
                this.applicationKey = applicationKey;
                data = LoadState() ?? new PersistentAnalyticsData();
                data.AssemblyVersion = version;
                SaveState();
            }
        }

        public void Start(string screen)
        {
            Record("SessionStart", screen, null, null);
        }

        public void Stop(string screen)
        {
            Record("SessionStop", screen, null, null);
        }

        public void LogEvent(EventTypes eventType, string screen, string eventName, Dictionary<string, string> details)
        {
            Record(eventType.ToString(), screen, eventName, details);
        }

        private void Record(string kind, string screen, string name, Dictionary<string, string> details)
        {
            lock (instanceLock)
            {
                if (!data.LoggingEnabled) return;

                bundle.Add(new AnalyticsEntry
                {
                    Kind = kind,
                    Screen = screen,
                    Name = name,
                    Details = details == null ? null : new Dictionary<string, string>(details),
                    Time = DateTime.UtcNow
                });

                if (bundle.Count >= MinimumBundleSize)
                {
                    CloseBundle();
                }
            }
        }

        private void CloseBundle()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(StoreFolder);
                List<string> files = BundleFiles(store);
                long next = files.Count == 0 ? 1 : long.Parse(files.Last().Substring(BundleFilePrefix.Length, 10)) + 1;
                string fileName = string.Format("{0}{1:D10}.xml", BundleFilePrefix, next);
                using (Stream stream = store.OpenFile(StoreFolder + "/" + fileName, FileMode.Create, FileAccess.Write))
                {
                    new DataContractSerializer(typeof(AnalyticsBundle)).WriteObject(stream,
                        new AnalyticsBundle { ApplicationKey = applicationKey, Version = data.AssemblyVersion, Entries = bundle });
                }
                bundle = new List<AnalyticsEntry>();

                data.MaxBundlesInCache = MaximumBundlesInCache;
                files.Add(fileName);
                while (files.Count > data.MaxBundlesInCache)
                {
                    store.DeleteFile(StoreFolder + "/" + files[0]);
                    files.RemoveAt(0);
                }
                data.FilesInCache = files.Count;
                SaveState();
            }
        }

        private static List<string> BundleFiles(IsolatedStorageFile store)
        {
            return store.GetFileNames(StoreFolder + "/" + BundleFilePrefix + "*").OrderBy(f => f).ToList();
        }

        private static PersistentAnalyticsData LoadState()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(StateFile)) return null;
                using (Stream stream = store.OpenFile(StateFile, FileMode.Open, FileAccess.Read))
                {
                    return (PersistentAnalyticsData)new DataContractSerializer(typeof(PersistentAnalyticsData)).ReadObject(stream);
                }
            }
        }

        private void SaveState()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(StoreFolder);
                using (Stream stream = store.OpenFile(StateFile, FileMode.Create, FileAccess.Write))
                {
                    new DataContractSerializer(typeof(PersistentAnalyticsData)).WriteObject(stream, data);
                }
            }
        }
    }

    [DataContract]
    internal class AnalyticsBundle
    {
        [DataMember]
        public string ApplicationKey { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public List<AnalyticsEntry> Entries { get; set; }
    }

    [DataContract]
    internal class AnalyticsEntry
    {
        [DataMember]
        public string Kind { get; set; }

        [DataMember]
        public string Screen { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Dictionary<string, string> Details { get; set; }

        [DataMember]
        public DateTime Time { get; set; }
    }
}
