using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// JSON object that either holds all results from categories queries or from a list query.
    /// Does not need a local copy of items/paging/facets. At least as long as all items of the list are processed only once
    /// and data is serialized immediately after it's gotten from the server.
    /// 
    /// Ideally list entities by genre would be used for one-time Json data and all other data would be treated as list type.
    /// 
    /// </summary>
    [JsonObject]
    public class EntityList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Every collection starts empty and non-null, so enumeration works before any data
        /// arrives.
        /// </summary>
        public EntityList()
        {
            Key = string.Empty;

            Entities = new ObservableCollection<T>();
            PagingInfo = new Paging();
            Facets = new ObservableCollection<Facet>();
        }

        public EntityList(string key, IEnumerable<T> group)
            : this()
        {
            // Throws on a null key; stored lower-cased, so keys that differ only by case compare
            // equal.
            Key = key.ToLowerInvariant();
            if (group != null)
            {
                foreach (T entity in group)
                {
                    Entities.Add(entity);
                }
            }
        }

        #region Merged

        /// <summary>
        /// Collection of items requested.
        /// </summary>
        [JsonProperty("items")]
        public ObservableCollection<T> Entities
        {
            get;
            set;
        }

        /// <summary>
        /// Paging information, context  of the data queried e.g. listing by category.
        /// </summary>
        [JsonProperty("paging")]
        public Paging PagingInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Reference facets. Represents keywords that are returned by the search engine.
        /// </summary>
        [JsonProperty("facets")]
        public ObservableCollection<Facet> Facets
        {
            get;
            set;
        }

        public string Key
        {
            get;
            set;
        }

        #endregion

        #region Helper classes

        /// <summary>
        /// Pagination class.
        /// </summary>
        [JsonObject]
        public class Paging
        {
            public int Total
            {
                get;
                set;
            }
            public int StartIndex
            {
                get;
                set;
            }
            public int ItemsPerPage
            {
                get;
                set;
            }
        }

        #endregion

        #region equals and hashcode

        /// <summary>
        /// Equality and hash use only Key, so two lists with the same key are equal whatever their
        /// items.
        /// </summary>
        public override bool Equals(object obj)
        {
            var entityList = obj as EntityList<T>;
            return entityList != null && Key.Equals(entityList.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the current Entities collection; replacing it through the setter changes
            // what is enumerated.
            return Entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entities.GetEnumerator();
        }

        #endregion
    }
}
