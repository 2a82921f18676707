/*
 * Shows one video provider in a pivot page whose category and channel pivot items appear only when
 * the view model reports more than one of each. The constructor removes both items and subscribes
 * one-shot handlers that put them back before the all-shows item. OpenProviderPage stores the
 * provider through ProviderViewModel and navigates by URI. On navigation to a new instance, the
 * page either loads fresh data or, when saved page state exists, restores the pivot items,
 * selected pivot index and all-series scroll offset, then loads tombstoned data. OnNavigatedFrom
 * saves that state, and the list handlers send taps to the player, production, series or sub
 * pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Extensions;
using System.Collections.Generic;

// to resolve an issue with having same name as the namespace
using VideoClient = Nokia.Media.VideoClient;

// Aliases
using Localization = Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.Pages
{
    public partial class ProviderPage : PhonePageBase
    {
         
        #region Declarations
        /// <summary>
        /// Keys into the page State dictionary, written in OnNavigatedFrom and read back in
        /// OnNavigatedTo when a new page instance is restored.
        /// </summary>
        private const string ProviderCategoriesAvailableKey = @"ProviderCategoriesAvailable";
        private const string ProviderChannelsAvailableKey = @"ProviderChannelsAvailable";
        private const string AllSeriesLongListVerticalScrollOffsetKey = @"AllSeriesLongListVerticalScrollOffset";

        // Category and Channel page names passed to the sub page data helpers
        public const string CategoryPage = "Category Page";
        /// <summary>
        /// Passed as the page name to the channel and category data helpers when a sub page is
        /// opened from this page.
        /// </summary>
        public const string ChannelPage = "Channel Page";

        // Private static variables
        private const string PageUri = @"/Pages/ProviderPage.xaml";

        private ProviderViewModel viewModel;
        /// <summary>
        /// The setter points BaseViewModel, the field and DataContext at the same instance, so
        /// bindings and the base page always use the current view model; assigning only the field
        /// would leave them on the old one.
        /// </summary>
        private ProviderViewModel ViewModel 
        {
            get { return viewModel; }
            set 
            {
                BaseViewModel = value; 
                viewModel = value; 
                DataContext = value; 
            } 
        }

        /// <summary>
        /// Set by the manipulation handler when a touch begins and read by the productions
        /// selection handler to choose between playing a production and opening its details.
        /// </summary>
        private bool providerProductionThumbnailSelected;

        #endregion Declarations

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public ProviderPage()
        {
            InitializeComponent();

            ViewModel = new ProviderViewModel(App.ApiClient);
            DataContext = ViewModel;

            // Providers may not have categories or channels available yet, so those pivot items are removed
            // from the pivot and placed back when the ProviderCategoriesLoaded and ProviderChannelsLoaded events fire.
            ProviderPivotControl.Items.Remove(ProviderCategoriesPivotItem);
            ProviderPivotControl.Items.Remove(ProviderChannelsPivotItem);

            // Each handler unsubscribes itself on its first call, so a pivot item is inserted at
            // most once for each page instance.
            ViewModel.ProviderCategoriesLoaded += new CategoriesLoaded(OnProviderCategoriesLoaded);
            ViewModel.ProviderChannelsLoaded += new ChannelsLoaded(OnProviderChannelsLoaded);

            // The dialog is created here and added as a child of LayoutRoot so that it is part of
            // the page's visual tree.
            MessageDialog = new MessageDialog();
            LayoutRoot.Children.Add(MessageDialog);

            // Builds the application bar through the base page and then adds a search button to
            // it.
            ConstructSearchApplicationBar();
        }

        #endregion Constructor

        #region Event Handlers
        /// <summary>
        /// Reinserts the categories pivot item only when there are two or more categories; a null
        /// list, or a count of zero or one, leaves it hidden. For example, with 3 categories and
        /// the channels item already present, categories go before channels, giving categories,
        /// channels, all shows; without channels they go before all shows.
        /// </summary>
        private void OnProviderCategoriesLoaded()
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // subscription made in the constructor.
            ViewModel.ProviderCategoriesLoaded -= new CategoriesLoaded(OnProviderCategoriesLoaded);

            // the ProviderCategories list may still be null
            if (ViewModel.ProviderCategories != null)
            {
                Logger.WriteToLogger(@"ProviderPage -> ProviderCategories Count: " + ViewModel.ProviderCategories.Count);

                if (ViewModel.ProviderCategories.Count > 1)
                {
                    // if channels header (pivot item exists) then place the category header before channel header, if no channels then place before shows header
                    if (ProviderPivotControl.Items.Contains(ProviderChannelsPivotItem))
                    {
                        ProviderPivotControl.PlaceItemBefore(ProviderCategoriesPivotItem, ProviderChannelsPivotItem);
                        Logger.WriteToLogger(@"ProviderPage -> ProviderCategories Insert beofore Channels pivot item.");
                    }
                    else
                    {
                        ProviderPivotControl.PlaceItemBefore(ProviderCategoriesPivotItem, ProviderAllShowsPivotItem);
                        Logger.WriteToLogger(@"ProviderPage -> ProviderCategories Add into PivotControl");
                    }
                }
            }
        }

        /// <summary>
        /// Provider Channels event
        /// </summary>
        private void OnProviderChannelsLoaded()
        {
            // Unsubscribes first so that the channels item is inserted at most once, even if the
            // event fires again.
            ViewModel.ProviderChannelsLoaded -= new ChannelsLoaded(OnProviderChannelsLoaded);

            // the ProviderChannels list may still be null
            if (ViewModel.ProviderChannels != null)
            {
                Logger.WriteToLogger(@"ProviderPage -> ProviderChannels Count: " + ViewModel.ProviderChannels.Count);

                // A single channel does not justify its own pivot item: 1 channel keeps the item
                // hidden, while 2 or more insert it before the all-shows item.
                if (ViewModel.ProviderChannels.Count > 1)
                {
                    ProviderPivotControl.PlaceItemBefore(ProviderChannelsPivotItem, ProviderAllShowsPivotItem);
                    Logger.WriteToLogger(@"ProviderPage -> ProviderChannels Add into PivotControl");
                }
            }
        }

        /// <summary>
        /// Passes false to the base builder, then appends a localized search button whose click
        /// opens the search page.
        /// </summary>
        private void ConstructSearchApplicationBar()
        {
            ConstructApplicationBar(false);

            // localized strings app bar 
            ApplicationBarIconButton searchIconApplicationBarButton = new ApplicationBarIconButton(new Uri("/Images/Icons/appbar.feature.search.rest.png", UriKind.Relative));
            searchIconApplicationBarButton.Text = Localization.ClientResources.MainPageAppBarSearchLabel;
            searchIconApplicationBarButton.Click += SearchButtonClick;
            ApplicationBar.Buttons.Add(searchIconApplicationBarButton);
        }

        /// <summary>
        /// Scopes the search to the current provider by passing its entity id and name.
        /// </summary>
        private void SearchButtonClick(object sender, EventArgs e)
        {
            // Open the search page for the current Provider.
            SearchPage.OpenSearchPage(viewModel.Provider.EntityId, viewModel.Provider.Name);
        }

        #endregion Event Handlers
 
        #region Page navigation

        /// <summary>
        /// Throws for a null provider, logs, stores the entity through the view model helper, and
        /// checks that RootVisual is a phone frame before navigating to the page URI. The reference
        /// is passed by ref, so the helper may replace the caller's provider variable.
        /// </summary>
        internal static void OpenProviderPage(ProviderEntity provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider"); 
            }

            Logger.WriteToLogger("ProviderPage -> OpenProviderPage: navigating into page, provider id: " + provider.EntityId + " name: " + provider.Name);

            // Store a replicated reference of one entity to avoid providers story issues
            ProviderViewModel.CreateReferenceToProviderEntity(ref provider);

            // The as-cast gives null both when RootVisual is unset and when it is not a
            // PhoneApplicationFrame, so either case throws before any navigation happens.
            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (rootFrame == null)
            {
                throw new NullReferenceException("ProviderPage -> OpenProviderPage: RootVisual is null");
            }
            PhonePageBase.OpenPage(PageUri);
        }

        /// <summary>
        /// Opens a tapped production only if it is a ProductionEntity that has not expired. A tap
        /// that began on the thumbnail plays it, and any other tap opens its details. The selection
        /// is then cleared whether or not anything was opened, so the same item can be tapped
        /// again.
        /// </summary>
        private void ProviderProductionsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb == null)
            {
                throw new NullReferenceException("ProviderPage -> ProviderProductions Selected ListBox null");
            }

            // Setting SelectedIndex to -1 below raises SelectionChanged again; this check makes
            // that second call do nothing.
            if (lb.SelectedIndex != -1)
            {
                ProductionEntity selected = lb.SelectedItem as ProductionEntity;
                if (selected != null && !selected.IsExpired)
                {
                    if (providerProductionThumbnailSelected)
                    {
                        Logger.WriteToLogger("ProviderPage -> ProviderProductions selected for playing: " + selected.EntityId + ", " + selected.Name);
                        // Tags the analytics source screen before the player opens, so the
                        // playback is attributed to the latest list.
                        GetAnalytics().MediaOpenSourceScreen = "providerLatestScreen";
                        VideoPlayerPageBase.OpenPlayerPage(selected, ViewModel);
                    }
                    else
                    {
                        Logger.WriteToLogger("ProviderPage -> ProviderProductions selected for details: " + selected.EntityId + ", " + selected.Name);
                        ProductionPage.OpenProductionPage(selected, false);
                    }                    
                }
                lb.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Provider Channel list item selection event handler
        /// </summary>
        protected void ChannelListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb == null)
            {
                throw new NullReferenceException("Selected ProviderChannelProductions list box is null");
            }
            if (lb.SelectedIndex != -1)
            {
                ChannelEntity chan = lb.SelectedItem as ChannelEntity;
                if (chan != null)
                {
                    Logger.WriteToLogger(string.Format("ProviderPage ProviderChannel item -> Selected for details: {0}, {1}", chan.EntityId, chan.Name));
                    ProviderSubPage.OpenPage(chan, new ChannelProductionsDataHelper(ViewModel.Provider, chan, ChannelPage));
                }
                lb.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Records whether the touch began on the thumbnail; checking the element where the press
        /// started avoids depending on where the finger is lifted.
        /// </summary>
        private void ProviderProductionsListManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // only thumbnail is located in Image or Rectangle control. It is said to be more reliable to check source from image or rectangle than check actual source in manipulation completed event because user can press in manipulation starting and come out of controls before releasing finger in manipulation completed event.
            if (e.OriginalSource is Image || e.OriginalSource is System.Windows.Shapes.Rectangle)
            {
                this.providerProductionThumbnailSelected = true;
            }
            else
            {
                this.providerProductionThumbnailSelected = false;
            }
        }

        /// <summary>
        /// Opens the provider's website in the phone browser only when a provider and a non-empty
        /// URL exist. The absolute Uri constructor throws for a relative or malformed URL.
        /// </summary>
        private void FeaturedProviderImageTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (viewModel.Provider != null && !string.IsNullOrEmpty(viewModel.Provider.WebsiteUrl))
            {
                Logger.WriteToLogger("ProviderPage -> ProviderImage tapped: WebBrowser, navigate to Provider website: " + viewModel.Provider.WebsiteUrl);
                var task = new Microsoft.Phone.Tasks.WebBrowserTask();
                task.Uri = new Uri(viewModel.Provider.WebsiteUrl, UriKind.Absolute);
                task.Show();
            }            
        }

        private void FeaturedProductionThumbnailTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Plays the featured production if one is set, and tags the analytics source as the
            // featured screen first.
            if (ViewModel.FeaturedProduction != null)
            {
                Logger.WriteToLogger("ProviderPage -> FeaturedProduction selected for playing: " + ViewModel.FeaturedProduction.EntityId + ", " + ViewModel.FeaturedProduction.Name);
                GetAnalytics().MediaOpenSourceScreen = "providerFeaturedScreen";

                // An empty ContentProtection value is treated as incomplete metadata: the full
                // entity is requested from the API client, and the player is started from the
                // callback rather than here.
                if (string.IsNullOrEmpty(ViewModel.FeaturedProduction.ProductionMedia.ContentProtection))
                {
                    Logger.WriteToLogger("ProviderPage FeaturedProduction -> Complete Production metadata missing, request full metadata for entityId: " + ViewModel.FeaturedProduction.EntityId);
                    App.ApiClient.GetProductionEntity(ViewModel.FeaturedProduction.EntityId, LaunchPlayerWithFetchedFeaturedProduction);
                }
                else
                {
                    VideoPlayerPageBase.OpenPlayerPage(ViewModel.FeaturedProduction, ViewModel);
                }
            }
        }

        /// <summary>
        /// Opens a sub page for the tapped category using a CategoryProductionsDataHelper and the
        /// CategoryPage name, then clears the selection. There is no -1 check, but after clearing
        /// SelectedItem is null, so the re-raised event opens nothing. A null sender is ignored
        /// instead of throwing.
        /// </summary>
        private void CategoryListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                FacetEntity selected = lb.SelectedItem as FacetEntity;
                if (selected != null)
                {
                    Logger.WriteToLogger("ProviderPage -> CategoryList selected for details: " + selected.EntityId + ", " + selected.Name);
                    ProviderSubPage.OpenPage(selected, new CategoryProductionsDataHelper(ViewModel.Provider, selected, CategoryPage));
                }
                lb.SelectedIndex = -1;
            }
        }
        #endregion Page navigation
        #region Overrides
        /// <summary>
        /// Restores or loads data only for a new page instance; a page kept in memory keeps its
        /// pivot items, selection and data as they were.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (this.NewInstance)
            {
                // A non-empty State dictionary means this page is being rebuilt from saved state,
                // so the saved values are applied instead of a fresh load.
                if (State.Count > 0)
                {
                    // check if ProviderCategoriesAvailable event may have been triggered
                    // while on another page resulting in ActiveCategories being updated and Pivot item enabled. When navigating back to this page
                    // again we want to enable the pivot header again.
                    if (State.ContainsKey(ProviderCategoriesAvailableKey) &&
                        (bool)State[ProviderCategoriesAvailableKey] == true)
                    {
                        // The saved flags record which pivot items were present when the user
                        // left, so the same items are reinserted here without waiting for the load
                        // events.
                        ProviderPivotControl.PlaceItemBefore(ProviderCategoriesPivotItem, ProviderAllShowsPivotItem);
                        Logger.WriteToLogger("ProviderPage -> ProviderCategories resuming from tombstoned state, displayig PivotItem");
                    }

                    // Restore Provider Channels
                    if (State.ContainsKey(ProviderChannelsAvailableKey) &&
                        (bool)State[ProviderChannelsAvailableKey] == true)
                    {
                        ProviderPivotControl.PlaceItemBefore(ProviderChannelsPivotItem, ProviderAllShowsPivotItem);
                        Logger.WriteToLogger("ProviderPage -> ProviderChannels resuming from tombstoned state, displayig PivotItem");
                    }

                    // Restore: the current page selected pivot item, The value must be set after ProviderCategoriesPivotHeader is added to the PivotControl,
                    // otherwise index will be out of range and exception is thrown.
                    ProviderPivotControl.SelectedIndex = SelectedIndex;

                    // The offset is applied once the list has finished loading, because setting it
                    // on an empty list would have no rows to scroll.
                    if (State.ContainsKey(AllSeriesLongListVerticalScrollOffsetKey))
                    {
                        double verticalScrollOffset = (double)State[AllSeriesLongListVerticalScrollOffsetKey];
                        LongListSelectorViewUtils.SetLongListSelectorVerticalScrollOffsetOnLoadComplete(ProviderAllSeriesList, verticalScrollOffset);
                    }
                    
                    // Tombstoned data is loaded after the pivot items and selection are restored,
                    // so the restored layout is in place when the data arrives.
                    ViewModel.LoadTombstonedViewData();
                }
                else
                {
                    // With no saved state, this is a first visit and the view model fetches its
                    // data normally.
                    ViewModel.LoadViewData();
                }
            }
        }

        /// <summary>
        /// Saves the selected pivot index, whether each optional pivot item is present, and the
        /// all-series scroll offset, then calls the base method.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            SelectedIndex = ProviderPivotControl.SelectedIndex;

            // Presence in the pivot is saved, not list counts, so a restore shows exactly the
            // items that were visible when the user left.
            State[ProviderCategoriesAvailableKey] = ProviderPivotControl.Items.Contains(ProviderCategoriesPivotItem);
            State[ProviderChannelsAvailableKey] = ProviderPivotControl.Items.Contains(ProviderChannelsPivotItem);
            State[AllSeriesLongListVerticalScrollOffsetKey] = ProviderAllSeriesList.GetVerticalScrollOffset();

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Series All list item selection event handler
        /// </summary>
        private void ProviderAllSeriesListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Opens the series page for a tapped series, then clears the selection. Setting
            // SelectedItem to null re-raises the event with a null item, and that second call
            // opens nothing.
            LongListSelector selector = sender as LongListSelector;
            if (selector == null)
            {
                throw new NullReferenceException("ProviderPage -> All series listbox is null");
            }
            SeriesEntity selectedSeries = selector.SelectedItem as SeriesEntity;
            if (selectedSeries != null)
            {
                Logger.WriteToLogger("ProviderPage -> Opening series page: " + selectedSeries.EntityId + ", " + selectedSeries.Name);
                SeriesPage.OpenSeriesPage(selectedSeries, true);
            }
            selector.SelectedItem = null;
        }
        #endregion Overrides
    }
}
