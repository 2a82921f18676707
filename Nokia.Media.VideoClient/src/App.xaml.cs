namespace Nokia.Media.VideoClient
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Navigation;
    using Common;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Nokia.Media.Video.MediaApi;
    using Nokia.Media.Video.Utils;
    using Nokia.Media.VideoClient.Resources.Localization;
    using Nokia.Media.VideoClient.Models;

    /// <summary>
    /// Provides application specific behavior to the application class for the Store application.
    /// </summary>
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// A packaged resource holding the [EAPI] and [Analytics] sections.
        /// </summary>
        private const string IniFilePath = "nokia_tv_config.ini";
        private const string UsageDataStatusKey = "UsageDataCollectionStatus";
        static Common.Configuration configuration;
        private static IApiSettings mediaApiSettings;
        private static HttpClient httpClient;
        private static IApiClient apiClient;
        private static IMediaHubContentClient mediaHubClient;
        static CommonSettings commonSettings;
        private static TvvAnalytics tvvAnalytics;
        private string currentScreen = "StartUpScreen";
        /// <summary>
        /// Read once, on first use; a missing resource throws here.
        /// </summary>
        public static Common.Configuration Configuration
        {
            get
            {
                if (configuration == null)
                {
                    var resourceStreamInfo = Application.GetResourceStream(new Uri(IniFilePath, UriKind.Relative));
                    configuration = new Common.Configuration(new StreamReader(resourceStreamInfo.Stream));
                    resourceStreamInfo.Stream.Close();
                }

                return configuration;
            }
        }
        public static IWatchedProductionHistory WatchedProductionHistory { get; set; }
        /// <summary>
        /// Provides ApiSettings from configuration
        /// </summary>
        public static IApiSettings MediaApiSettings
        {
            get
            {
                if (mediaApiSettings == null)
                {
                    mediaApiSettings = new ApiSettings(App.Configuration.Section("EAPI"));
                }

                return mediaApiSettings;
            }
        }

        public static HttpClient HttpClient
        {
            get
            {
                if (httpClient == null)
                {
                    httpClient = new HttpClient(MediaApiSettings);
                }

                return httpClient;
            }
        }

        /// <summary>
        /// Provides access to API
        /// </summary>
        public static IApiClient ApiClient
        {
            get
            {
                if (apiClient == null)
                {
                    apiClient = new MediaApiClient(App.HttpClient, App.MediaApiSettings, new Common.DispatcherProvider());
                }

                return apiClient;
            }
        }


        public static IMediaHubContentClient MediaHubClient
        {
            get
            {
                if (mediaHubClient == null)
                {
                    mediaHubClient = new MediaHubContentClient(HttpClient);
                }

                return mediaHubClient;
            }
        }

        public static CommonSettings Settings
        {
            get
            {
                if (commonSettings == null)
                {
                    commonSettings = new CommonSettings();
                }

                return commonSettings;
            }
        }

        /// <summary>
        /// Throws on first use if [Analytics] ApplicationKey is absent, and Launching and Activated
        /// both reach this.
        /// </summary>
        public static TvvAnalytics TvvAnalyticsInstance
        {
            get
            {
                if (tvvAnalytics == null)
                {
                    //retreive application key from .ini               
                    string analyticsKey = string.Empty;
                    // TryGet returns true for a key that is present but empty, so an empty key is
                    // passed on as it is.
                    if (!Configuration.TryGet("Analytics", "ApplicationKey", out analyticsKey))
                    {
                        throw new Exception(String.Format("Cannot find setting \"{0}\" in section \"{1}\"", "ApplicationKey", "Analytics"));
                    }

                    tvvAnalytics = new TvvAnalytics(analyticsKey);
                }
                return tvvAnalytics;
            }
        }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            base.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(this.Application_UnhandledException);

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            this.InitializeComponent();

            // Phone-specific initialization
            this.InitializePhoneApplication();
            
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            TvvAnalyticsInstance.Start(currentScreen);
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Ensure that required application state is restored here
            TvvAnalyticsInstance.Start(currentScreen);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Dispose runs on deactivation, yet the history is created only once, in
            // InitializePhoneApplication.
            TvvAnalyticsInstance.Stop(currentScreen);
            if (WatchedProductionHistory != null)
            {
                WatchedProductionHistory.Dispose();
            }
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            TvvAnalyticsInstance.Stop(currentScreen);            
            if (WatchedProductionHistory != null)
            {
                WatchedProductionHistory.Dispose();
            }
        }
        #region Private methods
        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            Logger.WriteToLogger(string.Format("App RootFrame_NavigationFailed -> Failed to navigate from '{0}' to '{1}'", ((NavigationService)sender).CurrentSource, e.Uri.ToString()));
            
            // A navigation has failed; break into the debugger
            e.Handled = true;
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
            {
                return;
            }

            // The stored usage-data choice (true: collection on, as the usage-data page writes it)
            // defaults to on when it is missing, which leaves logging on and anonymous mode off.
            IsolatedStorageManager isolatedStorageManager = new IsolatedStorageManager();
            bool usageDataCollectionEnabled = true;
            isolatedStorageManager.TryReadSettings(UsageDataStatusKey, ref usageDataCollectionEnabled);

            // This runs before the analytics session starts in Application_Launching.
            TvvAnalyticsInstance.AnonymousMode = !usageDataCollectionEnabled;
            TvvAnalyticsInstance.LoggingEnabled = usageDataCollectionEnabled;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            this.RootFrame = new TransitionFrame();

            // The indicator must be attached before the first navigation, so that the first page
            // gets it.
            GlobalLoading.Instance.Initialize(this.RootFrame);

            this.RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            this.RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            ClientResources.Culture = Thread.CurrentThread.CurrentUICulture;

            // The 24 is a number of hours.
            WatchedProductionHistory = new WatchedProductionHistory(24); //24 hours

            // The mapper receives the watch history, so it must be created after the history.
            NokiaTvUriMapper uriMapper = new NokiaTvUriMapper();
            uriMapper.WatchHistory = App.WatchedProductionHistory;
            this.RootFrame.UriMapper = uriMapper;          

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            
            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
