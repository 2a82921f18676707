/*
 * Groups items of type T under a string key for data contract serialization and enumerates them
 * straight from Entities. Equality and hashing use only Key, so two groups with the same key but
 * different items are equal.
 */
namespace Nokia.Media.Video.MediaApi.Objects
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [DataContract]
    public class Group<T> : IEnumerable<T>
    {
        public Group()
        {
            Key = string.Empty;
            Entities = new ObservableCollection<T>();
        }

        public Group(string key, IEnumerable<T> items) : this()
        {
            // Lower-casing applies only here: "Drama" is stored as "drama", but a Key set later
            // through the property is kept as given. A null key throws, and null items leave
            // Entities empty.
            Key = key.ToLower();
            if (items != null)
            {
                foreach (T item in items)
                {
                    Entities.Add(item);
                }
            }
        }

        [DataMember]
        public ObservableCollection<T> Entities { get; set; }
        [DataMember]
        public string Key { get; set; }

        public override bool Equals(object obj)
        {
            Group<T> group = obj as Group<T>;
            // string.Equals is ordinal, so "A" and "a" differ when the keys were set through the
            // property.
            return group != null && Key.Equals(group.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return Entities.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entities.GetEnumerator();
        }

        #endregion
    }
}
