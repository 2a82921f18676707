/*
 * Page telling the user that a client update is required. Its view model wraps a
 * MarketplaceLauncher, and a static opener navigates the root frame here through
 * PhonePageBase.OpenPage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.Versioning;
using Nokia.Media.VideoClient.Extensions;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    [ExcludeFromCodeCoverage]
    public partial class MandatoryUpdateNotificationPage : PhonePageBase
    {
        private const string PageUri = "/Pages/MandatoryUpdateNotificationPage.xaml";

        private MandatoryUpdateNotificationViewModel viewModel;
        public MandatoryUpdateNotificationViewModel ViewModel 
        {
            get
            {
                return viewModel;
            }
            // Writes BaseViewModel, the typed field and DataContext together, so the base class
            // and the bindings share one instance.
            set
            {
                BaseViewModel = value;
                viewModel = value;
                DataContext = value;
            }
        }

        public MandatoryUpdateNotificationPage()
        {
            InitializeComponent();

            IMarketplaceLauncher marketplaceLauncher = new MarketplaceLauncher();
            var viewModel = new MandatoryUpdateNotificationViewModel(marketplaceLauncher);

            ViewModel = viewModel;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            this.PurgeBackEntries();
        }

        /// <summary>
        /// Static so InitPage can open this page from its update callback without holding an
        /// instance of it.
        /// </summary>
        internal static void OpenMandatoryUpdateNotificationPage()
        {
            OpenPage(PageUri);
        }
    }
}
