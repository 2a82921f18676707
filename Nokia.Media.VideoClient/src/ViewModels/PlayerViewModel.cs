using System;
using System.Collections.Generic;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// Contains view data for Player
    /// </summary>
    public class PlayerViewModel : ViewModelBase
    {
        /// <summary>
        /// View model for the player screen; provider logo state is held statically so it can be
        /// fetched before the player view model exists.
        /// </summary>
        public const string PausedStateKey = "PausedState";
        public const string PlayingProductionName = "PlayingProduction";

        public delegate void ProviderLogoReadyDelegate();
        /// <summary>
        /// Static event: handlers stay subscribed across player instances until they remove
        /// themselves.
        /// </summary>
        public static event ProviderLogoReadyDelegate ProviderLogoReady;

        private IWatchedProductionHistory watchedProductionHistory;
        private NegotiatedWatchedProductionEntity playingProduction;
        private MediaHubAccess mediaHubAccess;
        private static IApiClient playerApiClient;

        public NegotiatedWatchedProductionEntity PlayingProduction
        {
            get
            {
                return this.playingProduction;
            }

            private set
            {
                // Raises the change notice even when the same value is set again.
                this.playingProduction = value;
                this.NotifyPropertyChanged(PlayingProductionName);
            }
        }

        public static string ProviderLogoUri { get; set; }

        /// <summary>
        /// Triggers an async call to get the logo uri of the playing production's provider
        /// </summary>
        /// <param name="providerEntityId">ID of the production's provider</param>
        /// <param name="apiClient">IApiClient to be used to call getProviderEntity</param>
        public static void GetLogoUri(string providerEntityId, IApiClient apiClient)
        {
            // The client is kept statically because SetPlayingProduction later wraps productions
            // with it.
            playerApiClient = apiClient;
            playerApiClient.GetProviderEntity(providerEntityId, OnProviderEntityDataAvailable);
        }

        /// <summary>
        /// This method is for the special instance in which the movie is persisted via isolated storage.
        /// Once sufficient time has passed, a new fresh API client needs to be assigned to the static
        /// reference so that it may be used when persisted movies resume.
        /// </summary>
        /// <param name="apiClient">IApiClient to be assigned to the static holder.</param>
        public static void AssignApiClient(IApiClient apiClient)
        {
            playerApiClient = apiClient;
        }

        /// <summary>
        /// Callback for GetProviderEntity response when the provider is requested only by its ID.
        /// </summary>
        /// <param name="response">The received entity data.</param>
        /// <param name="error">An error if one exists.</param>
        public static void OnProviderEntityDataAvailable(ProviderEntity response, Exception error = null)
        {
            if (response != null && error == null)
            {
                // Only the small thumbnail is used; a response with no Thumbnails would throw
                // here.
                PlayerViewModel.ProviderLogoUri = response.Thumbnails.Small;
            }
            else
            {
                // An empty string, not null, marks a failed lookup, so ProviderLogoReady fires in
                // both cases.
                PlayerViewModel.ProviderLogoUri = string.Empty;
            }

            if (ProviderLogoReady != null)
            {
                ProviderLogoReady();
            }
        }

        public PlayerViewModel(CommonSettings commonSettings, IMediaHubContentClient mediaHubContentClient, IWatchedProductionHistory historyDb, WatchedProductionEntity product, MediaHubAccess hubAccess = null)
        {
            this.watchedProductionHistory = historyDb;
            // playerApiClient must be assigned through GetLogoUri or AssignApiClient before this,
            // otherwise the wrapper receives null.
            this.SetPlayingProduction(product);

            if (hubAccess != null)
            {
                this.mediaHubAccess = hubAccess;
            }
            else
            {
                this.mediaHubAccess = new MediaHubAccess(commonSettings, mediaHubContentClient);
            }
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Sets the playing production.
        /// Wraps a WatchedProductionEntity into a <see cref="NegotiatedWatchedProductionEntity"/>.
        /// </summary>
        /// <param name="productionToBePlayed">Production to be set as playing.</param>
        public void SetPlayingProduction(WatchedProductionEntity productionToBePlayed)
        {
            if (productionToBePlayed != null)
            {
                // When the production is already in history, the stored instance is wrapped
                // instead of the passed one, so its saved state is kept; matching uses the
                // history's Contains and IndexOf.
                if (this.watchedProductionHistory != null &&
                    this.watchedProductionHistory.Contains(productionToBePlayed))
                {
                    var indexOfPlayingProduction = this.watchedProductionHistory.IndexOf(productionToBePlayed);
                    this.PlayingProduction =
                        new NegotiatedWatchedProductionEntity(
                        playerApiClient,
                        this.watchedProductionHistory[indexOfPlayingProduction]);
                }
                else
                {
                    this.PlayingProduction = new NegotiatedWatchedProductionEntity(playerApiClient, productionToBePlayed);
                }
            }
            else
            {
                throw new ArgumentNullException("PlayerViewModel: SetPlayingProduction production is null");
            }

        }

        public void AddPlayingProductionToHistory()
        {
            // Copies the static logo URI, which may still be unset or empty if the logo lookup has
            // not completed.
            this.PlayingProduction.ProviderLogoUri = ProviderLogoUri;
            // Requires a history; this throws if the view model was built with a null history.
            this.watchedProductionHistory.Add(this.PlayingProduction);
        }

        public void AddProductionToMusicVideoHub()
        {
            this.mediaHubAccess.AddToMusicVideoHubHistory(this.PlayingProduction, ProviderLogoUri);
        }

        internal void RefreshPlayerUrl()
        {
            // Re-raising PlayingProduction lets bindings re-read the production, such as its
            // playback address, without replacing the object.
            this.NotifyPropertyChanged(PlayingProductionName);
        }

        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
        }

        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
        }
    }
}
