using System.Runtime.Serialization;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// Concrete class of ProductionsDataHelperBase for providing
    /// category level implementation for ProductionsDataHelperBase.
    /// </summary>
    [DataContract(Name = "CategoryProductionDataHelper")]
    public class CategoryProductionsDataHelper : ProductionsDataHelperBase
    {
        /// <summary>
        /// Constructs an instance of the CategoryProductionsDataHelper class
        /// </summary>
        /// <param name="provider">
        /// used to lookup provider and category ID's to use when making api calls
        /// </param>
        /// <param name="category">
        /// used to lookup provider and category ID's to use when making api calls 
        /// </param>
        /// <param name="pageName">
        /// used in calls to ApiClient._BeginGet method
        /// </param>
        public CategoryProductionsDataHelper(EntityBase provider, EntityBase category, string pageName)
            :base(provider as ProviderEntity)
        {
            ProviderId = provider.EntityId;
            CategoryId = category.EntityId;
            // CurrentPageName belongs to the base class and is set after its constructor has run.
            CurrentPageName = pageName;
        }

        /// <summary>
        /// Gets or sets the id of the curently selected category, which usually
        /// corresponds exactly to the title of the category.
        /// </summary>
        [DataMember(Name = "CategoryId")]
        public string CategoryId { get; set; }

        /// <summary>
        /// Gets or sets the id of the curently selected provider
        /// </summary>
        [DataMember(Name = "ProviderId")]
        public string ProviderId { get; set; }

        public override void FetchProductions(int pageIndex, int pageSize)
        {
            // ApiClient is not checked here, unlike FetchAllSeries in the channel helper; it has
            // to be set first, which the view model's DataHelper setter does.
            this.ApiClient.GetProviderCategoryProductions(this.ProviderId, CategoryId, pageIndex, pageSize, OnProductionsDataAvailable);
        }

        public override void FetchAllSeries(int pageSize)
        {
            // The series list is filtered by provider and category, matching the productions list
            // above.
            this.ApiClient.GetAllGenreSeries(this.ProviderId, CategoryId, pageSize, OnAllSeriesDataAvailable);
        }
    }

    /// <summary>
    /// Concrete class of ProductionsDataHelperBase for providing
    /// genre level, subview (class-based) view implementation for ProductionsDataHelperBase.
    /// </summary>
    [DataContract(Name = "ChannelProductionsDataHelper")]
    public class ChannelProductionsDataHelper : ProductionsDataHelperBase
    {
        /// <summary>
        /// Constructs an instance of the ChannelProductionsDataHelper class
        /// </summary>
        /// <param name="channel">
        /// provides the Channel ID used in calls to ApiClient._BeginGet method
        /// </param>
        /// <param name="pageName">
        /// used in calls to ApiClient._BeginGet method
        /// </param>
        public ChannelProductionsDataHelper(ProviderEntity provider, ChannelEntity channel, string pageName)
            : base(provider)
        {
            // The provider id is stored, but the fetches below use only the channel id.
            ProviderId = provider.EntityId;
            ChannelId = channel.EntityId;
            CurrentPageName = pageName;
        }

        /// <summary>
        /// Gets or sets the id of the curently selected provider
        /// </summary>
        [DataMember(Name = "ProviderId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// Gets or sets the id of the curently selected channel, used by
        /// the ApiClient._BeginGet method
        /// </summary>
        [DataMember(Name = "ChannelId")]
        public string ChannelId { get; set; }

        public override void FetchProductions(int pageIndex, int pageSize)
        {
            this.ApiClient.GetChannelProductions(ChannelId, pageIndex, pageSize, OnProductionsDataAvailable);
        }

        public override void FetchAllSeries(int pageSize)
        {
            // Without an API client the request is skipped and no callback ever arrives.
            if (this.ApiClient != null)
            {
                this.ApiClient.GetAllChannelSeries(this.ChannelId, pageSize, OnAllSeriesDataAvailable);
            }
        }
    }
}
