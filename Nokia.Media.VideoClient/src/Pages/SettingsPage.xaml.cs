/*
 * Shows the app settings through a view model built with an isolated storage manager, the client
 * version, and two commands that open the notification and usage-data settings pages. Each
 * navigation to the page reloads settings from the "FirstTimeAndSettings" configuration section
 * and creates the survey command from the page's NavigationService. DataContext is assigned only
 * after both steps, so bindings see the loaded data and the command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.ViewModels.Commands;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.Video;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.NPS;

// to resolve an issue with having same name as the namespace
using VideoClient = Nokia.Media.VideoClient;

namespace Nokia.Media.VideoClient.Pages
{
    public partial class SettingsPage : PhonePageBase
    {
        #region Declarations

        // Page location
        public const string PageUri = @"/Pages/SettingsPage.xaml";

        #endregion Declarations

        #region Constructors
        private SettingsViewModel viewModel;
        /// <summary>
        /// Unlike the provider page, the setter does not touch DataContext; OnNavigatedTo assigns
        /// it after loading.
        /// </summary>
        private SettingsViewModel ViewModel
        {
            get { return viewModel; }
            set { BaseViewModel = value; viewModel = value; }
        }

        /// <summary>
        /// Default constructor to setup settings page.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
            ViewModel = new SettingsViewModel(new IsolatedStorageManager(), AppVersion.ClientVersion(), new DelegateCommand(NavigateToNotificationsSettingPage), new DelegateCommand(NavigateToUsageDataSettingPage));
        }

        #endregion Constructors

        #region Page Navigation

        /// <summary>
        /// Open Settings page.
        /// </summary>
        public static void OpenSettingsPage()
        {
            PhonePageBase.OpenPage(PageUri);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ViewModel.LoadData(App.Configuration.Section("FirstTimeAndSettings"));
            
            // create the survey command
            ViewModel.NpsSurveyCommand = new NPSSurveyCommand(NavigationService, ViewModel.NpsConfig);

            // Assigned last, so bindings are evaluated after LoadData and the survey command are
            // in place.
            DataContext = ViewModel;
        }

        /// <summary>
        /// The command parameter is ignored; only the fixed page URI is used.
        /// </summary>
        private void NavigateToNotificationsSettingPage(object parameter)
        {
            NavigationService.Navigate(new Uri("/Pages/NotificationsSettingsPage.xaml", UriKind.Relative));
        }

        private void NavigateToUsageDataSettingPage(object parameter)
        {
            NavigationService.Navigate(new Uri("/Pages/UsageDataSettingsPage.xaml", UriKind.Relative));
        }
        #endregion Page Navigation

    }
}
