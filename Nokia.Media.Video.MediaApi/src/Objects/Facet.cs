using System.Collections.ObjectModel;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// List of references for available categories that can be used for navigation and cross-referencing the data.
    /// </summary>
    [JsonObject]
    public class Facet
    {
        [JsonProperty("field")]
        public string Field
        {
            get { return field ?? string.Empty; }
            set { field = value; }
        }

        [JsonProperty("values")]
        public ObservableCollection<FacetEntity> Values
        {
            get;
            set;
        }

        public Facet()
        {
            // Non-null default so a facet without values enumerates as empty.
            Values = new ObservableCollection<FacetEntity>();
        }

        /// <summary>
        /// Field value identifying the category facet.
        /// </summary>
        public const string CategoriesFacetName = "videocategory";

        private string field;
    }
}
