using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Microsoft.Phone.Shell;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// A delegate that can be subscribed to for indications when the categories are loaded
    /// </summary>
    public delegate void CategoriesLoaded();

    /// <summary>
    /// A delegate that can be subscribed to for indications when the channels are loaded
    /// </summary>
    public delegate void ChannelsLoaded();

    /// <summary>
    /// A delegate that can be subscribed to for indications when the series are loaded
    /// </summary>
    public delegate void SeriesLoaded();

    /// <summary>
    /// Keeps track of a ProductionPage
    /// </summary>
    public interface IProductionsDataHelper
    {
        /// <summary>
        /// Gets or sets the API client to retrieve data through.
        /// </summary>
        IApiClient ApiClient { get; set; }

        /// <summary>
        /// Gets the ProviderEntity that is used to fetch the data.
        /// </summary>
        ProviderEntity ProviderEntity { get; }

        /// <summary>
        /// Gets or sets the name of the current page.
        /// </summary>
        string CurrentPageName { get; set; }

        /// <summary>
        /// Signifies that the data has been updated, and is ready for display
        /// </summary>
        event ReceiveData<ProductionEntity> ProductionDataAvailable;

        /// <summary>
        /// Signifies that the data has been updated, and is ready for display
        /// </summary>
        event ReceiveData<SeriesEntity> SeriesDataAvailable;

        /// <summary>
        /// Fetches productions from the Media API via the specified API client. This function asynchronously calls the error handler if the Api Client
        /// was unable to fetch the productions, and asynchronously calls the data handler passing in productions fetched from the ApiClient if the 
        /// production data was succesfully fetched.
        /// </summary>
        /// <param name="pageIndex">The page index to start the production fetching at.</param>
        /// <param name="pageSize">The size of the page that should be returned from the Media API (the maximum amount of productions)</param>
        void FetchProductions(int pageIndex, int pageSize);

        /// <summary>
        /// Fetches all series. 
        /// </summary>
        /// <param name="pageSize">The size of the page that should be returned from the Media API (the maximum amount of series)</param>
        void FetchAllSeries(int pageSize);
    }
}
