using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Microsoft.Phone.Shell;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.Video.Utils;
using Nokia.Media.Video.Versioning;
using System.Windows.Controls;


namespace Nokia.Media.VideoClient.Pages
{
    /// <summary>
    /// The MainPage presents the main menu of the application and user's last watched productions.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "This is a generated code file.")]
    public partial class MainPage : PhonePageBase
    {
        #region Fields

        // URI of this page to be used for navigation.
        [SuppressMessage("Microsoft.Design", "CA1057", Justification = "This is also the URI of this page.")]
        public const string PageUri = "/Pages/MainPage.xaml";

        // Key for saving page state.
        private const string StoredPanoramaIndexKey = "StoredPanoramaIndex";

        public const string OptionalUpdateAvailableKey = "optionalUpdateAvailable"; 

        // Store whether production thumbnail was clicked.
        bool territoryFeaturedProductionsThumbnailSelected;
        // The View model object for this view.
        private MainViewModel viewModel;
        // Gets or sets the View model object for this view.
        private MainViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }

            set
            {
                // All three are set together so that the base page, this page and the XAML
                // bindings always refer to the same view model.
                BaseViewModel = value;
                viewModel = value;
                base.DataContext = value;
            }
        }

        #endregion

        #region Page life cycle events

        /// <summary>
        /// Constructor for the MainPage.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            // The history, version, storage and marketplace dependencies are passed in here rather
            // than created by the view model.
            ViewModel = new MainViewModel(App.ApiClient, App.WatchedProductionHistory, AppVersion.ClientVersion(), new IsolatedStorageManager(), new MarketplaceLauncher());

            Loaded += MainPageLoaded;

            MessageDialog = new MessageDialog();
            // The dialog is added to the root grid so that it can overlay the whole panorama.
            LayoutRoot.Children.Add(MessageDialog);

            // Create the main menu application bar here intentionally because those buttons are not
            // dependant on viewModel states
            ConstructSearchApplicationBar();
        }

        /// <summary>
        /// Navigates to the main page.
        /// </summary>
        public static void OpenMainPage()
        {
            OpenPage(PageUri);
        }

        /// <summary>
        /// Fetches the MainPage data.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void MainPageLoaded(object sender, RoutedEventArgs e)
        {
            // When the app comes back from the Zune player, the back entry is removed so that
            // pressing Back from the main page does not return to that player.
            if (VideoPlayerPageBase.StartedFromZune)
            {
                VideoPlayerPageBase.StartedFromZune = false;
                NavigationService.RemoveBackEntry();

                //Show possible playback error from Zune player
                if (ShowPlayerErrorOnNavigation)
                {
                    // The flag is cleared before the error is shown so that a later Loaded event
                    // does not show the same error again.
                    ShowPlayerErrorOnNavigation = false;
                    ViewModel.ShowPlayerErrorFromPreviousView();
                }
            }

            // This runs on every Loaded, so the optional-update notice is re-checked each time the
            // page comes into view, not only on the first load.
            ViewModel.CheckOptionalUpdate();
            
            // Loaded fires again each time the page is navigated back to; the flag limits the data
            // fetch to the first load of this instance.
            if(pageLoadedFirstTime)
            {
                pageLoadedFirstTime = false;
                ViewModel.LoadViewData();
            }
        }

        /// <summary>
        /// Starts true so that only the first Loaded of this page instance loads the view data.
        /// </summary>
        private bool pageLoadedFirstTime = true;

        #endregion

        #region Main Menu Panorama handling

        /// <summary>
        /// Handler for thumbnail tap event on a watched production history item. If the history item content has expired,
        /// records are once more attempted to be fetched. Otherwise navigates to the player page.
        /// </summary>
        /// <param name="wpe">Watched production history entity</param>
        private void HandleWatchedProductionHistoryItemThumbnailTap(WatchedProductionEntity wpe)
        {
            // A null entity means this history slot is empty, so the tap does nothing.
            if (wpe != null)
            {
                // An expired entry is not played; the history is reloaded instead, and the user
                // has to tap again once fresh records arrive.
                if (wpe.IsExpired)
                {
                    viewModel.RefreshHistoryItems();
                    return;
                }

                Logger.WriteToLogger("MainPage Last watched production -> Resuming playing: " + wpe.EntityId + ", " + wpe.Name + ", from position (seconds played)" + wpe.SecondsPlayed);
                // Set before opening the player so playback analytics record which screen the
                // playback came from.
                GetAnalytics().MediaOpenSourceScreen = "watchedScreen";
                VideoPlayerPageBase.OpenPlayerPage(wpe, ViewModel);
            }
        }

        /// <summary>
        /// Event handler to navigate to player page for first action item.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event arguments</param>
        private void FirstWatchedProductionHistoryItemThumbnailClick(object sender, RoutedEventArgs e)
        {
            HandleWatchedProductionHistoryItemThumbnailTap(ViewModel.FirstWatchedProductionHistoryItem);
        }


        /// <summary>
        /// Event handler to navigate to player page for second action item.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event arguments</param>
        private void SecondWatchedProductionHistoryItemThumbnailClick(object sender, RoutedEventArgs e)
        {
            HandleWatchedProductionHistoryItemThumbnailTap(ViewModel.SecondWatchedProductionHistoryItem);
        }


        /// <summary>
        /// Event handler to navigate to player page for third action item.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event arguments</param>
        private void ThirdWatchedProductionHistoryItemThumbnailClick(object sender, RoutedEventArgs e)
        {
            HandleWatchedProductionHistoryItemThumbnailTap(ViewModel.ThirdWatchedProductionHistoryItem);
        }


        /// <summary>
        /// Tap event handler. Navigations to my shows -page upon tap event.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event arguments</param>
        private void MoreLinkTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Logger.WriteToLogger("MainPage -> Navigating to MyShowsPage for history");
            // true is passed so that My Shows opens on the history view.
            MyShowsPage.OpenMyShowsPage(true);
        }

        /// <summary>
        /// Constructs the application bar and adds up the search button.
        /// </summary>
        private void ConstructSearchApplicationBar()
        {
            // The base bar is built first because the search button is added to its Buttons
            // collection afterwards.
            ConstructApplicationBar(true);

            var searchButton = new ApplicationBarIconButton(new Uri("/Images/Icons/appbar.feature.search.rest.png", UriKind.Relative));
            searchButton.Text = ClientResources.MainPageAppBarSearchLabel;
            searchButton.Click += SearchButtonClick;
            ApplicationBar.Buttons.Add(searchButton);
        }

        /// <summary>
        /// Event handler for the search button click to open the search page.
        /// </summary>
        /// <param name="sender">Event sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void SearchButtonClick(object sender, EventArgs e)
        {
            // Search opens with no preset query or scope.
            SearchPage.OpenSearchPage(null, null);
        }

        /// <summary>
        /// Event handler to handle selecting a production from territory featured productions list box.
        /// </summary>
        /// <param name="sender">ListBox control.</param>
        /// <param name="e">Event arguments.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "This is a generated code file.")]
        private void TerritoryFeaturedProductionsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb == null)
            {
                // Fails loudly here because the handler is only wired to a ListBox, so any other
                // sender is a wiring mistake rather than a runtime state to tolerate.
                throw new NullReferenceException("The selection listBox is not set in MainPage");
            }

            // Resetting SelectedIndex to -1 at the end raises this event again; this check makes
            // that second call a no-op.
            if (lb.SelectedIndex != -1)
            {
                ProductionEntity selectedProduction = lb.SelectedItem as ProductionEntity;

                if (selectedProduction != null)
                {
                    // The flag was set in the ManipulationStarted handler, which fires before the
                    // selection changes, so it tells whether this tap began on the thumbnail
                    // (play) or elsewhere on the item (details).
                    if (territoryFeaturedProductionsThumbnailSelected)
                    {
                        Logger.WriteToLogger("MainPage TerritoryFeaturedProductions -> Selected for playing: " + selectedProduction.EntityId + ", " + selectedProduction.Name);
                        GetAnalytics().MediaOpenSourceScreen = "territoryFeaturedScreen";

                        // A production with no ContentProtection value was delivered with partial
                        // metadata, so the full entity is fetched before the player opens; one
                        // that already has it goes straight to the player.
                        if (string.IsNullOrEmpty(selectedProduction.ProductionMedia.ContentProtection))
                        {
                            Logger.WriteToLogger("MainPage TerritoryFeaturedProductions -> Complete Production metadata missing, request full metadata for entityId: " +
                                selectedProduction.EntityId);
                            App.ApiClient.GetProductionEntity(selectedProduction.EntityId, LaunchPlayerWithFetchedFeaturedProduction);
                        }
                        else
                        {
                            VideoPlayerPageBase.OpenPlayerPage(selectedProduction, ViewModel);
                        }
                    }
                    else
                    {
                        Logger.WriteToLogger("MainPage TerritoryFeaturedProductions -> Selected for details: " + selectedProduction.EntityId + ", " + selectedProduction.Name);
                        if (string.IsNullOrEmpty(selectedProduction.ProductionMedia.ContentProtection))
                        {
                            // Shows the loading state while the full entity is fetched; the
                            // callback clears it on both the success and the failure path.
                            ViewModel.ProductionEntityLoading = true;
                            Logger.WriteToLogger("MainPage TerritoryFeaturedProductions -> Complete Production metadata missing, request full metadata for entityId: " +
                                selectedProduction.EntityId);
                            App.ApiClient.GetProductionEntity(selectedProduction.EntityId,
                                (completeProductionEntity, error) =>
                                    {
                                        ViewModel.ProductionEntityLoading = false;

                                        // Both a reported error and a null entity end at the error
                                        // dialog, so the production page is never opened without
                                        // complete metadata.
                                        if (error != null || completeProductionEntity == null)
                                        {
                                            ViewModel.DisplayErrorDialogOnUserAction(error);
                                            return;
                                        }

                                        ProductionPage.OpenProductionPage(completeProductionEntity, false);
                                    });
                        }
                        else
                        {
                            ProductionPage.OpenProductionPage(selectedProduction, false);
                        }
                    }
                }

                // Clearing the selection lets the same production be tapped again, since
                // SelectionChanged does not fire when the already selected item is reselected.
                lb.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Event handler to detect which object is manipulated in territory featured productions list box. If a production thumbnail is manipulated then
        /// it is tapped directly to start watching it. On the other hand if something else on production listbox item is tapped then it is checked as
        /// a request to show production details page.
        /// </summary>
        /// <param name="sender">ListBox control.</param>
        /// <param name="e">Event arguments.</param>
        private void TerritoryFeaturedProductionsListManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            //If this list box manipulation is not triggered from thumbnail need to show production details when item is tapped
            this.territoryFeaturedProductionsThumbnailSelected =
                e.OriginalSource is Image ||
                e.OriginalSource as System.Windows.Shapes.Rectangle != null;
        }

        /// <summary>
        /// Event handler to handle selecting a provider from providers list box.
        /// </summary>
        /// <param name="sender">ListBox control.</param>
        /// <param name="e">Event arguments.</param>
        private void ProvidersListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                ProviderEntity selectedProvider = lb.SelectedItem as ProviderEntity;

                if (selectedProvider != null)
                {
                    // The selection is cleared even when the item is not a provider, so the list
                    // never stays highlighted.
                    ProviderPage.OpenProviderPage(selectedProvider);
                }

                lb.SelectedIndex = -1;
            }
        }

        #endregion

        #region Application bar handling

        /// <summary>
        /// Sets the application bar visible based on the state of the current panorama item.
        /// </summary>
        protected override void DialogModelHideDialogCalled()
        {
            // After a dialog closes, the bar visibility is recalculated for the current panorama
            // item.
            SetApplicationBarVisibility();
        }

        /// <summary>
        /// Handler for panorama selection changed event.
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event arguments</param>
        private void MainPanoramaSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetApplicationBarVisibility();
        }

        /// <summary>
        /// Sets application bar visibility based on current panorama items browsed.
        /// </summary>
        private void SetApplicationBarVisibility()
        {
            // The application bar, which holds search, is shown only on the featured and providers
            // panorama items and hidden on the menu and history items.
            ApplicationBar.IsVisible = (MainPanorama.SelectedItem == TerritoryFeaturedProductionsPanoramaItem ||
                MainPanorama.SelectedItem == ProvidersPanoramaItem);
        }

        #endregion

        #region Navigation event handlers

        /// <summary>
        /// Handles navigation to this page and sets the default panorama item after returning from a production page.
        /// </summary>
        /// <param name="e">Navigation event arguments</param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Only a new page instance needs its panorama position restored; an instance kept in
            // memory still shows the item the user left.
            if (NewInstance)
            {
                //No state means after cold start
                MainPanorama.DefaultItem = State.Count > 0 ?
                    MainPanorama.Items[SelectedIndex] :                             //User has been browsed MainPage -> Open selected tab on MainPage when user opens MainPage
                    !ViewModel.FirstWatchedProductionHistoryItemAvailable ?         //Go to territory featured page if no history items to show, otherwise show history items
                        TerritoryFeaturedProductionsPanoramaItem :
                        LastWatchedPanoramaItem;

                //Set proper visibility for application bar for current main panorama item opened
                ApplicationBar.IsVisible = (MainPanorama.DefaultItem == TerritoryFeaturedProductionsPanoramaItem ||
                    MainPanorama.DefaultItem == ProvidersPanoramaItem);
            }
        }

        /// <summary>
        /// Overrides the OnNavigatedFrom method to set SelectedIndex to correspond to the panorama
        /// item currently being displayed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The shown panorama index is saved before the base handler runs, so that it is
            // present for the OnNavigatedTo restore that uses State.
            SelectedIndex = MainPanorama.SelectedIndex;
            base.OnNavigatedFrom(e);
        }

        #endregion        
    }
}
