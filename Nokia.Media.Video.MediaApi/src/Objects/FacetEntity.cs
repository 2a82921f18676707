using System;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// Reference data that shows availability in navigation categories. 
    /// Count number is the amount of items that can be loaded from this category.
    /// </summary>
    [JsonObject]
    public class FacetEntity : EntityBase, IComparable
    {
        [JsonProperty("count")]
        public int Count
        {
            get;
            set;
        }

        #region interface IComparable members

        /// <summary>
        /// Comparator for two facet entities.
        /// </summary>
        public int CompareTo(object obj)
        {
            var compAgainst = obj as FacetEntity;
            if (compAgainst == null)
                throw new ArgumentException("Unable to compare. Object is not a FacetEntity.");

            // Case-insensitive name order using the current culture; throws for any object that is
            // not a FacetEntity, including null.
            return Name.ToLower().CompareTo(compAgainst.Name.ToLower());
        }
        #endregion
    }
}
