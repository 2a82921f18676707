/*
 * Backs the search page, which runs two paged searches side by side: one for series and one for
 * productions. Each PaginatedEntityList receives its pages straight from an api data event and
 * asks for more pages through ListExhausted. Each ListUpdated handler sets that tab's status text
 * and list visibility, then calls a shared completion check that sets SearchDone and may switch
 * the selected pivot tab. StartSearch resets both sides and requests page 0 of each. Every request
 * sends the escaped ExecutedSearchString and SearchContextEntityId. The context comes from the
 * navigation query or from saved page state.
 */
namespace Nokia.Media.VideoClient.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Nokia.Media.Video.MediaApi;
    using Nokia.Media.Video.MediaApi.Objects;
    using Nokia.Media.VideoClient.Common;
    using Nokia.Media.VideoClient.Models.PaginatedLists;
    using Nokia.Media.VideoClient.Resources.Localization;

    public class SearchViewModel : ViewModelBase
    {
        public const string EnterSearchTextName = "EnterSearchText";

        public const string ProductionsStatusStringName = "ProductionsStatusString";

        public const string ProductionsListVisibilityName = "ProductionsListVisibility";

        public const string SeriesListVisibilityName = "SeriesListVisibility";

        public const string SeriesStatusStringName = "SeriesStatusString";

        public const string SearchStringName = "ExecutedSearchString";

        public const string SearchDoneName = "SearchDone";

        public const string SelectedPivotItemIndexName = "SelectedPivotItemIndex";

        public const string KeyBoardVisibleName = "KeyBoardVisible";

        public const string SearchContextEntityIdName = "SearchContextEntityId";

        public const string SearchContextEntityNameName = "SearchContextEntityName";

        public const string SearchContextEntityIdKey = "entityId";

        public const string SearchContextEntityNameKey = "entityName";

        /// <summary>
        /// Only exposed through MaxSearchStringLength; nothing in this class truncates
        /// ExecutedSearchString to this length.
        /// </summary>
        private const int MaxStringLength = 250;

        /// <summary>
        /// Series sits at pivot index 0 and productions at index 1;
        /// IfSearchFinishedChangeVisibilities switches between them.
        /// </summary>
        public const int SeriesPivotItemIndex = 0;

        public const int ProductionsPivotItemIndex = 1;

        /// <summary>
        /// Cleared by StartSearch and set by the productions ListUpdated handler; together with
        /// isSeriesResponseReceived it decides when SearchDone becomes true.
        /// </summary>
        private bool isProductionsResponseReceived;

        private bool isSeriesResponseReceived;

        private IApiClient api;

        private bool searchDone;

        private string productionsStatusString = string.Empty;

        private bool productionsListVisibility;

        private string seriesStatusString = string.Empty;

        private bool seriesListVisibility;

        private string searchString = string.Empty;

        /// <summary>
        /// Holds the hint label until StartSearch empties it; while it is non-empty, ShowKeyboard
        /// returns true.
        /// </summary>
        private string enterSearchText;

        private int selectedPivotItemIndex;

        /// <summary>
        /// Sent as the context filter on every series and productions request; it is String.Empty
        /// when the navigation query has no entityId.
        /// </summary>
        private string searchContextEntityId;

        private string searchContextEntityName;

        public SearchViewModel(IApiClient api)
        {
            this.api = api;
            this.EnterSearchText = ClientResources.SearchPageEnterSearchLabel;

            // Initialise list of production object
            this.SearchProductions = new PaginatedEntityList<ProductionEntity>(App.Settings.SearchProductionsVirtualisedListPageSize, 3);
            this.SearchProductions.ListExhausted += this.OnSearchProductionsListExhausted;
            this.SearchProductions.ListUpdated += this.OnSearchProductionsListUpdated;
            // Pages delivered by the api go straight into the list, which then raises ListUpdated;
            // Dispose removes each of these subscriptions again.
            this.api.SearchProductionsDataAvailable += this.SearchProductions.ReceivePageData;
            
            // Initialise list of series object
            this.SearchSeries = new PaginatedEntityList<SeriesEntity>(App.Settings.SearchSeriesVirtualisedListPageSize, 3);
            this.SearchSeries.ListExhausted += this.OnSearchSeriesListExhausted;
            this.SearchSeries.ListUpdated += this.OnSearchSeriesListUpdated;
            this.api.SearchSeriesDataAvailable += this.SearchSeries.ReceivePageData;
        }

        /// <summary>
        /// Set to false by StartSearch and to true only once both the series and the productions
        /// responses have arrived.
        /// </summary>
        public bool SearchDone
        {
            get
            {
                return this.searchDone;
            }

            private set
            {
                if (this.searchDone != value)
                {
                    this.searchDone = value;
                    this.NotifyPropertyChanged(SearchDoneName);
                }
            }
        }

        public string ProductionsStatusString
        {
            get
            {
                return this.productionsStatusString;
            }

            private set
            {
                if (this.productionsStatusString != value)
                {
                    this.productionsStatusString = value;
                    this.NotifyPropertyChanged(ProductionsStatusStringName);
                }
            }
        }

        public PaginatedEntityList<ProductionEntity> SearchProductions { get; private set; }

        public bool ProductionsListVisibility
        {
            get
            {
                return this.productionsListVisibility;
            }

            private set
            {
                if (this.productionsListVisibility != value)
                {
                    this.productionsListVisibility = value;
                    this.NotifyPropertyChanged(ProductionsListVisibilityName);
                }
            }
        }

        public string SeriesStatusString
        {
            get
            {
                return this.seriesStatusString;
            }

            private set
            {
                if (this.seriesStatusString != value)
                {
                    this.seriesStatusString = value;
                    this.NotifyPropertyChanged(SeriesStatusStringName);
                }
            }
        }

        public PaginatedEntityList<SeriesEntity> SearchSeries { get; private set; }

        public bool SeriesListVisibility
        {
            get
            {
                return this.seriesListVisibility;
            }

            private set
            {
                if (this.seriesListVisibility != value)
                {
                    this.seriesListVisibility = value;
                    this.NotifyPropertyChanged(SeriesListVisibilityName);
                }
            }
        }

        public string ExecutedSearchString
        {
            get
            {
                return this.searchString;
            }

            set
            {
                if (this.searchString != value)
                {
                    this.searchString = value;
                    this.NotifyPropertyChanged(SearchStringName);
                }
            }
        }

        public int MaxSearchStringLength
        {
            get
            {
                return MaxStringLength;
            }
        }

        public string EnterSearchText
        {
            get
            {
                return this.enterSearchText;
            }

            private set
            {
                if (value != this.enterSearchText)
                {
                    this.enterSearchText = value;
                    this.NotifyPropertyChanged(EnterSearchTextName);
                }
            }
        }

        public int SelectedPivotItemIndex
        {
            get
            {
                return this.selectedPivotItemIndex;
            }

            set
            {
                if (this.selectedPivotItemIndex != value)
                {
                    this.selectedPivotItemIndex = value;
                    this.NotifyPropertyChanged(SelectedPivotItemIndexName);
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; it is saved and restored with the page
        /// state.
        /// </summary>
        public bool KeyboardVisible { get; set; }

        public bool ShowKeyboard()
        {
            // True while the hint label is still shown; once StartSearch has emptied
            // EnterSearchText, the result depends on KeyboardVisible alone.
            return !String.IsNullOrEmpty(this.EnterSearchText) || this.KeyboardVisible == true;
        }

        public string SearchContextEntityId
        {
            get
            {
                return this.searchContextEntityId;
            }

            // Unlike the other setters, this one raises no property change notification.
            private set
            {
                if (this.searchContextEntityId != value)
                {
                    this.searchContextEntityId = value;
                }
            }
        }

        public string SearchContextEntityName
        {
            get
            {
                // Returned upper-cased, so SaveStateWhenNavigatingFrom stores the upper-case form
                // and a restored name is already upper case.
                if (this.searchContextEntityName != null)
                {
                    return this.searchContextEntityName.ToUpper();
                }
                return null;
            }

            private set
            {
                if (this.searchContextEntityName != value)
                {
                    this.searchContextEntityName = value;
                    this.NotifyPropertyChanged(SearchContextEntityNameName);
                }
            }
        }

        public override void Dispose()
        {
            // Removes exactly the handlers the constructor added, including the list methods
            // attached to the api events.
            this.SearchProductions.ListExhausted -= this.OnSearchProductionsListExhausted;
            this.SearchProductions.ListUpdated -= this.OnSearchProductionsListUpdated;
            this.api.SearchProductionsDataAvailable -= this.SearchProductions.ReceivePageData;

            this.SearchSeries.ListExhausted -= this.OnSearchSeriesListExhausted;
            this.SearchSeries.ListUpdated -= this.OnSearchSeriesListUpdated;
            this.api.SearchSeriesDataAvailable -= this.SearchSeries.ReceivePageData;
        }

        public void ParseSearchContextFromNavigationQueryString(IDictionary<string, string> queryString)
        {
            // A missing key yields String.Empty rather than keeping the previous value, so
            // navigating without a context clears any earlier one.
            this.SearchContextEntityId = queryString.ContainsKey(SearchContextEntityIdKey) ? queryString[SearchContextEntityIdKey].ToString() : String.Empty;
            this.SearchContextEntityName = queryString.ContainsKey(SearchContextEntityNameKey) ? queryString[SearchContextEntityNameKey].ToString() : String.Empty;
        }

        /// <summary>
        /// Start Search
        /// </summary>
        public void StartSearch()
        {
            // ExecutedSearchString must already hold the text to search for; this method only
            // resets state and requests page 0 of both lists.
            this.EnterSearchText = String.Empty;

            // Both flags are cleared before any request goes out, so only responses to this search
            // can set them again.
            this.isProductionsResponseReceived = false;
            this.isSeriesResponseReceived = false;

            this.SearchDone = false;

            // reset series
            this.SeriesStatusString = string.Empty;
            this.SeriesListVisibility = false;
            // Status text and visibility are reset before each list is cleared, so labels from the
            // previous search do not linger over the empty lists.
            this.SearchSeries.Clear();

            this.ProductionsStatusString = string.Empty;
            this.ProductionsListVisibility = false;
            this.SearchProductions.Clear();

            // The executed string stays as the user typed it (the page state saves it so); each
            // request escapes it once, the first pages here and the later pages alike.
            // Both first-page requests go out together. Each ListUpdated handler sets its own
            // received flag, and IfSearchFinishedChangeVisibilities waits for both flags.
            this.FetchSearchSeriesPage(0, this.SearchSeries.PageSize);
            this.FetchSearchProductionsPage(0, this.SearchProductions.PageSize);
        }

        private void OnSearchProductionsListUpdated(object sender, PaginatedEntityList<ProductionEntity>.ListUpdatedEventArgs args)
        {
            this.isProductionsResponseReceived = true;

            // An exception takes precedence over the count; NewCount 0 without an exception shows
            // the no-results label.
            if (args.UpdateException != null)
            {
                this.ShowProductError();
            }
            else if (args.NewCount == 0)
            {
                this.ShowNoProducts();
            }
            else
            {
                this.ShowProducList();
            }

            // Also runs for later pages; with both flags already set, the pivot rules are
            // evaluated again.
            this.IfSearchFinishedChangeVisibilities();
        }

        private void OnSearchSeriesListUpdated(object sender, PaginatedEntityList<SeriesEntity>.ListUpdatedEventArgs args)
        {
            this.isSeriesResponseReceived = true;

            if (args.UpdateException != null)
            {
                this.ShowSeriesError();
            }
            else if (args.NewCount == 0)
            {
                this.ShowNoSeries();
            }
            else
            {
                this.ShowSeriesList();
            }

            this.IfSearchFinishedChangeVisibilities();
        }

        private void ShowProductError()
        {
            this.ProductionsListVisibility = false;
            // IfSearchFinishedChangeVisibilities compares the status string against these exact
            // labels, so the label must be set here and not just shown elsewhere.
            this.ProductionsStatusString = ClientResources.SearchPageErrorLabel;
        }

        private void ShowNoProducts()
        {
            this.ProductionsListVisibility = false;
            this.ProductionsStatusString = ClientResources.SearchPageNoResultsLabel;
        }

        private void ShowProducList()
        {
            this.ProductionsStatusString = string.Empty;
            this.ProductionsListVisibility = true;
        }

        private void ShowSeriesError()
        {
            this.SeriesListVisibility = false;
            this.SeriesStatusString = ClientResources.SearchPageErrorLabel;
        }

        private void ShowNoSeries()
        {
            this.SeriesListVisibility = false;
            this.SeriesStatusString = ClientResources.SearchPageNoResultsLabel;
        }

        private void ShowSeriesList()
        {
            this.SeriesStatusString = string.Empty;
            this.SeriesListVisibility = true;
        }

        /// <summary>
        /// Get more of the searched productions if last item on the list is visible.
        /// </summary>
        /// <param name="sender">SearchProductions object</param>
        /// <param name="args">Search parameters</param>
        private void OnSearchProductionsListExhausted(object sender, PaginatedEntityList<ProductionEntity>.ListExhaustedEventArgs args)
        {
            // args carries the page index and size the list wants next, and they are forwarded
            // unchanged.
            this.FetchSearchProductionsPage(args.Page, args.Size);
        }

        public void FetchSearchProductionsPage(int pageIndex, int pageSize)
        {
            GlobalLoading.Instance.IsLoading = true;
            // ExecutedSearchString must not be null, since Uri.EscapeDataString rejects null; for
            // example, rock & roll is sent as rock%20%26%20roll.
            this.api.GetSearchProductions(Uri.EscapeDataString(ExecutedSearchString), pageIndex, pageSize, this.SearchContextEntityId);
        }

        /// <summary>
        /// Get more of the searched series if last item on the list is visible.
        /// </summary>
        /// <param name="sender">SearchSeries object</param>
        /// <param name="args">Search parameters</param>
        private void OnSearchSeriesListExhausted(object sender, PaginatedEntityList<SeriesEntity>.ListExhaustedEventArgs args)
        {
            this.FetchSearchSeriesPage(args.Page, args.Size);
        }

        public void FetchSearchSeriesPage(int pageIndex, int pageSize)
        {
            GlobalLoading.Instance.IsLoading = true;
            // Uses the same escaping and context filter as the productions request, so both tabs
            // search the same text within the same entity.
            this.api.GetSearchSeries(Uri.EscapeDataString(ExecutedSearchString), pageIndex, pageSize, this.SearchContextEntityId);
        }

        private void IfSearchFinishedChangeVisibilities()
        {
            // Cleared after every response from either list, before checking whether both
            // responses have arrived.
            GlobalLoading.Instance.IsLoading = false;

            if (this.isProductionsResponseReceived && this.isSeriesResponseReceived)
            {
                // For example, series with no results and productions listed selects index 1. If
                // both have no results, or either side errored, the pivot stays where it was,
                // because StartSearch does not reset it. These rules compare status strings, so
                // the no-results and error labels must differ.
                this.SearchDone = true;

                // change selected pivot item if there are not results from series but there are from productions
                if (this.SeriesStatusString == ClientResources.SearchPageNoResultsLabel && this.ProductionsStatusString != ClientResources.SearchPageNoResultsLabel && this.ProductionsStatusString != ClientResources.SearchPageErrorLabel)
                {
                    this.SelectedPivotItemIndex = ProductionsPivotItemIndex;
                }

                // change selected pivot item if there are not results from productions but there are from series
                if (this.ProductionsStatusString == ClientResources.SearchPageNoResultsLabel && this.SeriesStatusString != ClientResources.SearchPageNoResultsLabel && this.SeriesStatusString != ClientResources.SearchPageErrorLabel)
                {
                    this.SelectedPivotItemIndex = SeriesPivotItemIndex;
                }
            }
        }

        /// <summary>
        /// Restore state when navigated to
        /// </summary>
        /// <param name="state">Container where state is stored</param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, Object> state)
        {
            // search item
            if (state.ContainsKey(SearchStringName))
            {
                // This method starts no search, so the lists stay empty until StartSearch or a
                // fetch method is called.
                this.ExecutedSearchString = state[SearchStringName] as string;
            }

            // search box
            if (state.ContainsKey(EnterSearchTextName))
            {
                // restore label 
                if ((bool)state[EnterSearchTextName])
                {
                    // A saved true means the hint was showing, so the label comes from resources
                    // rather than from state; the stored value must be the bool written by
                    // SaveStateWhenNavigatingFrom, or the cast throws.
                    this.EnterSearchText = ClientResources.SearchPageEnterSearchLabel;
                }
                else
                {
                    this.EnterSearchText = string.Empty;
                }
            }

            // search booleans
            if (state.ContainsKey(KeyBoardVisibleName))
            {
                // The cast throws if the stored value is not a bool.
                this.KeyboardVisible = (bool)state[KeyBoardVisibleName];
            }

            // search context
            if (state.ContainsKey(SearchContextEntityIdName))
            {
                this.SearchContextEntityId = state[SearchContextEntityIdName] as string;
            }

            if (state.ContainsKey(SearchContextEntityNameName))
            {
                // Goes through the private setter, so the name change is notified to the view.
                this.SearchContextEntityName = state[SearchContextEntityNameName] as string;
            }
        }

        /// <summary>
        /// Save state when navigating away for tombstoning.
        /// </summary>
        /// <param name="state">Container where state is stored</param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, Object> state)
        {
            // These keys match the ones read by RestoreStateWhenNavigatedTo.
            state[SearchStringName] = this.ExecutedSearchString;
            // Stores only whether the hint was showing, as a bool, not the hint text itself.
            state[EnterSearchTextName] = !string.IsNullOrEmpty(this.EnterSearchText);
            state[KeyBoardVisibleName] = this.KeyboardVisible;
            state[SearchContextEntityIdName] = this.SearchContextEntityId;
            // Stores the getter's upper-case form.
            state[SearchContextEntityNameName] = this.SearchContextEntityName;
        }
    }
}
