using System;
using System.Collections.Generic;
using System.Globalization;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels.Commands;
using Nokia.NPS;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// View Model for the Settings page
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The Uri path to the About page
        /// </summary>
        public const string AboutPagePath = "/Pages/AboutPage.xaml";

        /// <summary>
        /// The key for URL of the Nokia technical support site
        /// </summary>
        public const string TechnicalSupportSiteSettingName = "TechnicalSupportURL";

        /// <summary>
        /// The key for URL of the Nokia service terms site
        /// </summary>
        public const string NokiaServiceTermsSiteSettingName = "NokiaServiceTermsURL";

        /// <summary>
        /// The key for URL of the privacy policy site
        /// </summary>
        public const string PrivacyPolicySiteSettingName = "PrivacyPolicyURL";
        
        /// <summary>
        /// The key for the NPS environment
        /// </summary>
        public const string NPSEnvironmentSettingName = "NPSEnvironment";

        /// <summary>
        /// The key for the NPS Product ID
        /// </summary>
        public const string NPSProjectIDSettingName = "NPSProjectID";

        /// <summary>
        /// The key for the NPS Source ID
        /// </summary>
        public const string NPSSourceIDSettingName = "NPSSourceID";

        /// <summary>
        /// The key for the usage data settings value stored locally
        /// </summary>
        public const string UsageDataStatusName = "UsageDataCollectionStatus";

        /// <summary>
        /// The key for the config section that contains website URLs
        /// </summary>
        public const string SectionName = "FirstTimeAndSettings";

        /// <summary>
        /// The key for the config setting to read/write notifications status
        /// </summary>
        public const string CellularStreamingWarningKeyName = "CellularStreamingWarning";

        /// <summary>
        /// The key for the config value that indicates notification status (on/off)
        /// </summary>
        public const string NotificationsStatusName = "NotificationsStatus";

        private IIsolatedStorageManager isolatedStorageManager;
        private string notificationsStatus;
        private string usageDataStatus;
        private string npsProjectId;
        private string npsSourceId;
        private NPSConfig.NPSEnvironment npsEnvironment;

        /// <summary>
        /// Initializes a new instance of the SettingsViewModel class
        /// </summary>
        /// <param name="ism">The isolated storage manager to be used for data persistence</param>
        /// <param name="currentAppVersion">The build version of the currently-running application</param>
        /// <param name="navigateToNotificationsSettingPage">A command used when the notifications button is selected</param>
        /// <param name="navigateToUsageDataSettingPage">A command used when the usage data button is selected</param>
        public SettingsViewModel(IIsolatedStorageManager ism, Version currentAppVersion, DelegateCommand navigateToNotificationsSettingPage, DelegateCommand navigateToUsageDataSettingPage)
        {
            isolatedStorageManager = ism;

            // Throws NullReferenceException if currentAppVersion is null; the resulting string
            // feeds the version labels and the NPS Release field.
            VersionNumber = currentAppVersion.ToString();
            this.NavigateToNotificationsCommand = navigateToNotificationsSettingPage;
            this.NavigateToUsageDataCommand = navigateToUsageDataSettingPage;
        }

        /// <summary>
        /// Reads the support, terms and privacy URLs and the NPS project, source and environment.
        /// Throws ArgumentNullException on null, or a ConfigurationException naming every missing
        /// or unknown key.
        /// </summary>
        private void ReadConfiguration(IDictionary<string, string> configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            string configurationItemValue = string.Empty;
            // Missing keys are collected rather than thrown one by one, so a single exception
            // lists every absent setting in the section.
            ConfigurationException exception = new ConfigurationException(SettingsViewModel.SectionName);

            if (configuration.TryGetValue(SettingsViewModel.TechnicalSupportSiteSettingName, out configurationItemValue))
            {
                this.TechnicalSupportSite = configurationItemValue;
            }
            else
            {
                exception.AddSetting(SettingsViewModel.TechnicalSupportSiteSettingName);
            }

            if (configuration.TryGetValue(SettingsViewModel.NokiaServiceTermsSiteSettingName, out configurationItemValue))
            {
                this.ServiceTermsSite = configurationItemValue;
            }
            else
            {
                exception.AddSetting(SettingsViewModel.NokiaServiceTermsSiteSettingName);
            }

            if (configuration.TryGetValue(SettingsViewModel.PrivacyPolicySiteSettingName, out configurationItemValue))
            {
                this.PrivacyPolicySite = configurationItemValue;
            }
            else
            {
                exception.AddSetting(SettingsViewModel.PrivacyPolicySiteSettingName);
            }

            if (configuration.TryGetValue(SettingsViewModel.NPSProjectIDSettingName, out configurationItemValue))
            {
                this.npsProjectId = configurationItemValue;
            }
            else
            {
                exception.AddSetting(SettingsViewModel.NPSProjectIDSettingName);
            }

            if (configuration.TryGetValue(SettingsViewModel.NPSSourceIDSettingName, out configurationItemValue))
            {
                this.npsSourceId = configurationItemValue;
            }
            else
            {
                exception.AddSetting(SettingsViewModel.NPSSourceIDSettingName);
            }

            // Resets the value left over from the previous lookup before the environment is read.
            configurationItemValue = string.Empty;
            if (!configuration.TryGetValue(SettingsViewModel.NPSEnvironmentSettingName, out configurationItemValue))
            {
                exception.AddSetting(SettingsViewModel.NPSEnvironmentSettingName);
            }
            else
            {
                switch (configurationItemValue.ToUpperInvariant())
                {
                    case "PROD":
                        this.npsEnvironment = NPSConfig.NPSEnvironment.Prod;
                        break;
                    case "QA":
                        // The config value "QA" maps to the CI environment, not to a QA one; the
                        // match ignores case, so "qa" and "Qa" do the same.
                        this.npsEnvironment = NPSConfig.NPSEnvironment.CI;
                        break;
                    case "IT":
                        this.npsEnvironment = NPSConfig.NPSEnvironment.IT;
                        break;
                    // Any other value, including an empty string, is reported as a missing setting
                    // and leaves npsEnvironment at its default.
                    default:
                        exception.AddSetting(SettingsViewModel.NPSEnvironmentSettingName);
                        break;
                }
            }

            // The exception is thrown only after every key has been checked; values found before
            // that point are already assigned to this instance.
            if (exception.Settings.Count > 0)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Gets or sets the current build version of the application
        /// </summary>
        private string VersionNumber { get; set; }

        /// <summary>
        /// Gets the VersionNumber prefixed by a version label.
        /// </summary>
        public string VersionNumberString
        {
            get
            {
                // SettingsPageVersionLabel is used as a format string, with the version filling
                // placeholder {0}.
                return string.Format(CultureInfo.CurrentCulture, ClientResources.SettingsPageVersionLabel, this.VersionNumber);
            }
        }

        /// <summary>
        /// Gets the application title and Version Number that will be used in the about page.
        /// </summary>
        public string ApplicationTitleAndVersionVersionNumberString
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, ClientResources.AboutPageApplicationTitleAndVersion, this.VersionNumber);
            }
        }

        /// <summary>
        /// Gets the status for notifications, used for displaying "On" or "Off" on the Settings page
        /// </summary>
        public string NotificationsStatus
        {
            get
            {
                return this.notificationsStatus;
            }

            private set
            {
                if (value != this.notificationsStatus)
                {
                    this.notificationsStatus = value;
                    // The change is raised under "NotificationsStatus", the constant's value,
                    // which matches this property's name; renaming either one breaks binding.
                    this.NotifyPropertyChanged(SettingsViewModel.NotificationsStatusName);
                }
            }
        }

        /// <summary>
        /// Gets the status for usage data collection, used for displaying "On" or "Off" on the Settings page
        /// </summary>
        public string UsageDataStatus
        {
            get
            {
                return this.usageDataStatus;
            }

            private set
            {
                if (value != this.usageDataStatus)
                {
                    this.usageDataStatus = value;
                    // Raised only when the label text actually changes, so reloading with the same
                    // stored value causes no UI update.
                    this.NotifyPropertyChanged("UsageDataStatus");
                }
            }
        }

        /// <summary>
        /// Gets the URL of the Nokia technical support site
        /// </summary>
        public string TechnicalSupportSite { get; private set; }

        /// <summary>
        /// Gets the URL of the Nokia service terms site
        /// </summary>
        public string ServiceTermsSite { get; private set; }

        /// <summary>
        /// Gets the URL of the privacy policy site
        /// </summary>
        public string PrivacyPolicySite { get; private set; }

        /// <summary>
        /// Gets the message that will be displayed to users whenever it is theoretically possible to use cellular data
        /// </summary>
        public string CellularStreamingWarning { get; private set; }

        /// <summary>
        /// Gets the NPS Config object used to POST the survey
        /// </summary>
        public NPSConfig NpsConfig
        {
            get
            {
                // Builds a new NPSConfig on every read, so it reflects the values loaded by the
                // most recent LoadData; before LoadData the project and source IDs are null.
                return new NPSConfig(this.npsProjectId)
                {
                    ApplicationName = ClientResources.GeneralApplicationName,
                    Environment = this.npsEnvironment,
                    Release = this.VersionNumber,
                    SourceId = this.npsSourceId
                };
            }
        }

        /// <summary>
        /// Gets or sets the NPS Survey Command
        /// </summary>
        public NPSSurveyCommand NpsSurveyCommand { get; set; }

        /// <summary>
        /// Gets or sets the command that navigates to the notifications settings page.
        /// </summary>
        public DelegateCommand NavigateToNotificationsCommand { get; set; }

        /// <summary>
        /// Gets or sets the command that navigates to the usage data settings page.
        /// </summary>
        public DelegateCommand NavigateToUsageDataCommand { get; set; }

        /// <summary>
        /// Gets the Settings page title (SETTINGS)
        /// </summary>
        public string SettingsPageTitle
        {
            get
            {
                // ToUpper uses the current culture, so the title's casing follows the device
                // language.
                return ClientResources.SettingsPageTitle.ToUpper();
            }
        }

        /// <summary>
        /// Gets the Uri path to the About page
        /// </summary>
        public Uri AboutPageUri
        {
            get
            {
                return new Uri(SettingsViewModel.AboutPagePath, UriKind.Relative);
            }
        }

        /// <summary>
        /// Custom loading of data that uses the Bootstrapper
        /// </summary>
        /// <param name="state">State for restoring data</param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
            // intentionally does nothing
        }

        /// <summary>
        /// Custom loading of data that uses the Bootstrapper
        /// </summary>
        /// <param name="state">State for saving data</param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
            // intentionally does nothing
        }

        /// <summary>
        /// Dispose of managed resources
        /// </summary>
        public override void Dispose()
        {
            // nothing to dispose
        }

        /// <summary>
        /// Configuration is read first, so a missing or bad setting throws before either status
        /// label is set.
        /// </summary>
        internal void LoadData(IDictionary<string, string> configuration)
        {            
            ReadConfiguration(configuration);

            this.NotificationsStatus = ReadNotificationsSettingsValue();

            this.UsageDataStatus = ReadUsageDataStatus();
        }

        private string ReadUsageDataStatus()
        {
            bool isUsageDataCollectionEnabled = false;
            // If the key has never been saved, collection is shown as On, matching the default in
            // UsageDataSettingsViewModel, which reads and writes the same
            // "UsageDataCollectionStatus" key.
            if (this.isolatedStorageManager.TryReadSettings(SettingsViewModel.UsageDataStatusName, ref isUsageDataCollectionEnabled))
            {
                if (isUsageDataCollectionEnabled)
                {
                    return ClientResources.SettingsPageUsageDataOnLabel;
                }

                return ClientResources.SettingsPageUsageDataOffLabel;
            }

            return ClientResources.SettingsPageUsageDataOnLabel;
        }

        private string ReadNotificationsSettingsValue()
        {
            bool notificationsEnabled = false;
            // The On/Off label is read from the "CellularStreamingWarning" key; the
            // "NotificationsStatus" constant is used only as the property-changed name, never as a
            // storage key.
            if (this.isolatedStorageManager.TryReadSettings(SettingsViewModel.CellularStreamingWarningKeyName, ref notificationsEnabled))
            {
                if (notificationsEnabled)
                {
                    return ClientResources.SettingsPageNotificationsOnLabel;
                }

                return ClientResources.SettingsPageNotificationsOffLabel;
            }

            // A missing stored value counts as On, so warnings show as enabled until the user
            // turns them off.
            return ClientResources.SettingsPageNotificationsOnLabel;
        }
    }
}
