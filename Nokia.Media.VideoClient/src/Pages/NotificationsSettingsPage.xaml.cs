/*
 * Notification settings page: one NotificationsSettingsViewModel over isolated storage is created
 * per page instance and bound as DataContext on each navigation to the page.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    [ExcludeFromCodeCoverage]
    public partial class NotificationsSettingsPage : PhonePageBase
    {
        public const string PageUri = "/Pages/NotificationsSettingsPage.xaml";

        private NotificationsSettingsViewModel viewModel;

        private NotificationsSettingsViewModel ViewModel
        {
            get
            {
                return viewModel;
            }

            // Also sets PhonePageBase.BaseViewModel, which the base navigation handlers read and
            // whose getter throws while unset.
            set
            {
                BaseViewModel = value;
                viewModel = value;
            }
        }

        public NotificationsSettingsPage()
        {
            InitializeComponent();

            ViewModel = new NotificationsSettingsViewModel(new IsolatedStorageManager());
        }

        /// <summary>
        /// DataContext is set after base.OnNavigatedTo, so bindings see the view model after any
        /// restored state has been applied.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            DataContext = ViewModel;
        }
    }
}
