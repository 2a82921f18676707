/*
 * Loads and holds the data shown for one provider: its productions in pages, the category facets
 * read from those production responses, its channels, its series grouped by first letter, and the
 * first featured production. The Provider comes from a static reference that
 * CreateReferenceToProviderEntity sets before the constructor runs, and every fetch reads
 * Provider.EntityId, so that reference must be set first. LoadViewData starts four requests
 * through the api client, and each callback sets GlobalLoading's IsLoading flag to false and
 * updates a bound property. The paginated production list asks for more pages through
 * ListExhausted and reports each result through ListUpdated. SaveStateWhenNavigatingFrom and
 * RestoreStateWhenNavigatedTo copy the provider, the featured production and three collections to
 * and from the navigation state dictionary under private keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.Models.PaginatedLists;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.ViewModels
{
    public class ProviderViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Starts as an empty string, so no error text is bound until a production response sets
        /// it.
        /// </summary>
        private string providerProductionsErrorMessage = string.Empty;
        /// <summary>
        /// Static, so it is shared by every instance; it holds whatever provider was last passed to
        /// CreateReferenceToProviderEntity, and each new instance copies it into Provider.
        /// </summary>
        private static ProviderEntity preloadedData;
        private IApiClient api;
        private ProviderEntity provider;
        private ObservableCollection<FacetEntity> providerCategories;
        private ObservableCollection<ChannelEntity> providerChannels;
        private ObservableCollection<Group<SeriesEntity>> providerSeriesByAlphabet;
        private bool moreProviderFeaturedProductionsAvailable;
        private ProductionEntity featuredProduction;
        private string providerSeriesByAlphabetErrorMessage;
        #endregion

        #region Events
        /// <summary>
        /// Raised after every production page response, including failed ones, once the categories
        /// have been refreshed.
        /// </summary>
        public event CategoriesLoaded ProviderCategoriesLoaded;
        /// <summary>
        /// Raised after every provider entity response, including failed ones.
        /// </summary>
        public event ChannelsLoaded ProviderChannelsLoaded;
        #endregion

        #region Constructors
        /// <summary>
        /// Provider is taken from the static reference and not from a parameter, so it is null
        /// unless CreateReferenceToProviderEntity was called earlier.
        /// </summary>
        public ProviderViewModel(IApiClient apiClient)
        {
            Provider = preloadedData;
            api = apiClient;
            // The page size comes from the app settings; the second argument is passed to the list
            // as it stands.
            ProviderProductions = new PaginatedEntityList<ProductionEntity>(App.Settings.ProviderProductionsVirtualisedListPageSize, 3);
            // The list raises ListExhausted when it needs another page and ListUpdated when a page
            // has been applied; Dispose detaches both handlers.
            ProviderProductions.ListExhausted += new EventHandler<PaginatedEntityList<ProductionEntity>.ListExhaustedEventArgs>(OnProviderProductionsListExhausted);
            ProviderProductions.ListUpdated += new EventHandler<PaginatedEntityList<ProductionEntity>.ListUpdatedEventArgs>(OnProviderProductionsListUpdated);
        }

        /// <summary>
        /// Only the reference value is stored, so later reassigning the caller's variable does not
        /// change preloadedData, while changes to the object itself are seen.
        /// </summary>
        public static void CreateReferenceToProviderEntity(ref ProviderEntity provider)
        {
            preloadedData = provider;
        }

        #endregion

        #region ViewModel lifecycle management
        /// <summary>
        /// Detaches both handlers so the production list no longer calls back into this instance.
        /// </summary>
        public override void Dispose()
        {
            ProviderProductions.ListExhausted -= OnProviderProductionsListExhausted;
            ProviderProductions.ListUpdated -= OnProviderProductionsListUpdated;
        }

        public void LoadViewData()
        {
            // All four requests run at once. Each one raises the shared loading count, and each
            // callback lowers it, so the indicator goes off when the last response arrives.
            FetchProviderProductionsPage(0, ProviderProductions.PageSize);
            FetchProviderChannels();
            FetchProviderSeries();
            FetchProviderFeaturedProductions();
        }

        /// <summary>
        /// Only the first production page is requested again; categories, channels, series and the
        /// featured production keep whatever RestoreStateWhenNavigatedTo put back.
        /// </summary>
        public void LoadTombstonedViewData()
        {
           
            FetchProviderProductionsPage(0, ProviderProductions.PageSize);
            
        }

        /// <summary>
        /// The list supplies the page index and size it wants, and the response comes back to it
        /// through OnProviderProductionsDataAvailable.
        /// </summary>
        private void OnProviderProductionsListExhausted(object sender, PaginatedEntityList<ProductionEntity>.ListExhaustedEventArgs args)
        {
            FetchProviderProductionsPage(args.Page, args.Size);
        }
        #endregion

        #region Properties
        // Name
        public const string ProviderNameName = "ProviderName";
        public string ProviderName
        {
            get
            {
                // Returns the uppercased name, or an empty string when there is no provider.
                return Provider != null ? Provider.Name.ToUpper() ?? string.Empty : string.Empty;
            }
        }

        // Provider
        public const string ProviderLinkStringName = "ProviderLinkString";
        /// <summary>
        /// Key under which Provider is written to and read from the navigation state dictionary.
        /// </summary>
        private const string ProviderKey = "ProviderViewModelProvider";
        public ProviderEntity Provider
        {
            get
            {
                return provider;
            }
            private set
            {
                // Reference comparison, so assigning the same instance again raises no
                // notifications.
                if (value != provider)
                {
                    provider = value;
                    this.NotifyPropertyChanged(ProviderNameName);

                    // ProviderLinkString is only replaced when the new provider has a non-empty
                    // name; otherwise it keeps its earlier value.
                    if (provider != null && !string.IsNullOrEmpty(provider.Name))
                    {
                        // The name is inserted into the localized website label, for example a
                        // provider named "Acme" gives that label with "Acme" in its placeholder.
                        ProviderLinkString = string.Format(ClientResources.ProductionPageProviderWebsiteLabel, provider.Name);
                        NotifyPropertyChanged(ProviderLinkStringName);
                    }
                }
            }
        }

        /// <summary>
        /// Set only by the Provider setter.
        /// </summary>
        public string ProviderLinkString { get; private set; }

        // ProviderProductionsErrorMessage
        public const string ProviderProductionsErrorMessageName = "ProviderProductionsErrorMessage";
        public string ProviderProductionsErrorMessage
        {
            get
            {
                return providerProductionsErrorMessage;
            }
            set
            {
                if (value != providerProductionsErrorMessage)
                {
                    providerProductionsErrorMessage = value;
                    NotifyPropertyChanged(ProviderProductionsErrorMessageName);
                }
            }
        }

        public const string FeaturedProductionName = "FeaturedProduction";
        /// <summary>
        /// Key used in the navigation state dictionary, separate from the notification name above.
        /// </summary>
        private const string FeaturedProductionKey = "FeaturedProduction";
        public ProductionEntity FeaturedProduction
        {
            get
            {
                return featuredProduction;
            }
            set
            {
                if (featuredProduction != value)
                {
                    featuredProduction = value;
                    NotifyPropertyChanged(FeaturedProductionName);
                }
            }
        }

        public const string MoreFeaturedProductionsItemsAvailableName = "MoreFeaturedProductionsItemsAvailable";
        public bool MoreFeaturedProductionsItemsAvailable
        {
            get
            {
                return moreProviderFeaturedProductionsAvailable;
            }
            set
            {
                if (value != moreProviderFeaturedProductionsAvailable)
                {
                    moreProviderFeaturedProductionsAvailable = value;
                    NotifyPropertyChanged(MoreFeaturedProductionsItemsAvailableName);
                }
            }
        }

        public const string ProviderFeaturedPagePath = "/Pages/ProviderFeaturedPage.xaml";
        /// <summary>
        /// Built on each read from the provider's id, so EntityId 42 gives the relative URI
        /// "/Pages/ProviderFeaturedPage.xaml?providerEntityId=42"; Provider must not be null.
        /// </summary>
        public Uri ProviderFeaturedPageUri
        {
            get
            {
                return new Uri(ProviderFeaturedPagePath + "?providerEntityId=" + Provider.EntityId, UriKind.Relative);
            }
        }

        public PaginatedEntityList<ProductionEntity> ProviderProductions { get; set; }

        private const string ProviderCategoriesKey = "ProviderCategories";
        public const string ProviderCategoriesName = "ProviderCategories";
        /// <summary>
        /// The getter creates an empty collection on first read, so bindings and
        /// SaveStateWhenNavigatingFrom never get null, but that creation raises no change
        /// notification.
        /// </summary>
        public ObservableCollection<FacetEntity> ProviderCategories
        {
            get
            {
                if (providerCategories == null)
                {
                    providerCategories = new ObservableCollection<FacetEntity>();
                }
                return providerCategories;
            }
            set
            {
                if (value != providerCategories)
                {
                    providerCategories = value;
                    NotifyPropertyChanged(ProviderCategoriesName);
                }
            }
        }

        private const string ProviderChannelsKey = "ProviderChannels";
        public const string ProviderChannelsName = "ProviderChannels";
        public ObservableCollection<ChannelEntity> ProviderChannels
        {
            get
            {
                if (providerChannels == null)
                {
                    providerChannels = new ObservableCollection<ChannelEntity>();
                }
                return providerChannels;
            }
            set
            {
                if (value != providerChannels)
                {
                    providerChannels = value;
                    NotifyPropertyChanged(ProviderChannelsName);
                }
            }
        }

        private const string ProviderSeriesByAlphabetKey = "ProviderSeriesByAlphabet";
        public const string ProviderSeriesByAlphabetName = "ProviderSeriesByAlphabet";
        /// <summary>
        /// Filled by SetAllSeriesValue with the grouped list from GroupSeriesEntities, or by
        /// RestoreStateWhenNavigatedTo.
        /// </summary>
        public ObservableCollection<Group<SeriesEntity>> ProviderSeriesByAlphabet
        {
            get
            {
                if (providerSeriesByAlphabet == null)
                {
                    providerSeriesByAlphabet = new ObservableCollection<Group<SeriesEntity>>();
                }
                return providerSeriesByAlphabet;
            }
            set
            {
                if (providerSeriesByAlphabet != value)
                {
                    providerSeriesByAlphabet = value;
                    NotifyPropertyChanged(ProviderSeriesByAlphabetName);
                }
            }
        }

        // ProviderSeriesByAlphabetErrorMessage
        public const string ProviderSeriesByAlphabetErrorMessageName = "ProviderSeriesByAlphabetErrorMessage";
        public string ProviderSeriesByAlphabetErrorMessage
        {
            get
            {
                return providerSeriesByAlphabetErrorMessage;
            }
            set
            {
                if (value != providerSeriesByAlphabetErrorMessage)
                {
                    providerSeriesByAlphabetErrorMessage = value;
                    NotifyPropertyChanged(ProviderSeriesByAlphabetErrorMessageName);
                }
            }
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Event handler to process the data from a 'FetchProviderProductionsPage'
        /// call and update the UI
        /// </summary>
        /// <param name="result">The page data fetched.</param>
        /// <param name="error">The web exception if any errors occurred while fetching
        /// the data or null if no errors occurred.</param>
        private void OnProviderProductionsDataAvailable(EntityList<ProductionEntity> result, Exception error)
        {
            // Categories are rebuilt from the facets of every production page that arrives, before
            // the page is passed on.
            OnProviderCategoriesListLoaded(result, error);
            // Hands the page, or the error, to the paginated list so it can apply the items.
            ProviderProductions.ReceivePageData.Invoke(result, error);
        }

        /// <summary>
        /// Asynchronously fetches a page of productions for the given Provider.
        /// </summary>
        /// <param name="pageIndex">The page number of the page of data to fetch</param>
        /// <param name="pageSize">The number of requested items in the page of data</param>
        public void FetchProviderProductionsPage(int pageIndex, int pageSize)
        {
            // The request is started first and the loading flag is raised after it; the response
            // reaches OnProviderProductionsDataAvailable.
            api.GetProviderProductions(Provider.EntityId, pageIndex, pageSize, OnProviderProductionsDataAvailable);
            GlobalLoading.Instance.IsLoading = true;
        }

        private void FetchProviderChannels()
        {
            // Channels are read from the full provider entity that this call returns.
            api.GetProviderEntity(Provider.EntityId, OnProviderChannelsLoaded);
            GlobalLoading.Instance.IsLoading = true;
        }

        private void FetchProviderSeries()
        {
            // The page size for the series request comes from the app settings.
            api.GetAllProviderSeries(Provider.EntityId, App.Settings.AllSeriesLongListSelectorPageSize, OnProviderSeriesEntityDataAvailable);
            GlobalLoading.Instance.IsLoading = true;
        }

        public void FetchProviderFeaturedProductions()
        {
            // The response reaches PopulateProviderFeaturedProductionsList.
            api.GetProviderFeaturedProductions(Provider.EntityId, PopulateProviderFeaturedProductionsList);
            GlobalLoading.Instance.IsLoading = true;
        }

        private void PopulateProviderFeaturedProductionsList(EntityList<ProductionList> response, Exception error = null)
        {
            // The flag is cleared before the response is examined, so it is cleared on failure and
            // on success alike.
            GlobalLoading.Instance.IsLoading = false;

            // We need to show the right section title either "Featured" pluralised or "Featured" based on the number of featured productions we have.
            if (response != null && response.Entities.Count != 0 && response.Entities[0].Productions.Count > 1)
            {
                // Only the first entity's productions count: two or more there give true, one
                // gives false, and a null or empty response gives false.
                MoreFeaturedProductionsItemsAvailable = true;
            }
            else
            {
                MoreFeaturedProductionsItemsAvailable = false;
            }

            // Update featured production footer with the right information.
            if (response != null && response.Entities.Count != 0 && response.Entities[0].Productions.Count > 0 && FeaturedProduction == null)
            {
                FeaturedProduction = response.Entities[0].Productions[0];
            }
        }

        /// <summary>
        /// Callback for processing the results of a 'FetchProviderProductionsPage' call
        /// </summary>
        private void OnProviderProductionsListUpdated(object sender, PaginatedEntityList<ProductionEntity>.ListUpdatedEventArgs args)
        {
            // Cleared before the result is examined, on failure and on success alike.
            GlobalLoading.Instance.IsLoading = false;
            if (args.UpdateException != null)
            {
                // The dialog is shown for every failed page, but the fetching error label only
                // appears when no productions are shown, so a failed later page leaves the loaded
                // items without a label.
                DisplayGeneralConnectionErrorDialog(args.UpdateException);

                ProviderProductionsErrorMessage = ProviderProductions.Count == 0 ?
                    ClientResources.GeneralFetchingErrorLabel : string.Empty;
            }
            else
            {
                // A page that brings no new items shows the no-content label; any new item clears
                // it.
                ProviderProductionsErrorMessage = (args.NewCount == 0) ?
                    ClientResources.GeneralNoContentErrorLabel : string.Empty;
            }
        }

        /// <summary>
        /// Callback for reading the 'videocategory' Facet from the results of a
        /// 'GetProviderProductions' call.
        /// </summary>
        /// <param name="response">The get response from the call to request data from the server</param>
        /// <param name="error">The exception that was generated to initiate the failure, or null if the
        /// call was successful.</param> 
        private void OnProviderCategoriesListLoaded(EntityList<ProductionEntity> response, Exception error = null)
        {
            // Facets are only read from a successful response; otherwise the current categories
            // are kept.
            if (error == null && response != null && response.Facets != null)
            {
                foreach (Facet facet in response.Facets)
                {
                    // The field name must match exactly; if several facets match, the last one
                    // processed replaces the earlier ones.
                    if (facet.Field == "videocategory")
                    {
                        // Builds a new collection from the facet's values, ordered by the values
                        // themselves, and assigns it through the setter so bindings are notified.
                        ProviderCategories = new ObservableCollection<FacetEntity>(from categoryName in facet.Values
                                                                                   orderby categoryName
                                                                                   select categoryName);
                    }
                }
            }
            // Notify subscribed listeners.
            if (ProviderCategoriesLoaded != null)
            {
                // Raised whether or not a matching facet was found.
                ProviderCategoriesLoaded();
            }
        }

        /// <summary>
        /// Callback for processing the results of a 'GetProviderEntity' call.
        /// </summary>
        private void OnProviderChannelsLoaded(ProviderEntity response, Exception error = null)
        {
            // On error, or when the response has no channels, the previous ProviderChannels
            // collection stays in place.
            if (error == null)
            {
                if (response != null && response.ProviderChannels != null)
                {
                    // The response's collection is assigned directly and not copied.
                    ProviderChannels = response.ProviderChannels;
                }
            }

            // Notify subscribed listeners.
            if (ProviderChannelsLoaded != null)
            {
                ProviderChannelsLoaded();
            }

            // The flag is cleared only after listeners have been notified.
            GlobalLoading.Instance.IsLoading = false;
        }

        /// <summary>
        /// Event handler to process the data from a 'GetAllProviderSeries'
        /// call and update the UI
        /// </summary>
        /// <param name="response">The page data fetched if any</param>
        /// <param name="error">The web exception if any errors occurred while fetching
        /// the data or null if no errors occurred.</param>
        private void OnProviderSeriesEntityDataAvailable(EntityList<SeriesEntity> response, Exception error = null)
        {
            GlobalLoading.Instance.IsLoading = false;
            if (error == null)
            {

                // An empty or null response is handled like "no content" rather than as an error.
                if (response != null && response.Entities.Count > 0)
                {
                    // GroupSeriesEntities turns the response into a grouped list, and
                    // QueueOperation hands that result to SetAllSeriesValue.
                    QueueOperation<EntityList<SeriesEntity>, JumpListEntityList<SeriesEntity>>(
                        GroupSeriesEntities,
                        response,
                        SetAllSeriesValue);
                }
                else
                {
                    // The no-content label is only shown when no series are displayed yet;
                    // otherwise it is cleared and the existing groups stay.
                    ProviderSeriesByAlphabetErrorMessage = (ProviderSeriesByAlphabet.Count == 0) ?
                        ClientResources.GeneralNoContentErrorLabel : string.Empty;
                }
            }
            else
            {
                DisplayGeneralConnectionErrorDialog(error);

                // As with the no-content case, the fetching error label is only shown when no
                // series are displayed yet.
                ProviderSeriesByAlphabetErrorMessage = (ProviderSeriesByAlphabet.Count == 0) ?
                    ClientResources.GeneralFetchingErrorLabel : string.Empty;
            }
        }

        /// <summary>
        /// Groups and sorts the EntityList<SeriesEntity> by name.
        /// </summary>
        /// <param name="response">The list of Series returned as a result of the call to
        /// the API to fetch data</param>
        private JumpListEntityList<SeriesEntity> GroupSeriesEntities(EntityList<SeriesEntity> response)
        {
            // Within the list, series are ordered by their full name.
            Func<SeriesEntity, string> sortingKeySelector = (se) => se.Name;
            // Groups are keyed by the uppercased first character of the name, so "zebra" and "Zoo"
            // both fall under "Z".
            Func<SeriesEntity, string> groupingKeySelector = (se) => se.Name[0].ToString().ToUpper();
            return new JumpListEntityList<SeriesEntity>(response, sortingKeySelector, groupingKeySelector);
        }

        /// <summary>
        /// Updates the ProviderSeriesByAlphabet list data.
        /// </summary>
        /// <param name="jumpList">The sorted list of Series.</param>
        private void SetAllSeriesValue(JumpListEntityList<SeriesEntity> jumpList)
        {
            // Goes through the setter so the change notification for ProviderSeriesByAlphabet is
            // raised.
            ProviderSeriesByAlphabet = jumpList;
        }
        #endregion

        #region State management

        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
            // Provider is always written, even when it is null.
            state[ProviderKey] = Provider;

            // The featured production is only saved when one is set, so a later restore leaves the
            // current value untouched when none was saved.
            if (FeaturedProduction != null)
            {
                state[FeaturedProductionKey] = FeaturedProduction;
            }

            // The collections are read through their getters, so empty collections are saved
            // rather than null.
            state[ProviderCategoriesKey] = ProviderCategories;
            state[ProviderChannelsKey] = ProviderChannels;
            state[ProviderSeriesByAlphabetKey] = ProviderSeriesByAlphabet;
        }

        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
            // Each key is optional, and a missing key leaves that property as it is; each stored
            // value must be of the type it is cast to.
            if (state.ContainsKey(ProviderKey))
            {
                // Assigning through the private setter raises the name notification and refreshes
                // ProviderLinkString.
                Provider = (ProviderEntity)state[ProviderKey];
            }

            if (state.ContainsKey(FeaturedProductionKey))
            {
                FeaturedProduction = (ProductionEntity)state[FeaturedProductionKey];
            }

            if (state.ContainsKey(ProviderCategoriesKey))
            {
                ProviderCategories = (ObservableCollection<FacetEntity>)state[ProviderCategoriesKey];
            }

            if (state.ContainsKey(ProviderChannelsKey))
            {
                ProviderChannels = (ObservableCollection<ChannelEntity>)state[ProviderChannelsKey];
            }

            if (state.ContainsKey(ProviderSeriesByAlphabetKey))
            {
                // Replaces the whole collection through its setter, so bindings are notified of
                // the restored groups.
                ProviderSeriesByAlphabet = (ObservableCollection<Group<SeriesEntity>>)state[ProviderSeriesByAlphabetKey];
            }
        }

        #endregion
    }
}
