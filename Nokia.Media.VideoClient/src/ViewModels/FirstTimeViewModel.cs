using System;
using System.Collections.Generic;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// This view model is designed to provide information about the Nokia video service terms to our customers
    /// It is mostly used when they are using our application for the first time (for each un-accepted version)
    /// but also allows then to check the site settings from the settings page.
    /// </summary>
    public class FirstTimeViewModel : ViewModelBase
    {
        /// <summary>
        /// Describes the state key for the last successfully accepted version by a customer
        /// </summary>
        public const string LastAcceptedVersionKey = "LastAcceptedVersion";

        /// <summary>
        /// This setting name is used to note to UI which URL should be used to guide
        /// the user if they need further information about the Video service
        /// </summary>
        public const string LearnMoreOnlineSiteSettingName = "LearnMoreOnlineURL";

        /// <summary>
        /// This setting name is used to note to UI which URL should be used to explain
        /// Nokia's service terms
        /// </summary>
        public const string NokiaServiceTermsSiteSettingName = "NokiaServiceTermsURL";

        /// <summary>
        /// This setting name is used to note to UI which URL should be used to explain
        /// Nokia's service in term of privacy policy
        /// </summary>
        public const string PrivacyPolicySiteSettingName = "PrivacyPolicyURL";

        /// <summary>
        /// This values can be used during the seralization process to know if
        /// we should reset this view model or not
        /// </summary>
        public const string SectionName = "FirstTimeAndSettings";

        /// <summary>
        /// Our isolated storage can be used to save any information related to the view model.
        /// One example of this this is the current version of the first term page that user accepted.
        /// </summary>
        private IIsolatedStorageManager isolatedStorageManager;

        /// <summary>
        /// Constructs an instance of the FirstTimeViewModel class
        /// </summary>
        /// <param name="configuration">
        /// The site configuration dictionary will be used to build the list of services site URL
        /// that should be used on our first time service page.
        /// </param>
        /// <param name="ism">
        /// The current isolated storage of this application.
        /// </param>
        /// <param name="currentAppVersion">
        /// The current version of the running app read from HandleInfo.xml file
        /// when the app launched for the first time
        /// </param>
        public FirstTimeViewModel(IDictionary<string, String> configuration, IIsolatedStorageManager ism, Version currentAppVersion)
        {
            // Both arguments are dereferenced later, so they are checked here.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (ism == null)
            {
                throw new ArgumentNullException("ism");
            }

            // A null version is accepted here; FirstTimePageNeeded then compares against null and
            // Accept would throw.
            ServiceVersion = currentAppVersion;
            isolatedStorageManager = ism;

            String value = String.Empty;
            // Gathers every missing URL setting so one exception lists them all rather than only
            // the first.
            var missingData = new ConfigurationException(SectionName);
            if (configuration.TryGetValue(LearnMoreOnlineSiteSettingName, out value))
            {
                LearnMoreOnlineSite = value;
            }
            else
            {
                missingData.AddSetting(LearnMoreOnlineSiteSettingName);
            }

            if (configuration.TryGetValue(NokiaServiceTermsSiteSettingName, out value))
            {
                ServiceTermsSite = value;
            }
            else
            {
                missingData.AddSetting(NokiaServiceTermsSiteSettingName);
            }

            if (configuration.TryGetValue(PrivacyPolicySiteSettingName, out value))
            {
                PrivacyPolicySite = value;
            }
            else
            {
                missingData.AddSetting(PrivacyPolicySiteSettingName);
            }

            // Report any configuration settings that do not exist
            if (missingData.Settings.Count > 0)
            {
                // Thrown only after all three settings are checked, so a partly set-up instance
                // never escapes the constructor.
                throw missingData;
            }
        }

        /// <summary>
        /// A page destination URI used to load after the first time
        /// page is complete.
        /// Some times after installing a new version of this application
        /// we need to show a first time service page to our customers
        /// before allowing them to see our main page. In this case
        /// this URI should be filled with the destination URI.
        /// After pressing back button the user should still see home page
        /// even the first time service page is still our current page.
        /// </summary>
        public Uri SubsequentPageUri { get; set; }

        /// <summary>
        /// Gets the kind of version related to this service which is fini of a String
        /// </summary>
        public Version ServiceVersion { get; private set; }

        /// <summary>
        /// Gets if showing this page to the user is required (not already accepted)
        /// </summary>
        public bool FirstTimePageNeeded
        {
            get
            {
                // Because we are not sure that this app can reach our site at this time we assume
                // a new user see first time service when this key does not exist.
                bool firstTimePageOccurrence = true;

                // We have accepted something in the past
                String lastAcceptedVersion = String.Empty;
                // The stored value is the text written by Accept through Version.ToString().
                if (isolatedStorageManager.TryReadSettings(LastAcceptedVersionKey, ref lastAcceptedVersion))
                {
                    // A stored string that is not a valid version makes the constructor throw, and
                    // the getter fails.
                    var lastAcceptedVersionObject = new Version(lastAcceptedVersion);
                    firstTimePageOccurrence = lastAcceptedVersionObject < this.ServiceVersion;
                }

                return firstTimePageOccurrence;
            }
        }

        /// <summary>
        /// Saves the last accepted version for the current user on our isolated storage
        /// </summary>
        public void Accept()
        {
            // Records this exact version, so FirstTimePageNeeded stays false until the app version
            // goes up.
            isolatedStorageManager.SaveSettings(LastAcceptedVersionKey, this.ServiceVersion.ToString());
        }

        /// <summary>
        /// Gets the title of this page
        /// </summary>
        public String PageTitle
        {
            get
            {
                // Built on each read from the localised resources, so it follows the current
                // culture.
                return String.Format(ClientResources.FirstTimePageWelcomeTitle, ClientResources.GeneralApplicationName);
            }
        }

        /// <summary>
        /// Gets the URL used to direct our customer for more information about Nokia Video service
        /// Based on site server and site definition version
        /// </summary>
        public String LearnMoreOnlineSite { get; private set; }

        /// <summary>
        /// Gets the URL used to show the service terms for our customers
        /// Based on site server and site definition version
        /// </summary>
        public String ServiceTermsSite { get; private set; }

        /// <summary>
        /// Gets the URL used to show the Nokia privacy policy for our customers
        /// Based on site server and site definition version
        /// </summary>
        public String PrivacyPolicySite { get; private set; }

        #region ViewModelBase Methods
        /// <summary>
        /// Disposes any necessary objects
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// This method will occur as a view model is navigated to
        /// </summary>
        /// <param name="state">
        /// This dictionary provides previously stored values
        /// </param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
        }

        /// <summary>
        /// This method will occur before the view model is navigated away from.
        /// </summary>
        /// <param name="state">
        /// values to be stored from state
        /// </param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
        }
        #endregion
    }
}
