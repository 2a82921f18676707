/*
 * Builds a grouped, sorted collection for a jump list. It adds an empty group for each letter of
 * the localized alphabet that has no entities. Both non-default constructors pass their groups to
 * PopulateCollection, which adds these placeholders, sorts with a culture-aware comparer and then
 * appends each group to the observable collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.Video.MediaApi.Objects;
using System.Linq;
using System.Globalization;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// Observable collection with JumpList inside.
    /// </summary>
    [CollectionDataContract(Name = "JumpListEntityList")]
    public class JumpListEntityList<T> : ObservableCollection<Group<T>>
    {
        private class LocaleDependentEntityListComparer : IComparer<Group<T>>
        {
            public int Compare(Group<T> lhs, Group<T> rhs)
            {
                // Reads the current UI culture at each comparison and uses StringSort, so the
                // final group order follows the locale rather than raw code points.
                return string.Compare(lhs.Key, rhs.Key, CultureInfo.CurrentUICulture, CompareOptions.StringSort);
            }
        }

        private static LocaleDependentEntityListComparer comparer = new LocaleDependentEntityListComparer();

        /// <summary>
        /// Constructor used for serialization, shouldn't initialize any properties, despite empty list.
        /// </summary>
        public JumpListEntityList()
        {
        }

        public JumpListEntityList(IEnumerable<Group<T>> list)
        {
            this.PopulateCollection(list);
        }

        public JumpListEntityList(EntityList<T> entityList, Func<T, string> orderEntitiesBy,
            Func<T, string> groupEntitiesBy)
        {
            // GroupBy keeps the order set by the preceding OrderBy, so entities inside each group
            // stay sorted by orderEntitiesBy.
            var groupedEntities = entityList.OrderBy(orderEntitiesBy).GroupBy(groupEntitiesBy);
            var sorted = groupedEntities.OrderBy(s => s.Key);
            var list = sorted.Select(s => new Group<T>(s.Key, s));

            this.PopulateCollection(list);
        }

        protected virtual List<char> GetLocaleAlphabets()
        {
            return ClientResources.GeneralLanguageAlphabets.ToCharArray().ToList();
        }

        private void PopulateCollection(IEnumerable<Group<T>> list)
        {
            // A null or empty input leaves the collection empty, with no placeholder letters.
            if (list != null && list.Any())
            {
                var alphabeticList = list.ToList();

                // Example: groups "b" and "D" with alphabet "abcd" gain placeholders "a" and "c"
                // only, because "D" matches "d" after lowercasing; the sort then yields a, b, c,
                // D.
                this.GetLocaleAlphabets().ForEach(c =>
                    {
                        this.AddCharacterWhenNecessary(c, alphabeticList);
                    });

                alphabeticList.Sort(comparer);

                foreach (Group<T> item in alphabeticList)
                {
                    this.Add(item);
                }
            }
        }

        private void AddCharacterWhenNecessary(char c, List<Group<T>> alphabeticList)
        {
            string letter = c.ToString().ToLower();

            if (!alphabeticList.Any(item => item.Key.ToLower() == letter) && !String.IsNullOrEmpty(letter))
            {
                alphabeticList.Add(new Group<T>(letter, null));
            }
        }
    }
}
