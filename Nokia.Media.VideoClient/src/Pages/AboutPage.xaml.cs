/*
 * Shows the about screen from a SettingsViewModel. The constructor builds it over isolated storage
 * and the client version, and each navigation reloads it from the "FirstTimeAndSettings"
 * configuration section before binding it as the DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    [ExcludeFromCodeCoverage]
    public partial class AboutPage : PhonePageBase
    {
        private SettingsViewModel viewModel;

        private SettingsViewModel ViewModel 
        { 
            get
            {
                return viewModel;
            }
            
            // Also sets PhonePageBase.BaseViewModel, whose getter throws while unset, so this
            // assignment must happen in the constructor before the first navigation.
            set
            {
                BaseViewModel = value;
                viewModel = value;
            }
        }

        public AboutPage()
        {
            InitializeComponent();

            ViewModel = new SettingsViewModel(
                new IsolatedStorageManager(), AppVersion.ClientVersion(), null, null);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            ViewModel.LoadData(App.Configuration.Section("FirstTimeAndSettings"));

            DataContext = ViewModel;
        }
    }
}
