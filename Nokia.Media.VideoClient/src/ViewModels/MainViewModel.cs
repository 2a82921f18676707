/*
 * Backs the main page by requesting featured productions and pages of providers from an API
 * client, and by showing up to three items from a watched-production history. The constructor
 * subscribes to provider-list events and history change events, and Dispose removes the same
 * handlers, so the two must stay in step. LoadViewData starts the featured-productions request and
 * the first provider page. Results come back through callbacks that clear the matching loading
 * flag and set an error message. CheckOptionalUpdate compares an offered version stored in
 * isolated storage with the running version to decide whether to show the update prompt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.Utils;
using Nokia.Media.Video.Versioning;
using Nokia.Media.Video.Versioning.Mixins;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Models.PaginatedLists;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels.Commands;

namespace Nokia.Media.VideoClient.ViewModels
{
    public class MainViewModel : ViewModelBase, IMarketplaceMixin
    {
        /// <summary>
        /// Each of these constants is a property name passed to NotifyPropertyChanged, so it must
        /// match its property's name exactly or bindings will not refresh.
        /// </summary>
        public const string TerritoryFeaturedProductionsName = "TerritoryFeaturedProductions";
        public const string ProvidersErrorMessageName = "ProvidersErrorMessage";
        public const string TerritoryFeaturedProductionsErrorMessageName = "TerritoryFeaturedProductionsErrorMessage";
        public const string OptionalUpdateAvailableCommandName = "OptionalUpdateAvailableCommand";
        public const string OptionalUpdateAvailableName = "OptionalUpdateAvailable";
        public const string FirstWatchedProductionHistoryItemAvailableName = "FirstWatchedProductionHistoryItemAvailable";
        public const string FirstWatchedProductionHistoryItemName = "FirstWatchedProductionHistoryItem";
        public const string SecondWatchedProductionHistoryItemAvailableName = "SecondWatchedProductionHistoryItemAvailable";
        public const string SecondWatchedProductionHistoryItemName = "SecondWatchedProductionHistoryItem";
        public const string ThirdWatchedProductionHistoryItemAvailableName = "ThirdWatchedProductionHistoryItemAvailable";
        public const string ThirdWatchedProductionHistoryItemName = "ThirdWatchedProductionHistoryItem";
        public const string MoreWatchedProductionHistoryItemsAvailableName = "MoreWatchedProductionHistoryItemsAvailable";
        /// <summary>
        /// This constant is also used as the resource key for the non-dimmed first-item style in
        /// FirstWatchedProductionHistoryItemTitleStyle.
        /// </summary>
        public const string FirstWatchedProductionHistoryItemTitleStyleName = "FirstWatchedProductionHistoryItemTitleStyle";
        public const string SecondWatchedProductionHistoryItemTitleStyleName = "SecondWatchedProductionHistoryItemTitleStyle";
        public const string ThirdWatchedProductionHistoryItemTitleStyleName = "ThirdWatchedProductionHistoryItemTitleStyle";
        public const string IsLoadingDataName = "IsLoadingData";
        public const string SettingsPageUriPath = "/Pages/SettingsPage.xaml";

        private IApiClient api;
        private IWatchedProductionHistory watchedProductionHistory;
        /// <summary>
        /// The running application version, which GetUpdateAvailable compares against the offered
        /// version.
        /// </summary>
        private Version version;

        private string providersErrorMessage = string.Empty;
        private string territoryFeaturedProductionsErrorMessage = string.Empty;
        private ObservableCollection<ProductionEntity> territoryFeaturedProductions;
        /// <summary>
        /// These three flags are combined by IsLoadingData. Only productionEntityLoading has its
        /// own setter, so the fetch methods and callbacks change the other two directly and raise
        /// IsLoadingData themselves.
        /// </summary>
        private bool territoryFeaturedProductionsPageLoading;
        private bool providersPageLoading;
        private bool productionEntityLoading;
        private DelegateCommand optionalUpdateAvailableCommand;
        private bool optionalUpdateAvailable;

        /// <summary>
        /// A paged list that is filled by ProvidersDataAvailable pushes from the API client. It is
        /// assigned only once, in the constructor.
        /// </summary>
        public PaginatedEntityList<ProviderEntity> Providers
        {
            get;
            private set;
        }

        public ObservableCollection<ProductionEntity> TerritoryFeaturedProductions
        {
            get { return this.territoryFeaturedProductions; }
            private set
            {
                // This is a reference comparison. Assigning a different collection raises the
                // change, but adding to or removing from the current collection does not pass
                // through here.
                if (value != this.territoryFeaturedProductions)
                {
                    this.territoryFeaturedProductions = value;
                    this.NotifyPropertyChanged(TerritoryFeaturedProductionsName);
                }
            }
        }

        public bool IsLoadingData
        {
            // This value is computed and has no backing field. Every place that changes one of the
            // three flags must raise IsLoadingDataName itself, or the indicator goes stale.
            get { return this.territoryFeaturedProductionsPageLoading || this.providersPageLoading || this.productionEntityLoading; }
        }

        public bool ProductionEntityLoading
        {
            get { return this.productionEntityLoading; }
            set
            {
                if (value != this.productionEntityLoading)
                {
                    this.productionEntityLoading = value;
                    // Only IsLoadingData is announced, because the combined flag is the value that
                    // this change affects.
                    this.NotifyPropertyChanged(IsLoadingDataName);
                }
            }
        }

        public string ProvidersErrorMessage
        {
            get
            {
                return this.providersErrorMessage;
            }

            private set
            {
                // The string comparison means that setting the same message again raises no
                // notification.
                if (this.providersErrorMessage != value)
                {
                    this.providersErrorMessage = value;
                    this.NotifyPropertyChanged(ProvidersErrorMessageName);
                }
            }
        }

        public string TerritoryFeaturedProductionsErrorMessage
        {
            get
            {
                return this.territoryFeaturedProductionsErrorMessage;
            }

            private set
            {
                if (this.territoryFeaturedProductionsErrorMessage != value)
                {
                    this.territoryFeaturedProductionsErrorMessage = value;
                    this.NotifyPropertyChanged(TerritoryFeaturedProductionsErrorMessageName);
                }
            }
        }

        public DelegateCommand OptionalUpdateAvailableCommand
        {
            get
            {
                return this.optionalUpdateAvailableCommand;
            }

            set
            {
                if (this.optionalUpdateAvailableCommand != value)
                {
                    this.optionalUpdateAvailableCommand = value;
                    this.NotifyPropertyChanged(OptionalUpdateAvailableCommandName);
                }
            }
        }

        public bool OptionalUpdateAvailable
        {
            get
            {
                return this.optionalUpdateAvailable;
            }

            set
            {
                if (this.optionalUpdateAvailable != value)
                {
                    this.optionalUpdateAvailable = value;
                    this.NotifyPropertyChanged(OptionalUpdateAvailableName);
                }
            }
        }

        public bool FirstWatchedProductionHistoryItemAvailable
        {
            // Each availability flag checks a count threshold. For example, with a Count of 2,
            // First and Second are true while Third and More are false. A null history makes all
            // four false.
            get { return this.watchedProductionHistory != null && this.watchedProductionHistory.Count > 0; }
        }

        public bool SecondWatchedProductionHistoryItemAvailable
        {
            get { return this.watchedProductionHistory != null && this.watchedProductionHistory.Count > 1; }
        }

        public bool ThirdWatchedProductionHistoryItemAvailable
        {
            get { return this.watchedProductionHistory != null && this.watchedProductionHistory.Count > 2; }
        }

        public bool MoreWatchedProductionHistoryItemsAvailable
        {
            // This is true only when the history holds more items than the three fixed slots can
            // show.
            get { return this.watchedProductionHistory != null && this.watchedProductionHistory.Count > 3; }
        }

        public WatchedProductionEntity FirstWatchedProductionHistoryItem
        {
            get
            {
                // Returning null when the item is missing keeps the index on the next line within
                // Count.
                if (!this.FirstWatchedProductionHistoryItemAvailable)
                {
                    return null;
                }

                return this.watchedProductionHistory[0];
            }
        }

        public WatchedProductionEntity SecondWatchedProductionHistoryItem
        {
            get
            {
                if (!this.SecondWatchedProductionHistoryItemAvailable)
                {
                    return null;
                }

                return this.watchedProductionHistory[1];
            }
        }

        public WatchedProductionEntity ThirdWatchedProductionHistoryItem
        {
            get
            {
                if (!this.ThirdWatchedProductionHistoryItemAvailable)
                {
                    return null;
                }

                return this.watchedProductionHistory[2];
            }
        }

        public Style FirstWatchedProductionHistoryItemTitleStyle
        {
            get
            {
                // The first slot has its own pair of styles, while the second and third slots
                // share a pair. An item that is expired gets the dimmed style. The "as Style" cast
                // yields null if the resource is missing or is not a Style.
                return this.FirstWatchedProductionHistoryItem != null && this.FirstWatchedProductionHistoryItem.IsExpired
                           ? Application.Current.Resources["DimmedFirstWatchedProductionHistoryItemTitleStyle"] as Style
                           : Application.Current.Resources[FirstWatchedProductionHistoryItemTitleStyleName] as Style;
            }
        }

        public Style SecondWatchedProductionHistoryItemTitleStyle
        {
            get
            {
                return this.SecondWatchedProductionHistoryItem != null && this.SecondWatchedProductionHistoryItem.IsExpired
                           ? Application.Current.Resources["DimmedSecondAndThirdWatchedProductionHistoryItemTitleStyle"] as Style
                           : Application.Current.Resources["SecondAndThirdWatchedProductionHistoryItemTitleStyle"] as Style;
            }
        }

        public Style ThirdWatchedProductionHistoryItemTitleStyle
        {
            get
            {
                return this.ThirdWatchedProductionHistoryItem != null && this.ThirdWatchedProductionHistoryItem.IsExpired
                           ? Application.Current.Resources["DimmedSecondAndThirdWatchedProductionHistoryItemTitleStyle"] as Style
                           : Application.Current.Resources["SecondAndThirdWatchedProductionHistoryItemTitleStyle"] as Style;
            }
        }

        public Uri SettingsPageUri
        {
            // A new relative Uri is built on each read.
            get { return new Uri(SettingsPageUriPath, UriKind.RelativeOrAbsolute); }
        }

        public IIsolatedStorageManager IsolatedStorageManager
        {
            get;
            private set;
        }

        public IMarketplaceLauncher MarketplaceLauncher
        {
            get;
            set;
        }

        /// <summary>
        /// The history may be null. Every history property and the event wiring below check for
        /// null, so the page still works without one.
        /// </summary>
        public MainViewModel(
            IApiClient api,
            IWatchedProductionHistory watchedProductionHistory,
            Version appVersion,
            IIsolatedStorageManager isoStoreManager,
            IMarketplaceLauncher marketplaceLauncher)
        {
            this.api = api;
            this.watchedProductionHistory = watchedProductionHistory;
            this.version = appVersion;
            this.IsolatedStorageManager = isoStoreManager;
            this.MarketplaceLauncher = marketplaceLauncher;

            this.TerritoryFeaturedProductions = new ObservableCollection<ProductionEntity>();
            // The page size comes from the application settings.
            this.Providers = new PaginatedEntityList<ProviderEntity>(App.Settings.ProviderVirtualisedListPageSize, 3);
            
            this.Providers.ListExhausted += this.OnProviderListExhausted;
            this.Providers.ListUpdated += this.OnProviderListUpdated;
            // Provider pages are pushed straight into Providers rather than through a callback.
            // The path is FetchProvidersPage, then ProvidersDataAvailable, then
            // Providers.ReceivePageData, then ListUpdated, then OnProviderListUpdated.
            api.ProvidersDataAvailable += this.Providers.ReceivePageData;

            if (watchedProductionHistory != null)
            {
                watchedProductionHistory.PropertyChanged += this.OnWatchedProductionHistoryPropertyChanged;
                watchedProductionHistory.CollectionChanged += this.OnWatchedProductionHistoryCollectionChanged;
            }

            // The command ignores its parameter and only calls OpenMarketplace.
            this.OptionalUpdateAvailableCommand = new DelegateCommand((x) =>
                {
                    this.OpenMarketplace();
                });
        }

        /// <summary>
        /// This removes exactly the handlers that the constructor added. Without it, the API client
        /// and the history keep delegates pointing at this instance, and their events keep reaching
        /// it.
        /// </summary>
        public override void Dispose()
        {
            this.Providers.ListExhausted -= this.OnProviderListExhausted;
            this.Providers.ListUpdated -= this.OnProviderListUpdated;
            this.api.ProvidersDataAvailable -= this.Providers.ReceivePageData;

            if (this.watchedProductionHistory != null)
            {
                this.watchedProductionHistory.PropertyChanged -= this.OnWatchedProductionHistoryPropertyChanged;
                this.watchedProductionHistory.CollectionChanged -= this.OnWatchedProductionHistoryCollectionChanged;
            }
        }

        /// <summary>
        /// This reads the stored settings and sets OptionalUpdateAvailable, which in turn notifies
        /// the update prompt binding.
        /// </summary>
        public void CheckOptionalUpdate()
        {
            OptionalUpdateSettings optionalUpdateSettings = null;
            // The return value is ignored; a missing setting leaves the value null, which
            // GetUpdateAvailable treats as no update.
            this.IsolatedStorageManager.TryReadSettings("OptionalUpdateSetting", ref optionalUpdateSettings);
            this.OptionalUpdateAvailable = this.GetUpdateAvailable(optionalUpdateSettings);
        }

        private bool GetUpdateAvailable(OptionalUpdateSettings optionalUpdateSettings)
        {
            if (optionalUpdateSettings == null)
            {
                return false;
            }

            var offeredVersion = new Version(optionalUpdateSettings.Version);

            return offeredVersion > this.version;
        }

        /// <summary>
        /// Both requests are started without waiting. Each clears its own loading flag when its
        /// result arrives.
        /// </summary>
        public void LoadViewData()
        {
            this.FetchTerritoryFeaturedProductions();
            // The first provider page is index 0, using the page size that Providers was built
            // with. Later pages are requested through ListExhausted.
            this.FetchProvidersPage(0, this.Providers.PageSize);
        }

        public void FetchTerritoryFeaturedProductions()
        {
            // The result is delivered to OnTerritoryFeaturedProductionsDataAvailable. The loading
            // flag is raised so that IsLoadingData turns true until that callback runs.
            this.api.GetTerritoryFeaturedProductions(this.OnTerritoryFeaturedProductionsDataAvailable);
            this.territoryFeaturedProductionsPageLoading = true;
            this.NotifyPropertyChanged(IsLoadingDataName);
        }

        public void FetchProvidersPage(int pageIndex, int pageSize)
        {
            // GetProviders takes no callback. Its data arrives through the ProvidersDataAvailable
            // subscription, and the providers loading flag is cleared in OnProviderListUpdated.
            this.api.GetProviders(pageIndex, pageSize);
            this.providersPageLoading = true;
            this.NotifyPropertyChanged(IsLoadingDataName);
        }

        /// <summary>
        /// This re-raises the item and style notifications without any change to the collection, so
        /// the bindings pick up changes inside existing items, such as an item becoming expired.
        /// </summary>
        public void RefreshHistoryItems()
        {
            this.NotifyPropertyChanged(FirstWatchedProductionHistoryItemName);
            this.NotifyPropertyChanged(FirstWatchedProductionHistoryItemTitleStyleName);
            this.NotifyPropertyChanged(SecondWatchedProductionHistoryItemName);
            this.NotifyPropertyChanged(SecondWatchedProductionHistoryItemTitleStyleName);
            this.NotifyPropertyChanged(ThirdWatchedProductionHistoryItemName);
            this.NotifyPropertyChanged(ThirdWatchedProductionHistoryItemTitleStyleName);
        }

        /// <summary>
        /// The loading flag is cleared before the response is examined, so it is cleared on
        /// success, on empty content and on error alike.
        /// </summary>
        private void OnTerritoryFeaturedProductionsDataAvailable(EntityList<ProductionList> response, Exception error = null)
        {
            this.territoryFeaturedProductionsPageLoading = false;
            this.NotifyPropertyChanged(IsLoadingDataName);

            if (error == null)
            {
                if (response != null && response.Entities != null && response.Entities.Count > 0)
                {
                    foreach (var entityList in response.Entities)
                    {
                        // The first list whose provider has a null or empty EntityId and at least
                        // one production is used. For example, given a list for provider "a"
                        // followed by a list with an empty id and 5 productions, the second list
                        // is shown.
                        if (string.IsNullOrEmpty(entityList.ProductionListProvider.EntityId) && entityList.Productions.Count > 0)
                        {
                            this.TerritoryFeaturedProductions = entityList.Productions;
                            // Returning here skips the no-content message below, so that message
                            // is set only when no list qualifies.
                            return;
                        }
                    }
                }

                // This is reached when the response is null, has no lists, or no list meets the
                // test above. Any previously shown productions are kept.
                this.TerritoryFeaturedProductionsErrorMessage = ClientResources.GeneralNoContentErrorLabel;
            }
            else
            {
                // A failed request shows the connection dialog and also sets the inline
                // fetching-error label.
                this.DisplayGeneralConnectionErrorDialog(error);
                this.TerritoryFeaturedProductionsErrorMessage = ClientResources.GeneralFetchingErrorLabel;
            }
        }

        private void OnProviderListExhausted(object sender, PaginatedEntityList<ProviderEntity>.ListExhaustedEventArgs args)
        {
            // The requested page and size come from the list's own event, so paging decisions stay
            // inside PaginatedEntityList.
            this.FetchProvidersPage(args.Page, args.Size);
        }

        private void OnProviderListUpdated(object sender, PaginatedEntityList<ProviderEntity>.ListUpdatedEventArgs args)
        {
            this.providersPageLoading = false;
            this.NotifyPropertyChanged(IsLoadingDataName);

            // On a failure, the inline error is shown only when nothing has loaded yet. For
            // example, if 20 providers are already listed and a later page fails, the message
            // stays empty and the loaded items remain visible.
            if (args.UpdateException != null)
            {
                this.DisplayGeneralConnectionErrorDialog(args.UpdateException);
                this.ProvidersErrorMessage = this.Providers.Count == 0 ? ClientResources.GeneralFetchingErrorLabel : string.Empty;
            }
            else
            {
                // On success, the no-content label is shown only when args.NewCount is zero.
                // Otherwise any earlier message is cleared.
                this.ProvidersErrorMessage = args.NewCount == 0 ? ClientResources.GeneralNoContentErrorLabel : string.Empty;
            }
        }

        private void OnWatchedProductionHistoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Count changes affect the four availability flags. Other property names from the
            // history are ignored.
            if (e.PropertyName == "Count")
            {
                this.NotifyPropertyChanged(FirstWatchedProductionHistoryItemAvailableName);
                this.NotifyPropertyChanged(SecondWatchedProductionHistoryItemAvailableName);
                this.NotifyPropertyChanged(ThirdWatchedProductionHistoryItemAvailableName);
                this.NotifyPropertyChanged(MoreWatchedProductionHistoryItemsAvailableName);
            }
        }

        private void OnWatchedProductionHistoryCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the collection re-raises all three item slots and their styles,
            // because an insert or a removal can shift every index.
            this.NotifyPropertyChanged(FirstWatchedProductionHistoryItemName);
            this.NotifyPropertyChanged(SecondWatchedProductionHistoryItemName);
            this.NotifyPropertyChanged(ThirdWatchedProductionHistoryItemName);
            this.NotifyPropertyChanged(FirstWatchedProductionHistoryItemTitleStyleName);
            this.NotifyPropertyChanged(SecondWatchedProductionHistoryItemTitleStyleName);
            this.NotifyPropertyChanged(ThirdWatchedProductionHistoryItemTitleStyleName);
        }

        /// <summary>
        /// Nothing is saved or restored across navigation, so this view model keeps no page state
        /// of its own.
        /// </summary>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
        }

        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
        }
    }
}
