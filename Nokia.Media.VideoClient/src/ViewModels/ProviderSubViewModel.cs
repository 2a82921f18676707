using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Models.PaginatedLists;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// Back-end subviewmodel for ProviderMainPage.
    /// 
    /// You should NOT use RestoreStateWhenNavigatedTo or SaveStateWhenNavigatingFrom unless the
    /// data being stored needs to be available after a fast-resume or tombstoning. In this case
    /// you must save the ProviderMainPage.ProviderInformation object in those methods.
    /// </summary>
    public class ProviderSubViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Bound through NotifyPropertyChanged, so this string must match the name of the Title
        /// property.
        /// </summary>
        public const string CategoryTitleName = "Title";

        public const string ProductionsErrorMessageName = "ProductionsErrorMessage";
        public const string AllSeriesErrorMessageName = "AllSeriesErrorMessage";

        public const string AllSeriesItemsName = "AllSeriesItems";

        /// <summary>
        /// State key for the helper; its concrete type has to be a serialisable data contract for
        /// the page state to survive suspension.
        /// </summary>
        private const string DataHelperKey = "DataHelper";

        /// <summary>
        /// Shares its text with AllSeriesItemsName, but one names a state entry and the other a
        /// changed property, so they can diverge.
        /// </summary>
        private const string AllSeriesItemsKey = "AllSeriesItems";

        #endregion

        #region Class-local references

        private IApiClient api;

        #endregion

        #region Fields

        // Static for the purpose of the ctor only, to facilitate serialization
        // see ProductionViewModel
        private static IProductionsDataHelper preloadedProductionDataHelper;

        // Also see ProductionViewModel
        private IProductionsDataHelper dataHelper;

        // The collection of all available series for this provider
        private ObservableCollection<Group<SeriesEntity>> allSeriesItems;

        // The title text for the current category (local or global)
        private String title;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the instance of the dataHelper used to fetch
        /// content. This provides a public getter / setter and ensures any
        /// associated events are wired correctly during assignment
        /// </summary>
        public IProductionsDataHelper DataHelper
        {
            get { return dataHelper; }
            // The handlers come off the old helper first, so a helper assigned again, or a new
            // one, feeds this view model once.
            protected set
            {
                if (dataHelper != null)
                {
                    dataHelper.ProductionDataAvailable -= this.ProductionsItems.ReceivePageData;
                    dataHelper.SeriesDataAvailable -= OnAllSeriesDataAvailable;
                }
                dataHelper = value;
                if (dataHelper != null)
                {
                    // The API client is not part of the saved state, so a helper restored after
                    // suspension gets it back here before any fetch is made.
                    DataHelper.ApiClient = api;
                    // Binds to the ProductionsItems present at this moment; the constructor must
                    // create that list before it assigns DataHelper.
                    DataHelper.ProductionDataAvailable += this.ProductionsItems.ReceivePageData;
                    DataHelper.SeriesDataAvailable += OnAllSeriesDataAvailable;
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of productions to display.
        ///
        /// These are the latest productions for this provider.
        /// </summary>
        public PaginatedEntityList<ProductionEntity> ProductionsItems { get; set; }

        /// <summary>
        /// Gets or sets the collection of all series available from this provider.
        ///
        /// The data is grouped by the first letter of its name.
        /// </summary>
        public ObservableCollection<Group<SeriesEntity>> AllSeriesItems
        {
            get
            {
                // Created lazily so bindings always see a collection, even before any series data
                // has arrived.
                if (allSeriesItems == null)
                {
                    allSeriesItems = new ObservableCollection<Group<SeriesEntity>>();
                }

                return this.allSeriesItems;
            }

            set
            {
                if (allSeriesItems != value)
                {
                    allSeriesItems = value;
                    NotifyPropertyChanged(AllSeriesItemsName);
                }
            }
        }

        /// <summary>
        /// Gets or sets title name of the currently selected provider's genre.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                // Kept upper-case so the change check below compares normalised text; "news" after
                // "NEWS" raises no notification.
                string upperCaseTitle = null;
                if (value != null)
                {
                    upperCaseTitle = value.ToUpper();
                }

                if (upperCaseTitle != title)
                {
                    this.title = upperCaseTitle;
                    NotifyPropertyChanged(CategoryTitleName);
                }
            }
        }

        /// <summary>
        /// Gets or sets productionsErrorMessage
        /// </summary>
        public String ProductionsErrorMessage
        {
            get
            {
                return this.productionsErrorMessage;
            }

            set
            {
                if (value != this.productionsErrorMessage)
                {
                    this.productionsErrorMessage = value;
                    NotifyPropertyChanged(ProductionsErrorMessageName);
                }
            }
        }

        /// <summary>
        /// Gets or sets allSeriesErrorMessage
        /// </summary>
        public String AllSeriesErrorMessage
        {
            get
            {
                return this.allSeriesErrorMessage;
            }

            set
            {
                if (value != this.allSeriesErrorMessage)
                {
                    this.allSeriesErrorMessage = value;
                    NotifyPropertyChanged(AllSeriesErrorMessageName);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Allows us to pass the loaded datahelper into the view model ctor,
        /// which is required for serialization.
        /// </summary>
        public static void CreateReferenceToDataHelper(ref IProductionsDataHelper dataHelper)
        {
            // The ref only passes the reference along; the constructor consumes it and clears it,
            // so call this just before each construction.
            preloadedProductionDataHelper = dataHelper;
        }

        #endregion

        #region Message fields

        /// <summary>
        /// Starts empty rather than null so a bound text block shows nothing until a fetch reports
        /// a result.
        /// </summary>
        private string productionsErrorMessage = String.Empty;
        private string allSeriesErrorMessage = String.Empty;

        #endregion

        #region Construction

        /// <summary>
        /// Constructs an instance of the ProviderSubViewModel class
        /// </summary>
        public ProviderSubViewModel(IApiClient apiClient)
        {
            if (apiClient == null)
            {
                throw new ArgumentNullException("ProviderSubViewModel constructor apiClient argument cannot be null");
            }

            this.api = apiClient;

            // The list size comes from settings; the second argument is passed through to
            // PaginatedEntityList as it stands.
            ProductionsItems = new PaginatedEntityList<ProductionEntity>(App.Settings.ProviderProductionsVirtualisedListPageSize, 3);
            // These handlers are attached before DataHelper is assigned, so no page response can
            // arrive with nothing listening.
            ProductionsItems.ListExhausted += OnProviderProductionsPageExhausted;
            ProductionsItems.ListUpdated += OnProviderProductionsListUpdated;

            // Assign any pre-constructed data helper
            DataHelper = preloadedProductionDataHelper;

            // Cleared so a later instance does not pick up the same helper and subscribe to it a
            // second time.
            preloadedProductionDataHelper = null;
        }

        #endregion

        #region ViewModelBase Methods

        /// <summary>
        /// This method will occur as a view model is navigated to
        /// </summary>
        /// <param name="state">
        /// This dictionary provides previously stored values
        /// </param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
            // With no saved helper the one handed in at construction stays, and with neither all
            // fetches below do nothing.
            if (state.ContainsKey(DataHelperKey))
            {
                DataHelper = (IProductionsDataHelper)state[DataHelperKey];
            }

            if (state.ContainsKey(AllSeriesItemsKey))
            {
                // The restored groups replace the collection and raise a change only when they are
                // a different instance.
                AllSeriesItems = (ObservableCollection<Group<SeriesEntity>>)state[AllSeriesItemsKey];
            }
        }

        /// <summary>
        /// This method will occur before the view model is navigated away from.
        /// </summary>
        /// <param name="state">
        /// values to be stored from state
        /// </param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
            // Both values go into page state, so they must stay serialisable.
            state[DataHelperKey] = DataHelper;
            state[AllSeriesItemsKey] = AllSeriesItems;
        }

        /// <summary>
        /// Disposes any necessary objects
        /// </summary>
        public override void Dispose()
        {
            ProductionsItems.ListExhausted -= OnProviderProductionsPageExhausted;
            ProductionsItems.ListUpdated -= OnProviderProductionsListUpdated;

            if (DataHelper != null)
            {
                // Setting null detaches the helper's handlers in the setter, and adds none back.
                DataHelper = null;
            }
        }
        #endregion

        /// <summary>
        /// This method will call for a fetch of all productions assocaited with a selected provider and its current category.
        /// </summary>
        public void LoadViewData()
        {
            // Starts two requests; each sets the shared loading count and each response lowers it,
            // so the indicator stays on until both have answered.
            StartFetchingProviderProductions();
            FetchAllSeries(App.Settings.AllSeriesLongListSelectorPageSize);
        }

        /// <summary>
        /// Fetch the first page of productions
        /// </summary>
        private void StartFetchingProviderProductions()
        {
            // Page index 0 asks for the first page; later pages come from ListExhausted.
            FetchProviderProductionsPage(0, this.ProductionsItems.PageSize);
        }

        /// <summary>
        /// Call this method to refresh the productions list without resetting
        /// the productions or all series items
        /// </summary>
        public void LoadViewDataAfterTombStoning()
        {
            // Only productions are fetched again; the series groups come back from page state.
            StartFetchingProviderProductions();
        }

        /// <summary>
        /// Fetch the next productions page when requested by the view
        /// </summary>
        private void OnProviderProductionsPageExhausted(object sender, PaginatedEntityList<ProductionEntity>.ListExhaustedEventArgs args)
        {
            // The list gives the page index and size it needs, so its paging stays in one place.
            FetchProviderProductionsPage(args.Page, args.Size);
        }

        /// <summary>
        /// Calls the data helper to fetch productions
        /// </summary>
        /// <param name="pageIndex">
        /// The index of the requested data page
        /// </param>
        /// <param name="pageSize">
        /// The desired size of the page, note the response may have a different
        /// number of items than requested (e.g. fewer items).
        /// </param>
        public void FetchProviderProductionsPage(int pageIndex, int pageSize)
        {
            // Without a helper no request is made and the loading flag is left unchanged.
            if (DataHelper != null)
            {
                GlobalLoading.Instance.IsLoading = true;
                DataHelper.FetchProductions(pageIndex, pageSize);
            }
        }

        /// <summary>
        /// Calls the data helper to fetch all series
        /// </summary>
        /// <param name="pageSize">
        /// The desired size of the page, note the response may have a different
        /// number of items than requested (e.g. fewer items).
        /// </param>
        private void FetchAllSeries(int pageSize)
        {
            if (DataHelper != null)
            {
                GlobalLoading.Instance.IsLoading = true;

                // Cannot use normal paginated list view, since need data grouped by letter profile item
                DataHelper.FetchAllSeries(pageSize);
            }
        }

        /// <summary>
        /// Handler for response from model, may be triggered when fetching new pages
        /// or updating an existing page (e.g. after compressing the list by grouping)
        /// Error message is shown if appropriate
        /// </summary>
        /// <param name="sender">Caller of the event</param>
        /// <param name="args">Event Arguments</param>
        private void OnProviderProductionsListUpdated(object sender, PaginatedEntityList<ProductionEntity>.ListUpdatedEventArgs args)
        {
            if (args.UpdateException != null)
            {
                this.DisplayGeneralConnectionErrorDialog(args.UpdateException);
                // After an error the message shows only when nothing is displayed; rows already
                // loaded stay in view without a message.
                ProductionsErrorMessage = ProductionsItems.Count == 0 ? ClientResources.GeneralFetchingErrorLabel : String.Empty;
            }
            else
            {
                // NewCount of 0 means the provider returned nothing, so the empty-content label is
                // shown.
                ProductionsErrorMessage = args.NewCount == 0 ? ClientResources.GeneralNoContentErrorLabel : String.Empty;
            }

            // Cleared for errors and successes alike so the indicator never stays stuck on.
            GlobalLoading.Instance.IsLoading = false;
        }

        /// <summary>
        /// Handler for response from model
        /// Error message is shown if appropriate
        /// Groups data into list box in this class
        /// </summary>
        /// <param name="response">
        /// A list of entities if successful
        /// </param>
        /// <param name="error">
        /// An exception if any error occurred
        /// </param>
        private void OnAllSeriesDataAvailable(EntityList<SeriesEntity> response, Exception error = null)
        {
            if (error != null)
            {
                // The dialog is shown and the error label set, but groups already shown stay as
                // they are.
                DisplayGeneralConnectionErrorDialog(error);
                AllSeriesErrorMessage = ClientResources.GeneralFetchingErrorLabel;
            }
            else if (response != null)
            {
                PopulateAllSeriesList(response);
                // The message is set right away while the grouping runs later through
                // QueueOperation, so an empty label may briefly show beside old groups.
                AllSeriesErrorMessage = (!response.Any()) ? ClientResources.GeneralNoContentErrorLabel : String.Empty;
            }

            GlobalLoading.Instance.IsLoading = false;
        }

        /// <summary>
        /// Group an EntityList by starting letter of each name and set that group on this view model
        /// </summary>
        /// <param name="response">
        /// The list to be grouped
        /// </param>
        private void PopulateAllSeriesList(EntityList<SeriesEntity> response)
        {
            // Grouping runs through QueueOperation and the result is handed to SetAllSeriesValue,
            // which sets the bound collection.
            this.QueueOperation(GroupSeriesEntities, response, SetAllSeriesValue);
        }

        /// <summary>
        /// Call this method to process the input EntityList in a way which can be displayed correctly by LongListSelector
        /// The list is grouped by starting letter of each name
        /// </summary>
        /// <param name="response">
        /// The list to be grouped
        /// </param>
        /// <returns>
        /// The response list grouped
        /// </returns>
        private JumpListEntityList<SeriesEntity> GroupSeriesEntities(EntityList<SeriesEntity> response)
        {
            Func<SeriesEntity, String> keySelector = (se => se.Name);
            // Indexing the name throws on an empty name, so each series must have at least one
            // character. "archer" goes under "A".
            Func<SeriesEntity, String> groupKeySelector = (se => se.Name[0].ToString().ToUpper());
            // Create the grouped view
            JumpListEntityList<SeriesEntity> groupedResponse = new JumpListEntityList<SeriesEntity>(response, keySelector, groupKeySelector);
            return groupedResponse;
        }

        /// <summary>
        /// This should get called on the UI thread after GroupSeriesEntities has been run
        /// </summary>
        /// <param name="jumpList">
        /// A group of SeriesEntity
        /// </param>
        private void SetAllSeriesValue(JumpListEntityList<SeriesEntity> jumpList)
        {
            // A JumpListEntityList is stored as the collection of groups this property holds.
            this.AllSeriesItems = jumpList;
        }
    }
}
