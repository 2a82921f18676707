/*
 * Keeps a newest-first list of watched productions, capped at Size, and stores it as XML in the
 * application's isolated storage. The list is static, so every instance shares one copy. The first
 * constructor fills it from the file and trims it to that instance's Size; later constructors use
 * it as it stands. Add, Remove, RemoveAt and Clear change it under a lock on the list and raise
 * CollectionChanged, plus PropertyChanged for Count, so bound views can follow. Dispose, and the
 * finalizer through it, writes the whole list back over the file, using the nested
 * WatchedProductionHistoryItem to turn each entry into XML and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.IO;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// A list for keeping track of the last watched recordings, and saved to isolated storage. 
    /// </summary>
    public class WatchedProductionHistory : IWatchedProductionHistory
    {
        /// <summary>
        /// File name inside the application's isolated store. Loading and saving both use it, so
        /// renaming it leaves an earlier history unread.
        /// </summary>
        private const string WatchedProductionHistoryFilename = "WatchedProductionHistory.xml";
        /// <summary>
        /// Property name sent with PropertyChanged whenever the number of entries changes.
        /// </summary>
        private const string CountPropertyName = "Count";
        /// <summary>
        /// Shared by all instances and never set back to null, so only the first construction reads
        /// the file. Index 0 holds the most recently added entry.
        /// </summary>
        private static List<WatchedProductionEntity> historyContent;


        /// <summary>
        /// Size is kept per instance while the list is shared. An instance built later with a
        /// smaller size only trims the list on its next Add.
        /// </summary>
        public WatchedProductionHistory(int size = 24)
        {
            this.Size = size;
            if (WatchedProductionHistory.historyContent == null)
            {
                // The list is assigned before the file is read, so the lock has an object. If
                // reading throws, later instances keep whatever was loaded so far and do not read
                // the file again.
                WatchedProductionHistory.historyContent = new List<WatchedProductionEntity>(Size);
                lock (WatchedProductionHistory.historyContent)
                {
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(WatchedProductionHistoryFilename))
                    {
                        // The file is opened read-only, and the reader is closed in the finally
                        // block whether parsing succeeds or not.
                        StreamReader reader = new StreamReader(store.OpenFile(WatchedProductionHistoryFilename, FileMode.Open, FileAccess.Read));
                        XDocument doc;
                        try
                        {
                            doc = XDocument.Load(reader);
                        }
                        catch (System.Xml.XmlException)
                        {
                            // A file cut short by a save that never finished reads as empty.
                            doc = new XDocument();
                        }
                        finally
                        {
                            reader.Close();
                        }
                        
                        // A document with no root, whether from a parse failure or an empty file,
                        // leaves the list empty. The store is disposed here because the return
                        // skips the disposal further down.
                        if (doc.Root == null)
                        {
                            store.Dispose();
                            return;
                        }

                        // Each child of the root becomes one entry in file order, which brings
                        // back the newest-first order the file was saved in.
                        foreach (XElement element in doc.Root.Elements())
                        {
                            historyContent.Add(new WatchedProductionHistoryItem(element));
                        }

                        // Drops the oldest entries from the end, one at a time at index Size. For
                        // example, 30 saved entries with Size 24 lose the entries at indexes 24 to
                        // 29. No events are raised here because no handler can be attached to this
                        // instance yet.
                        while (historyContent.Count > this.Size)
                        {
                            historyContent.RemoveAt(this.Size);
                        }
                    }
                    store.Dispose();
                }
            }
        }


        /// <summary>
        /// Overwrites the file with the whole shared list, since FileMode.Create truncates any
        /// earlier content. Each entry is wrapped in a WatchedProductionHistoryItem built from it,
        /// so entries of the base type can use ToXElement. The list stays in memory, so the
        /// instance still works afterwards, and a later save writes the current state.
        /// </summary>
        public void Dispose()
        {
            lock (WatchedProductionHistory.historyContent)
            {
                // The root's name is not checked on load; only its children are read.
                XElement parent = new XElement("WatchedProductionHistory");
                foreach (WatchedProductionEntity wpe in WatchedProductionHistory.historyContent)
                {
                    WatchedProductionHistoryItem item = new WatchedProductionHistoryItem(wpe);
                    parent.Add(item.ToXElement());
                }

                XDocument xml = new XDocument();
                xml.Add(parent);
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                StreamWriter writer = new StreamWriter(store.OpenFile(WatchedProductionHistoryFilename, FileMode.Create));
                xml.Save(writer);
                writer.Close();
                store.Dispose();
            }
        }


        /// <summary>
        /// Runs on the finalizer thread when an instance is collected. Each instance saves in this
        /// way, so several instances write the same shared list to the file in turn.
        /// </summary>
        ~WatchedProductionHistory()
        {
            this.Dispose();
        }


        /// <summary>
        /// Largest number of entries Add keeps. It is set only by the constructor.
        /// </summary>
        public int Size
        {
            get;
            private set;
        }
    
        /// <summary>
        /// Moves item to the front, matching by EntityId. If it is already first, it replaces that
        /// entry in place and raises Replace with no change to Count. Otherwise any older copy is
        /// removed, the list is trimmed from the end, and item is inserted at index 0. For example,
        /// with Size 24 and 24 entries, a new id removes the entry at 23 and then inserts, leaving
        /// 24.
        /// </summary>
        public void Add(WatchedProductionEntity item)
        {
            // Changes take the lock that saving takes, so a save on another thread (the
            // finalizer) never sees the list half changed.
            lock (historyContent)
            {
                if (IndexOf(item) == 0)
                {
                    NotifyCollectionChangedEventArgs eArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, historyContent[0], 0);
                    historyContent[0] = item;
                    this.NotifyCollectionChanged(eArgs);
                }
                else
                {
                    // Remove and RemoveAt take the same lock again; the lock is re-entrant on the
                    // thread that holds it, so this does not block. Each removal raises its own
                    // Remove event before the Add event.
                    this.Remove(item);

                    // Removes from the oldest end until the list holds Size - 1 entries, leaving
                    // room for the new one.
                    while (this.Size <= this.Count)
                    {
                        this.RemoveAt(Count - 1);
                    }

                    historyContent.Insert(0, item);
                    this.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, 0));
                    this.NotifyPropertyChanged(CountPropertyName);
                }
            }
        }


        /// <summary>
        /// Raises Reset and the Count change only when something was removed; clearing an empty
        /// list raises nothing.
        /// </summary>
        public void Clear()
        {
            lock (historyContent)
            {
                if (this.Count > 0)
                {
                    historyContent.Clear();
                    this.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    this.NotifyPropertyChanged(CountPropertyName);
                }
            }
        }


        /// <summary>
        /// Matches by EntityId through IndexOf, not by reference.
        /// </summary>
        public bool Contains(WatchedProductionEntity item)
        {
            return (this.IndexOf(item) >= 0);
        }


        public int Count
        {
            get { return historyContent.Count; }
        }


        public bool IsReadOnly
        {
            get { return false; }
        }


        /// <summary>
        /// Removes the first entry with the same EntityId, which need not be the same object. When
        /// nothing matches, it returns false and raises no event.
        /// </summary>
        public bool Remove(WatchedProductionEntity item)
        {
            int indexOfItem = this.IndexOf(item);
            if (indexOfItem > -1)
            {
                this.RemoveAt(indexOfItem);
                return true;
            }
            return false;
        }


        /// <summary>
        /// The index is checked against Count before the lock is taken.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            lock (historyContent)
            {
                // The event arguments are built before the removal because they need the entry
                // that is still at index.
                NotifyCollectionChangedEventArgs eArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, historyContent[index], index);

                historyContent.RemoveAt(index);
                this.NotifyCollectionChanged(eArgs);
                this.NotifyPropertyChanged(CountPropertyName);
            }
        }


        /// <summary>
        /// Linear search that compares only EntityId. The first match wins, and -1 means none. On a
        /// non-empty list, a null item throws when its EntityId is read.
        /// </summary>
        public int IndexOf(WatchedProductionEntity item)
        {
            int indexOfItem = -1;
            for (int i = 0; i < this.Count; ++i)
            {
                if (historyContent[i].EntityId == item.EntityId)
                {
                    indexOfItem = i;
                    break;
                }
            }

            return indexOfItem;
        }


        /// <summary>
        /// Read-only by index; the setter throws, so entries get in only through Add, which keeps
        /// the newest-first order and the Size cap.
        /// </summary>
        public WatchedProductionEntity this[int index]
        {
            get
            {
                return historyContent[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }


        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Same local-copy pattern as NotifyPropertyChanged.
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (null != handler)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// Insertion at a chosen position is not supported; Add always inserts at index 0.
        /// </summary>
        public void Insert(int index, WatchedProductionEntity item)
        {
            throw new NotSupportedException();
        }


        public void CopyTo(WatchedProductionEntity[] array, int index)
        {
            historyContent.CopyTo(array, index);
        }


        /// <summary>
        /// Both enumerators run over the shared list without the lock, so a change during
        /// enumeration makes List&lt;T&gt; throw on the next MoveNext.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return historyContent.GetEnumerator();
        }


        IEnumerator<WatchedProductionEntity> System.Collections.Generic.IEnumerable<WatchedProductionEntity>.GetEnumerator()
        {
            return historyContent.GetEnumerator();
        }


        /// <summary>
        /// Adds XML reading and writing to WatchedProductionEntity for the history file. The
        /// XElement constructor reads the same element names that ToXElement writes.
        /// </summary>
        public class WatchedProductionHistoryItem : WatchedProductionEntity
        {
            public WatchedProductionHistoryItem()
                : base()
            {
            }


            public WatchedProductionHistoryItem(WatchedProductionEntity wpe)
                : base(wpe)
            {
            }


            /// <summary>
            /// A missing string child becomes an empty string. A missing Duration, ExpiryDate,
            /// ReleaseDate or SecondsPlayed is left unset, and a missing or unparsable
            /// EpisodeSequence becomes 0. Numbers and dates are parsed with the invariant culture,
            /// as ToXElement writes them, so a file saved under one regional setting reads back the
            /// same under another.
            /// </summary>
            public WatchedProductionHistoryItem(XElement item)
            {
                Description = StringValueFromNamedChild(item, "Description");

                XElement element = item.Element("Duration");
                if (element != null)
                {
                    // Double.Parse throws on text that is not a number, and the exception leaves
                    // this constructor.
                    Duration = Double.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                EntityId = StringValueFromNamedChild(item, "EntityId");
                
                EpisodeSequence = IntegerValueFromNamedChild(item, "EpisodeSequence");

                element = item.Element("ExpiryDate");
                if (element != null)
                {
                    ExpiryDate = DateTime.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                Name = StringValueFromNamedChild(item, "Name");

                XElement productionChannelItem = item.Element("ProductionChannel");
                if (productionChannelItem != null)
                {
                    ProductionChannel.EntityId = StringValueFromNamedChild(productionChannelItem, "EntityId");
                    ProductionChannel.Name = StringValueFromNamedChild(productionChannelItem, "Name");
                }

                XElement productionMediaItem = item.Element("ProductionMedia");
                if (productionMediaItem != null)
                {
                    ProductionMedia.ContentProtection = StringValueFromNamedChild(productionMediaItem, "ContentProtection");
                    ProductionMedia.StreamType = StringValueFromNamedChild(productionMediaItem, "StreamType");
                    ProductionMedia.Url = StringValueFromNamedChild(productionMediaItem, "Url");
                }

                XElement productionProviderItem = item.Element("ProductionProvider");
                if (productionProviderItem != null)
                {
                    ProductionProvider.EntityId = StringValueFromNamedChild(productionProviderItem, "EntityId");
                    ProductionProvider.Name = StringValueFromNamedChild(productionProviderItem, "Name");
                }

                XElement productionSeasonItem = item.Element("ProductionSeason");
                if (productionSeasonItem != null)
                {
                    ProductionSeason.EntityId = StringValueFromNamedChild(productionSeasonItem, "EntityId");
                    ProductionSeason.Name = StringValueFromNamedChild(productionSeasonItem, "Name");
                }

                XElement productionSeriesItem = item.Element("ProductionSeries");
                if (productionSeriesItem != null)
                {
                    ProductionSeries.EntityId = StringValueFromNamedChild(productionSeriesItem, "EntityId");
                    ProductionSeries.Name = StringValueFromNamedChild(productionSeriesItem, "Name");
                }

                ProviderLogoUri = StringValueFromNamedChild(item, "ProviderLogoUri");

                element = item.Element("ReleaseDate");
                if (element != null)
                {
                    ReleaseDate = DateTime.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                element = item.Element("SecondsPlayed");
                if (element != null)
                {
                    SecondsPlayed = Double.Parse(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                ShortDescription = StringValueFromNamedChild(item, "ShortDescription");

                XElement thumbnailsItem = item.Element("Thumbnails");
                if (thumbnailsItem != null)
                {
                    Thumbnails.ExtraLarge = StringValueFromNamedChild(thumbnailsItem, "ExtraLarge");
                    Thumbnails.Large = StringValueFromNamedChild(thumbnailsItem, "Large");
                    Thumbnails.Medium = StringValueFromNamedChild(thumbnailsItem, "Medium");
                    Thumbnails.Small = StringValueFromNamedChild(thumbnailsItem, "Small");
                }
                
                Type = StringValueFromNamedChild(item, "Type");
            }


            /// <summary>
            /// Nullable values are written only when they have a value, to match the optional
            /// reads. String fields are always written: a null Description becomes an empty element
            /// and reads back as an empty string. The nested sections are always written as well.
            /// </summary>
            public XElement ToXElement()
            {
                XElement historyItem = new XElement("WatchedProductionHistoryItem");

                historyItem.Add(new XElement("Description", this.Description));

                if (this.Duration != null)
                {
                    historyItem.Add(new XElement("Duration", this.Duration.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }

                historyItem.Add(new XElement("EntityId", this.EntityId));

                historyItem.Add(new XElement("EpisodeSequence", this.EpisodeSequence.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                if (this.ExpiryDate != null)
                {
                    historyItem.Add(new XElement("ExpiryDate", this.ExpiryDate.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }

                historyItem.Add(new XElement("Name", Name));

                XElement prodChannel = new XElement("ProductionChannel");
                prodChannel.Add(new XElement("EntityId", this.ProductionChannel.EntityId));
                prodChannel.Add(new XElement("Name", this.ProductionChannel.Name));
                historyItem.Add(prodChannel);

                XElement prodMedia = new XElement("ProductionMedia");
                prodMedia.Add(new XElement("ContentProtection", this.ProductionMedia.ContentProtection));
                prodMedia.Add(new XElement("StreamType", this.ProductionMedia.StreamType));
                prodMedia.Add(new XElement("Url", this.ProductionMedia.Url));
                historyItem.Add(prodMedia);

                XElement prodProvider = new XElement("ProductionProvider");
                prodProvider.Add(new XElement("EntityId", this.ProductionProvider.EntityId));
                prodProvider.Add(new XElement("Name", this.ProductionProvider.Name));
                historyItem.Add(prodProvider);

                XElement prodSeason = new XElement("ProductionSeason");
                prodSeason.Add(new XElement("EntityId", this.ProductionSeason.EntityId));
                prodSeason.Add(new XElement("Name", this.ProductionSeason.Name));
                historyItem.Add(prodSeason);

                XElement prodSeries = new XElement("ProductionSeries");
                prodSeries.Add(new XElement("EntityId", this.ProductionSeries.EntityId));
                prodSeries.Add(new XElement("Name", this.ProductionSeries.Name));
                historyItem.Add(prodSeries);

                historyItem.Add(new XElement("ProviderLogoUri", ProviderLogoUri));

                if (this.ReleaseDate != null)
                {
                    historyItem.Add(new XElement("ReleaseDate", this.ReleaseDate.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }

                if (this.SecondsPlayed != null)
                {
                    historyItem.Add(new XElement("SecondsPlayed", this.SecondsPlayed.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }

                historyItem.Add(new XElement("ShortDescription", this.ShortDescription));

                XElement thumbs = new XElement("Thumbnails");
                thumbs.Add(new XElement("ExtraLarge", this.Thumbnails.ExtraLarge));
                thumbs.Add(new XElement("Large", this.Thumbnails.Large));
                thumbs.Add(new XElement("Medium", this.Thumbnails.Medium));
                thumbs.Add(new XElement("Small", this.Thumbnails.Small));
                historyItem.Add(thumbs);

                historyItem.Add(new XElement("Type", this.Type));

                return historyItem;
            }


            /// <summary>
            /// Returns the text of the first child with that name, or an empty string when there is
            /// none.
            /// </summary>
            private string StringValueFromNamedChild(XElement element, string name)
            {
                XElement child = element.Element(name);

                if (child == null)
                {
                    return string.Empty;
                }

                return child.Value;
            }


            /// <summary>
            /// The TryParse result is ignored; on failure returnValue is 0, so "abc" and a missing
            /// element both give 0.
            /// </summary>
            private int IntegerValueFromNamedChild(XElement element, string name)
            {
                int returnValue;
                Int32.TryParse(StringValueFromNamedChild(element, name), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out returnValue);
                return returnValue;
            }
        }
    }
}
