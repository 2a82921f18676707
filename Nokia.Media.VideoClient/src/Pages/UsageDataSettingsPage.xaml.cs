namespace Nokia.Media.VideoClient.Pages
{
    using System.Windows.Navigation;
    using Nokia.Media.VideoClient.ViewModels;

    /// <summary>
    /// A page class for the settings!
    /// </summary>
    public partial class UsageDataSettingsPage : PhonePageBase
    {
        /// <summary>
        /// A string that represents the page uri.
        /// </summary>
        public const string PageUri = "/Pages/UsageDataSettingsPage.xaml";

        /// <summary>
        /// Gets the view model.
        /// </summary>
        private UsageDataSettingsViewModel viewModel;

        /// <summary>
        /// Gets or sets the view model
        /// </summary>
        UsageDataSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                // Setting BaseViewModel as well lets the base page class work with the same view
                // model.
                BaseViewModel = value;
                this.viewModel = value;
            }
        }

        /// <summary>
        /// Sets the values on the TVV analytics engine for the user's enabled/disabled preferences.
        /// </summary>
        private void SetTvvAnalyticsProperty()
        {
            // Enabled means logging on with anonymous mode off; disabled means the reverse, so the
            // two flags always stay opposite.
            if (this.ViewModel.UsageDataCollectionEnabled)
            {
                this.GetAnalytics().AnonymousMode = false;
                this.GetAnalytics().LoggingEnabled = true;
            }
            else
            {
                this.GetAnalytics().AnonymousMode = true;
                this.GetAnalytics().LoggingEnabled = false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the UsageDataSettingsPage class.
        /// </summary>
        public UsageDataSettingsPage()
        {
            this.InitializeComponent();

            this.ViewModel = new UsageDataSettingsViewModel(new Video.Utils.IsolatedStorageManager(),
                App.Configuration.Section("FirstTimeAndSettings"));
        }

        /// <summary>
        /// Handles the view navigated to events.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.DataContext = this.ViewModel;
        }

        /// <summary>
        /// Handles the on navigation from events 
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Applied on leaving the page, so the analytics engine gets the user's final choice
            // rather than every toggle.
            this.SetTvvAnalyticsProperty();
            base.OnNavigatedFrom(e);
        }
    }
}
