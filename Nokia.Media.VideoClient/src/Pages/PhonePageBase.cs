/*
 * Base for the app's pages, tying each page to a ViewModelBase. The view model's state is saved to
 * and restored from the page State dictionary, and its DialogService is wired to the page's
 * MessageDialog. The view model is disposed when the user backs out of the page. Subclasses must
 * set BaseViewModel in their constructor, because the navigation and back-key handlers read it and
 * its getter throws while unset. Showing a dialog hides the application bar, and hiding the dialog
 * brings the bar back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.InAppAnalytics;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    public class PhonePageBase : PhoneApplicationPage
    {
        protected const string PhonePageBaseSelectedIndexKey = "PhonePageBaseSelectedIndex";

        private static bool showPlayerErrorOnNavigation = false;

        private ViewModelBase baseViewModel;

        /// <summary>
        /// Backed by a static field, so it is shared by all pages. OnNavigatedTo clears it on the
        /// first back navigation that finds it set, so the player error is shown once.
        /// </summary>
        protected static bool ShowPlayerErrorOnNavigation
        {
            get { return showPlayerErrorOnNavigation; }
            set { showPlayerErrorOnNavigation = value; }
        }

        /// <summary>
        /// True from construction until the first Loaded. Since OnNavigatedTo runs before Loaded,
        /// saved state is restored only into a freshly built page, not into one that stayed in
        /// memory.
        /// </summary>
        protected bool NewInstance { get; set; }

        protected int SelectedIndex { get; set; }

        protected ViewModelBase BaseViewModel
        {
            // Readable only here; subclasses keep their own typed field, which is why their
            // setters write both. Reading it while unset throws.
            private get
            {
                if (baseViewModel == null)
                {
                    throw new NullReferenceException("The BaseViewModel in ViewModelBase is not set.");
                }

                return baseViewModel;
            }

            set
            {
                baseViewModel = value;
            }
        }

        public DialogService DialogService { get; private set; }

        protected MessageDialog MessageDialog { get; set; }
        
        public PhonePageBase()
        {
            DialogService = new DialogService();
            // The MessageDialog is passed to the DialogService at Loaded, not here, because
            // subclasses create it in their own constructors, which run after this one.
            Loaded += PhonePageBaseLoaded;

            NewInstance = true;
        }

        private void PhonePageBaseLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogService.MessageDialog = MessageDialog;

            Loaded -= PhonePageBaseLoaded;

            NewInstance = false;
        }

        /// <summary>
        /// Runs on each navigation to the page and is undone by ResetDialogService on leaving, so
        /// the show/hide handlers are attached once per visit. With no MessageDialog it does
        /// nothing.
        /// </summary>
        protected void InitializeDialogService()
        {
            if (MessageDialog != null)
            {
                MessageDialog.DialogModel.ShowDialogCalled += DialogModelShowDialogCalled;
                MessageDialog.DialogModel.HideDialogCalled += DialogModelHideDialogCalled;
                BaseViewModel.DialogService = DialogService;
                BaseViewModel.GeneralConnectionErrorDialogCount = 0;
            }
        }

        protected void ResetDialogService()
        {
            if (MessageDialog != null)
            {
                MessageDialog.DialogModel.ShowDialogCalled -= DialogModelShowDialogCalled;
                MessageDialog.DialogModel.HideDialogCalled -= DialogModelHideDialogCalled;
                BaseViewModel.DialogService = null;
            }
        }

        /// <summary>
        /// Replaces any existing bar with a new visible one whose menu is disabled; the forced dark
        /// colors come from application resources.
        /// </summary>
        protected void ConstructApplicationBar(bool isDarkThemeForced = false)
        {
            ApplicationBar = new ApplicationBar();

            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = false;

            // This needs to be modified when the app bar colors are modified. Otherwise, black app bar is shown when the app bar
            // is supposed to be opaque but not visible (using Opacity property).
            ApplicationBar.Opacity = 0.999;

            if (isDarkThemeForced)
            {
                ApplicationBar.BackgroundColor = (Color)System.Windows.Application.Current.Resources["DarkThemeBackgroundColor"];
                ApplicationBar.ForegroundColor = (Color)System.Windows.Application.Current.Resources["DarkThemeForegroundColor"];
            }
        }

        private void DialogModelShowDialogCalled()
        {
            if (ApplicationBar != null && ApplicationBar.IsVisible)
            {
                ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Virtual so pages can decide differently whether the bar returns when a dialog hides.
        /// </summary>
        protected virtual void DialogModelHideDialogCalled()
        {
            if (ApplicationBar != null && !ApplicationBar.IsVisible)
            {
                ApplicationBar.IsVisible = true;
            }
        }

        /// <summary>
        /// Callback for a production fetch. On success the fetched production opens in the player
        /// with this page's view model; on error the view model shows the player error.
        /// </summary>
        protected void LaunchPlayerWithFetchedFeaturedProduction(ProductionEntity production, Exception error = null)
        {
            if (error == null)
            {
                VideoPlayerPageBase.OpenPlayerPage(production, baseViewModel);
            }
            else
            {
                BaseViewModel.ShowPlayerErrorFromPreviousView();
            }
        }

        protected virtual TvvAnalytics GetAnalytics()
        {
            return App.TvvAnalyticsInstance;
        }
        
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            RestoreState(GetState());

            InitializeDialogService();

            if (IsGoingBack(e.NavigationMode) && ShowPlayerErrorOnNavigation)
            {
                ShowPlayerErrorOnNavigation = false;
                BaseViewModel.ShowPlayerErrorFromPreviousView();
            }
        }

        /// <summary>
        /// State is saved on every departure. The view model is disposed and GlobalLoading reset
        /// only when the page itself starts a back navigation, since it then leaves the back stack.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            SaveState(GetState());

            ResetDialogService();

            if (e.IsNavigationInitiator && e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                BaseViewModel.Dispose();
                GlobalLoading.Instance.Reset();
            }
            
            base.OnNavigatedFrom(e);
        }
        
        /// <summary>
        /// Goes through the application's root frame, so static callers can navigate; throws while
        /// RootVisual is not a PhoneApplicationFrame.
        /// </summary>
        protected static void OpenPage(string uri)
        {
            var phoneApplicationFrame = System.Windows.Application.Current.RootVisual as Microsoft.Phone.Controls.PhoneApplicationFrame;
            if (phoneApplicationFrame == null)
            {
                throw new NullReferenceException("The root is not set");
            }

            phoneApplicationFrame.Navigate(new Uri(uri, UriKind.Relative));
        }
        
        protected virtual IDictionary<string, object> GetState()
        {
            return State;
        }

        private void RestoreState(IDictionary<string, object> state)
        {
            if (NewInstance && state.Count > 0)
            {
                if (state.ContainsKey(PhonePageBaseSelectedIndexKey))
                {
                    SelectedIndex = (int)state[PhonePageBaseSelectedIndexKey];
                }

                BaseViewModel.RestoreStateWhenNavigatedTo(state);
            }
        }

        private void SaveState(IDictionary<string, object> state)
        {
            BaseViewModel.SaveStateWhenNavigatingFrom(state);

            // A negative index writes nothing and leaves any earlier stored value in place.
            if (SelectedIndex >= 0)
            {
                state[PhonePageBaseSelectedIndexKey] = SelectedIndex;
            }
        }
        
        protected virtual bool IsGoingBack(System.Windows.Navigation.NavigationMode mode)
        {
            return mode == System.Windows.Navigation.NavigationMode.Back;
        }
        
        /// <summary>
        /// While a dialog is visible, the back key is consumed: navigation is cancelled, the
        /// dialog's CancelCommand runs if set, then the dialog hides. Otherwise the event is left
        /// as it came.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            //Check if dialog is visible and lets the dialog to handle the back key.
            if (BaseViewModel.DialogService != null &&
                BaseViewModel.DialogService.MessageDialog != null &&
                BaseViewModel.DialogService.MessageDialog.DialogModel.IsVisible)
            {
                e.Cancel = true;
                
                if (BaseViewModel.DialogService.MessageDialog.DialogModel.CancelCommand != null)
                {
                    BaseViewModel.DialogService.MessageDialog.DialogModel.CancelCommand();
                }

                BaseViewModel.DialogService.MessageDialog.DialogModel.Hide();
            }
        }

        protected virtual IWatchedProductionHistory GetHistory()
        {
            return App.WatchedProductionHistory;
        }
    }
}
