// Stand-in for the phone's IsolatedStorageSettings: a dictionary of the app's settings kept in
// the isolated store, written on every change so that the values are there at the next run.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings.xml";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (FileName)
                {
                    if (applicationSettings == null)
                    {
                        applicationSettings = new IsolatedStorageSettings();
                        applicationSettings.Load();
                    }
                    return applicationSettings;
                }
            }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; Save(); }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
            Save();
        }

        public bool Remove(string key)
        {
            bool removed = values.Remove(key);
            Save();
            return removed;
        }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return;
                using (Stream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.ReadStartElement("Settings");
                    while (reader.IsStartElement("Setting"))
                    {
                        string key = reader.GetAttribute("Key");
                        Type type = Type.GetType(reader.GetAttribute("Type"));
                        reader.ReadStartElement("Setting");
                        if (type == null) { reader.Skip(); }
                        else values[key] = new DataContractSerializer(type).ReadObject(reader);
                        reader.ReadEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Save is private here and runs after every indexer set, Add and Remove, even a Remove
        /// that found no key. The phone's IsolatedStorageSettings instead has a public Save() and
        /// otherwise writes its settings only when the app closes.
        /// </summary>
        private void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Settings");
                foreach (KeyValuePair<string, object> pair in values)
                {
                    if (pair.Value == null) continue;
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("Key", pair.Key);
                    writer.WriteAttributeString("Type", pair.Value.GetType().AssemblyQualifiedName);
                    new DataContractSerializer(pair.Value.GetType()).WriteObject(writer, pair.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }
}
