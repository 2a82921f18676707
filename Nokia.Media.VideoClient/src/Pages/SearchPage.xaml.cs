namespace Nokia.Media.VideoClient.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using Nokia.Media.VideoClient.Controls;
    using Nokia.Media.VideoClient.ViewModels;

    /// <summary>
    /// The search page.
    /// </summary>
    public partial class SearchPage : PhonePageBase
    {
        /// <summary>
        /// A string that represents the SearchPage URI.
        /// </summary>
        private const string PageUri = "/Pages/SearchPage.xaml";

        /// <summary>
        /// A string that represents the SearchPage URI.
        /// </summary>
        private const string ContextualSearchPageUri = 
            "/Pages/SearchPage.xaml?entityId={0}&entityName={1}"; 

        /// <summary>
        /// The state string for the current search text box content
        /// </summary>
        private const string CurrentSearchText = "SearchPageCurrentSearchText";

        /// <summary>
        /// The application view model.
        /// </summary>
        private SearchViewModel viewModel;

        /// <summary>
        /// Indicates if the user will go to playing a production (true) 
        /// or to the production detail screen (false).
        /// </summary>
        private bool searchProductionThumbnailSelected;

        /// <summary>
        /// Gets or sets the view model
        /// </summary>
        private SearchViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.BaseViewModel = value;
                this.viewModel = value;
                this.DataContext = value;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the SearchPage class.
        /// </summary>
        public SearchPage()
        {
            this.InitializeComponent();

            this.ViewModel = new SearchViewModel(App.ApiClient);
            this.searchProductionThumbnailSelected = false;
            this.Loaded += SearchPageLoaded;

            // initialized message dialog
            this.MessageDialog = new MessageDialog();
            this.LayoutRoot.Children.Add(MessageDialog);
        }

        /// <summary>
        /// If virtual keyboard is hidden, set a flag to true
        /// so that a tap event on a textbox will 
        /// put the keyboard open.
        /// </summary>
        private void SearchPageLoaded(object sender, RoutedEventArgs e)
        {
            this.IsTabStop = true;
            if (this.ViewModel.ShowKeyboard())
            {
                this.SearchBox.Focus();
            }
        }

        /// <summary>
        /// Handles the tap event on this listbox item
        /// </summary>
        private void ProductionsListSelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            ListBox productionsListBox = sender as ListBox;
            if (productionsListBox == null)
            {
                throw new NullReferenceException(
                    "The productions lb is not set in SearchPage");
            }

            // Resetting SelectedIndex to -1 below raises this event again; the -1 check ignores
            // that second call.
            if (productionsListBox.SelectedIndex != -1)
            {           
                Video.MediaApi.Objects.ProductionEntity production = 
                    productionsListBox.SelectedItem as Video.MediaApi.Objects.ProductionEntity;
                // Expired productions are ignored on selection, but the list is still cleared so
                // they can be tapped again.
                if (production != null && !production.IsExpired)
                {
                    // This flag was set by the manipulation handler that runs before selection, so
                    // a tap on the thumbnail plays and a tap elsewhere opens details.
                    if (this.searchProductionThumbnailSelected)
                    {
                        Common.Logger.WriteToLogger("SearchPage Productions -> Selected for playing: " +
                            production.EntityId + ", " + production.Name);
                        this.GetAnalytics().MediaOpenSourceScreen = "searchScreen";
                        VideoPlayerPageBase.OpenPlayerPage(production, this.ViewModel);
                    }
                    else
                    {            
                        Common.Logger.WriteToLogger("SearchPage Productions -> Selected for details: " +
                            production.EntityId + ", " + production.Name);
                        ProductionPage.OpenProductionPage(production, false);
                    }
                }
                productionsListBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// When the user manipulates the 
        /// production list box, we handle the event and check whether
        /// the user presses on an image or somewhere else. 
        /// Pressing an image will take the user into the player page.
        /// </summary>
        private void ProductionsListManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Thumbnail taps arrive from the image or its rectangle background; any other source
            // means a detail tap.
            if (e.OriginalSource is System.Windows.Controls.Image ||
                e.OriginalSource is System.Windows.Shapes.Rectangle)
            {
                this.searchProductionThumbnailSelected = true;
                return; 
            }
            this.searchProductionThumbnailSelected = false;
        }

        /// <summary>
        /// Handles the selection changed event on the series list. The user
        /// will be taken into the production page of the selected series.
        /// </summary>
        private void SeriesListSelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            ListBox seriesListBox = sender as ListBox;
            if (seriesListBox == null)
            {
                throw new NullReferenceException(
                    "The series lb is not set in SearchPage");
            }

            if (seriesListBox.SelectedIndex != -1)
            {
                Video.MediaApi.Objects.SeriesEntity seriesClicked = 
                    seriesListBox.SelectedItem as Video.MediaApi.Objects.SeriesEntity;
                if (seriesClicked != null)
                {
                    Common.Logger.WriteToLogger("SearchPage Series -> Selected for details: " +
                        seriesClicked.EntityId + ", " + seriesClicked.Name);
                    SeriesPage.OpenSeriesPage(seriesClicked, false);
                }
                seriesListBox.SelectedIndex = -1;
            }
        }
 
        /// <summary>
        /// If the enter key is pressed in the search box, the search 
        /// results appear on the UI, however if the content in the 
        /// search box is null or white, the search doesn't start. 
        /// </summary>
        private void SearchBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !string.IsNullOrWhiteSpace(this.SearchBox.Text))
            {
                // The executed string is stored before the search so a later restore can rerun the
                // same query.
                this.ViewModel.ExecutedSearchString = this.SearchBox.Text;
                // Moving focus to the page hides the on-screen keyboard before results appear.
                this.Focus();         
                // Both lists are scrolled to the top before new results load; empty lists are
                // skipped because Items[0] would throw.
                if (this.SearchSeriesList.Items.Count != 0) 
                {
                    this.SearchSeriesList.ScrollIntoView(this.SearchSeriesList.Items[0]);
                }
                if (this.SearchProductionsList.Items.Count != 0)
                {
                    this.SearchProductionsList.ScrollIntoView(this.SearchProductionsList.Items[0]);
                }
                this.ViewModel.StartSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets the keyboard as visible when the user has focused
        /// in the search box.
        /// </summary>
        private void SearchBoxGotFocus(object sender, RoutedEventArgs e)
        {
            this.ViewModel.KeyboardVisible = true;
        }

        /// <summary>
        /// Sets the keyboard as not visible when the user focus is lost from
        /// the search box.
        /// </summary>
        private void SearchBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.ViewModel.KeyboardVisible = false;
        }

        /// <summary>
        /// Opens the search page in default navigation mode (search the whole video catalogue) if the 
        /// search context parameters are null.
        /// </summary>
        /// <param name="searchContextEntityId">The uuid of the search context or null if doing a 
        /// non-contextual search</param>
        /// <param name="searchContextEntityName">The name of the search context or null if doing a 
        /// non-contextual search</param> 
        public static void OpenSearchPage(string searchContextEntityId = null, 
            string searchContextEntityName = null)
        {
            // Context is only used when both id and name are given; if either is null the whole
            // catalogue is searched.
            if (searchContextEntityId == null || searchContextEntityName == null) 
            {
                Common.Logger.WriteToLogger("SearchPage OpenSearchPage -> " + 
                    "navigating into page, no search context, searching the whole video catalogue");
                PhonePageBase.OpenPage(PageUri);
            }
            else
            {
                Common.Logger.WriteToLogger("SearchPage OpenSearchPage -> navigating into page, " +
                    "performing Provider search, entityId: " +
                    searchContextEntityId + ", entityName: " + searchContextEntityName);
                // The id and name are each escaped as query values, so an '&' or '=' in a name
                // stays in it.
                string pageUri = string.Format(
                    ContextualSearchPageUri, Uri.EscapeDataString(searchContextEntityId), 
                    Uri.EscapeDataString(searchContextEntityName));
                PhonePageBase.OpenPage(pageUri);
            }
        }     
     
        /// <summary>
        /// Handles the navigated to events.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // If this is the first instance of this page and it has no query string -> Search the whole Video catalogue,
            // If this is the first instance of this page and it has a query string -> search has context, 
            // If this is not the first instance of this page (the user has cliked back) -> JSM will load the search results from storage.
            if (this.NewInstance)
            {
                // Context is read before restoring state, so a restored search runs within the
                // same provider.
                if (this.NavigationContext.QueryString.Count > 0)
                {
                    // Search opened with contextual data
                    this.ViewModel.ParseSearchContextFromNavigationQueryString(NavigationContext.QueryString);
                }
                // Saved state means the page was torn down and recreated, so the pivot, text and
                // last search are restored from it.
                if (this.State.Count > 0)
                {
                    this.SearchPivotControl.SelectedIndex = this.SelectedIndex;
                    if (this.State.ContainsKey(CurrentSearchText))
                    {
                        this.SearchBox.Text = (string)this.State[CurrentSearchText];
                    }
                    // An empty executed string means no search had been run, so nothing is re-run.
                    if (this.ViewModel.ExecutedSearchString != string.Empty)
                    {
                        this.ViewModel.StartSearch();
                    }
                }
            }

            // If virtual keyboard is hidden, set a flag to true
            // so that a tap event on the textbox for search will
            // put the keyboard open.
            if (this.ViewModel.ShowKeyboard())
            {
                this.SearchBox.Focus();
            }
        }

        /// <summary>
        /// Is called when the application leaves the search page.
        /// We cache the current search results and pivot index.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The pivot index and box text are saved on every departure, so OnNavigatedTo can
            // rebuild the page if it is recreated.
            this.SelectedIndex = this.SearchPivotControl.SelectedIndex;
            this.State[CurrentSearchText] = this.SearchBox.Text;
            base.OnNavigatedFrom(e);
        }
    }
}
