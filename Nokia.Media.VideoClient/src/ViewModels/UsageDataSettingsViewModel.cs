using System;
using System.Collections.Generic;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.ViewModels.Commands;
using Nokia.NPS;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// View Model for the usage data Settings page
    /// </summary>
    public class UsageDataSettingsViewModel : ViewModelBase
    {        
        /// <summary>
        /// The key for the usage data settings value stored locally
        /// </summary>
        public const string UsageDataStatusName = "UsageDataStatus";

        /// <summary>
        /// The key for the config section that contains website URLs
        /// </summary>
        public const string SectionName = "FirstTimeAndSettings";

        /// <summary>
        /// The key for the UsageDataEnabled name.
        /// </summary>
        public const string UsageDataEnabledName = "UsageDataCollectionEnabled";
        
        /// <summary>
        /// The key used to store the status of app usage data collection in isolated storage
        /// </summary>
        public const string UsageDataCollectionStatusKeyName = "UsageDataCollectionStatus";

        /// <summary>
        /// The key for the UsageData Privacy Policy Site, used to read the config file.
        /// </summary>
        public const string UsageDataPrivacyPolicySiteName = "PrivacyPolicyURL";
        
        private IIsolatedStorageManager isolatedStorageManager;

        /// <summary>
        /// Gets the Settings page title (SETTINGS)
        /// </summary>
        public string SettingsPageTitle
        {
            get
            {
                return ClientResources.SettingsPageTitle.ToUpper();
            }
        }

        /// <summary>
        /// Gets the status for the display of UsageDataCollectionEnabled
        /// </summary>
        public string UsageDataStatus
        {
            get
            {
                // Reads isolated storage on each get through UsageDataCollectionEnabled, so the
                // label always matches the saved value.
                if (this.UsageDataCollectionEnabled)
                {
                    return ClientResources.SettingsPageUsageDataOnLabel;
                }
                else
                {
                    return ClientResources.SettingsPageUsageDataOffLabel;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the usage data collection has been Enabled.
        /// </summary>
        public bool UsageDataCollectionEnabled
        {
            get
            {
                // Starts at true so that a missing key reads as enabled, the same default
                // SettingsViewModel uses.
                bool isusageCollectionEnabled = true;
                if (!this.isolatedStorageManager.TryReadSettings(UsageDataCollectionStatusKeyName, ref isusageCollectionEnabled))
                {
                    // Nothing is written here; the default stays in effect until the setter saves
                    // a value.
                    return true;
                }
                else
                {
                    return isusageCollectionEnabled;
                }
            }

            set
            {
                // Saves on every assignment, even when the value is unchanged, then raises change
                // notices for both the label and the flag.
                this.isolatedStorageManager.SaveSettings(UsageDataCollectionStatusKeyName, value);
                // "UsageDataStatus" and "UsageDataCollectionEnabled" must match the property names
                // exactly, or bound controls will not refresh.
                this.NotifyPropertyChanged(UsageDataSettingsViewModel.UsageDataStatusName);
                this.NotifyPropertyChanged(UsageDataSettingsViewModel.UsageDataEnabledName);
            }
        }

        /// <summary>
        /// Gets the URL of the privacy policy site
        /// </summary>
        public string UsageDataPagePrivacyPolicySite { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsageDataSettingsViewModel"/> class.
        /// </summary>
        /// <param name="ism">The isolated storage manager</param>
        /// <param name="configuration">The configuration.</param>
        public UsageDataSettingsViewModel(IIsolatedStorageManager ism, IDictionary<string, string> configuration)
        {
            this.isolatedStorageManager = ism;
            // ism is stored before this check, but a null configuration still throws before any
            // lookup.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            string configurationItemValue = string.Empty;
            // Collects the missing privacy URL key and throws it, as the other settings pages do.
            ConfigurationException exception = new ConfigurationException(SectionName);

            if (configuration.TryGetValue(UsageDataPrivacyPolicySiteName, out configurationItemValue))
            {
                this.UsageDataPagePrivacyPolicySite = configurationItemValue;
            }
            else
            {
                exception.AddSetting(UsageDataPrivacyPolicySiteName);
            }

            if (exception.Settings.Count > 0)
            {
                throw exception;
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
    }
}
