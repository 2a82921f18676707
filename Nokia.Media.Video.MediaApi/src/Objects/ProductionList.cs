using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Nokia.Media.Video.MediaApi.Objects
{
    /// <summary>
    /// Production list response when queried by ID.
    /// </summary>
    [JsonObject]
    public class ProductionList
    {
        public ProductionList()
        {
            // Non-null defaults so missing JSON fields do not leave null references.
            ProductionListProvider = new EntityBase();
            Productions = new ObservableCollection<ProductionEntity>();
        }

        /// <summary>
        /// Id of the production list (typically the same as EntityId)
        /// </summary>
        [JsonProperty("videoproductionlistid")]
        public string ListId
        {
            // ListId and EntityId are read from different JSON keys and are not kept in sync.
            get { return listId ?? string.Empty; }
            set { listId = value; }
        }

        /// <summary>
        /// EntityId of hte production list (typically the same as List ID)
        /// </summary>
        [JsonProperty("id")]
        public string EntityId
        {
            get { return entityId ?? string.Empty; }
            set { entityId = value; }
        }

        /// <summary>
        /// Provider of the productionlist
        /// </summary>
        [JsonProperty("videocontentpartner")]
        public EntityBase ProductionListProvider
        {
            get;
            set;
        }

        [JsonProperty("videoproductionlist")]
        public ObservableCollection<ProductionEntity> Productions
        {
            get;
            set;
        }

        private string listId;
        private string entityId;
    }
}
