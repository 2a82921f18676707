/*
 * Abstract base for the player pages that holds the production to play in the static Production
 * property and builds a PlayerViewModel and a PlayerControl for it. It implements the shared
 * media-event, navigation and history handling that subclasses call through base. OpenPlayerPage
 * stores the production and asks the source view model to confirm cellular access, then requests
 * the provider logo; when the logo is ready, OnProviderLogoReady opens the smooth-streaming page
 * or the plain player page. The constructor reads Production, so Production must be set before
 * navigation creates the page. Entering the page disables idle detection and restores a production
 * kept in page State, and leaving it re-enables idle detection, stores the production in State and
 * records the play position in history.
 */
using System;
using System.Windows.Navigation;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    public abstract class VideoPlayerPageBase : PhonePageBase, IPlaybackTarget
    {
        /// <summary>
        /// Key for the production kept in page State on forward navigation, read back in
        /// OnNavigatedTo.
        /// </summary>
        private const string VideoPlayerPageBaseProductionKey = "VideoPlayerPageBaseProduction";

        /// <summary>
        /// Seconds to store as SecondsPlayed when leaving the page; set to null once the media
        /// ends.
        /// </summary>
        protected double? PlayerPositionToSaveToHistory { get; set; }
        /// <summary>
        /// Starts at -1 so the first comparison in AddProductionToHistory differs from any real
        /// position or null.
        /// </summary>
        protected double? LastSavedPlayerPositionSavedToHistory { get; set; }
        protected bool IsMediaOpened { get; set; }
        protected PlayerControl Controls { get; set; }
        protected bool NavigationModeIsBack { get; set; }
        private PlayerViewModel viewModel;
        /// <summary>
        /// The setter also assigns BaseViewModel and DataContext, so the base page and the bindings
        /// use the same model.
        /// </summary>
        protected PlayerViewModel ViewModel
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
        /// Static, so once PreparePlayerForNavigationFromZune sets it, back and error navigation
        /// open the main page instead of going back in the journal.
        /// </summary>
        public static bool StartedFromZune { get; set; }

        protected VideoPlayerPageBase()
        {
            // Without a production, an empty entity is used so the view model and controls are
            // never built from null; TransitionEffectEnd then goes back with an error because
            // Production is still null.
            var playingProduction = Production ?? new WatchedProductionEntity();
            ViewModel = new PlayerViewModel(App.Settings, App.MediaHubClient, App.WatchedProductionHistory, playingProduction, null);
            Controls = new PlayerControl(playingProduction, this);
            ViewModel.PlayingProduction.NegotiationFailed += OnNegotiationFailed;
            LastSavedPlayerPositionSavedToHistory = -1;
            IsMediaOpened = false;
        }

        void OnNegotiationFailed(object sender, EventArgs e)
        {
            // The log message reports this failure as a DRM negotiation failure.
            Logger.WriteToLogger(string.Format("DRM negotiation failed for product {0}", viewModel.PlayingProduction.Name));
            GoBackWithError();
        }

        private void TransitionEffectEnd(object sender, EventArgs e)
        {
            // This runs after the in-transition ends; a missing production, or media that is
            // unprotected and has no URL, leaves nothing to play.
            if(Production == null || (string.IsNullOrEmpty(Production.ProductionMedia.Url) && !Production.ProductionMedia.IsProtected))
            {
                GoBackWithError();
            }
        }

        private void OnUnobscured(object sender, EventArgs e)
        {
            // Raised when the frame is no longer covered, so the controls are shown again.
            Controls.ControlsVisibility = true;
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // A new delegate for the same static method removes the earlier subscription, which
            // stops a pending logo request from opening a player page after leaving.
            Nokia.Media.VideoClient.ViewModels.PlayerViewModel.ProviderLogoReady -= new Nokia.Media.VideoClient.ViewModels.PlayerViewModel.ProviderLogoReadyDelegate(OnProviderLogoReady);
            if (StartedFromZune)
                MainPage.OpenMainPage();
        }

        protected void AddProductionToHistory()
        {
            // Repeated saves are skipped: if 30 is stored and the position is 30 again, nothing is
            // added, but 45 adds an entry; a null position also differs from a stored number.
            if (LastSavedPlayerPositionSavedToHistory != PlayerPositionToSaveToHistory)
            {
                LastSavedPlayerPositionSavedToHistory = PlayerPositionToSaveToHistory;
                ViewModel.AddPlayingProductionToHistory();
            }
        }

        protected void GoBackWithError()
        {
            // The flag is set before navigating, so the error can be shown once the navigation is
            // done.
            ShowPlayerErrorOnNavigation = true;
            GoBack();
        }

        private void GoBack()
        {
            if (StartedFromZune)
                MainPage.OpenMainPage();
            else
                NavigationService.GoBack();
        }

        protected virtual void MediaOpened(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLogger("VideoPlayerPageBase MediaOpened");
            IsMediaOpened = true;
            GetAnalytics().LogMediaOpenedEvent(viewModel.PlayingProduction);
            ViewModel.AddProductionToMusicVideoHub();
            Controls.ControlsVisibility = true;
        }

        protected void SetProductionDuration(double duration)
        {
            // The control always gets the media's length, while the production's Duration is
            // filled only when it is null or not positive; for example, 0 becomes 183.4, but 200
            // is kept.
            Controls.ProductionDuration = duration;
            if (ViewModel.PlayingProduction.Duration > 0)
                return;
            ViewModel.PlayingProduction.Duration = duration;
        }
        
        protected virtual void MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logger.WriteToLogger("VideoPlayerPageBase MediaFailed: " + e.ErrorException);
            GoBackWithError();
        }

        protected virtual void MediaEnded(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLogger("VideoPlayerPageBase MediaEnded");
            GetAnalytics().LogMediaEndedEvent(viewModel.PlayingProduction);
            // Cleared so that the later OnNavigatedFrom stores null as SecondsPlayed rather than
            // the end position.
            PlayerPositionToSaveToHistory = null;
            GoBack();
        }

        protected void ManipulationStartedHandler(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            Logger.WriteToLogger("VideoPlayerPageBase ManipulationStartedHandler");
            // Each tap on the player toggles the controls.
            Controls.ControlsVisibility = !Controls.ControlsVisibility;
        }

        public static void OpenPlayerPage(Media.Video.MediaApi.Objects.ProductionEntity pe, ViewModelBase sourceViewModel)
        {
            var wpe = new WatchedProductionEntity(pe, 0);
            OpenPlayerPage(wpe, sourceViewModel);
        }

        protected static WatchedProductionEntity Production { get; set; }
        public abstract TimeSpan CurrentPosition { get; set; }
        public abstract Duration TotalDuration { get; }
        public abstract bool CanSeek { get; }
        public abstract bool SeekCompleted { get; set; }
        public abstract double NextPosition { get; set; }
        public abstract bool IsPlaying { set; }
        public static void OpenPlayerPage(WatchedProductionEntity wpe, ViewModelBase sourceViewModel)
        {
            Production = wpe;

            Action confirmCellularAccessDelegate = () =>
            {
                // The logo is requested only after cellular access is confirmed; the handler
                // removes itself when it runs.
                PlayerViewModel.ProviderLogoReady += new PlayerViewModel.ProviderLogoReadyDelegate(OnProviderLogoReady);
                PlayerViewModel.GetLogoUri(wpe.ProductionProvider.EntityId, App.ApiClient);
            };

            sourceViewModel.ConfirmCellularAccess(confirmCellularAccessDelegate, null);
        }

        private static void OnProviderLogoReady()
        {
            // It unsubscribes first, so a later logo event cannot open a second player page.
            PlayerViewModel.ProviderLogoReady -= new PlayerViewModel.ProviderLogoReadyDelegate(OnProviderLogoReady);
            if(Production.ProductionMedia.IsSmoothStreaming)
            {
                OpenPage("/Pages/SmoothPlayerPage.xaml");
            }
            else
            {
                OpenPage("/Pages/PlayerPage.xaml");
            }
        }

        /// <summary>
        /// This sets the logo URI directly and skips the cellular confirmation and the logo
        /// request; a null production marks an error to show on navigation.
        /// </summary>
        public static void PreparePlayerForNavigationFromZune(WatchedProductionEntity wpe, string providerLogoUri)
        {
            Production = wpe;
            PlayerViewModel.ProviderLogoUri = providerLogoUri;
            PlayerViewModel.AssignApiClient(App.ApiClient);
            StartedFromZune = true;
            if (Production == null)
                ShowPlayerErrorOnNavigation = true;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Keeps the screen from locking during playback.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            var application = System.Windows.Application.Current as App;
            if (application != null)
            {
                application.RootFrame.Unobscured += OnUnobscured;
            }

            // When the page was left forward, the production saved in State replaces the static
            // Production, so a returning page plays the same production.
            if (State.ContainsKey(VideoPlayerPageBaseProductionKey))
            {
                Production = State[VideoPlayerPageBaseProductionKey] as WatchedProductionEntity;

                if (Production != null)
                {
                    ViewModel.SetPlayingProduction(Production);

                    Controls.Production = Production.Name;
                    Controls.ProductionDuration = Production.Duration ?? 0;
                }
                // The controls are hidden whenever State holds the key, even if the stored
                // production is null.
                Controls.ControlsVisibility = false;
            }

            // The subclass MediaOpened reads this to choose between pausing and playing.
            NavigationModeIsBack = e.NavigationMode == NavigationMode.Back;

            // TransitionEffectEnd checks the production once the entry animation ends.
            TransitionService.GetNavigationInTransition(this).EndTransition += TransitionEffectEnd;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The screen may lock again once the player is left.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;

            var application = System.Windows.Application.Current as App;
            if (application != null)
            {
                application.RootFrame.Unobscured -= OnUnobscured;
            }
            TransitionService.GetNavigationInTransition(this).EndTransition -= TransitionEffectEnd;

            // Back navigation leaves the page for good, so the production is kept only for forward
            // navigation.
            if (e.NavigationMode != NavigationMode.Back)
            {
                State[VideoPlayerPageBaseProductionKey] = ViewModel.PlayingProduction;
            }

            // History is written only if media opened, with SecondsPlayed set just before
            // AddProductionToHistory runs.
            if (IsMediaOpened)
            {
                ViewModel.PlayingProduction.SecondsPlayed = PlayerPositionToSaveToHistory;
                AddProductionToHistory();
            }

            ViewModel.DialogService = null;

            base.OnNavigatedFrom(e);
        }
    }
}
