/*
 * Gates the app's start. Once loaded, it refuses to run on a device that DeviceStatusProvider
 * doesn't allow and asks EapiUpdateManager whether newer client versions exist. On completion it
 * either opens the mandatory-update page, or records any optional update in isolated storage and
 * moves on. The onward target is the main page, carrying the query string this page received. It
 * is reached through the first-time page when FirstTimeViewModel says one is needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.Media.Video.Versioning;
using Nokia.Media.Video.Versioning.EventArguments;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Extensions;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    [ExcludeFromCodeCoverage]
    public partial class InitPage : PhoneApplicationPage
    {
        public const string PageUri = "/Pages/InitPage.xaml";

        /// <summary>
        /// Do any page initialization here!
        /// As this is where we check what are the actions before the client starts
        /// e.g. is mandatory release available for download
        /// </summary>
        public InitPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The device check throws before any update request is made, so the rest of the start
        /// sequence never runs on a refused device.
        /// </summary>
        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            if (!IsNokiaDevice())
            {
                throw new InvalidOperationException("Execution only possible on a Nokia device.");
            }

            // Service version check
            var eapiChecker = new EapiUpdateManager(App.ApiClient);
            // Subscribed before CheckForUpdate is called, so a completion raised during that call
            // is not missed.
            eapiChecker.CheckForUpdateCompleted += UpdateCheckCompleted;

            string productId = AppManifestReader.ProductId();
            string clientVersion = AppVersion.ClientVersion().ToString();

            eapiChecker.CheckForUpdate(productId, clientVersion);
        }

        /// <summary>
        /// A mandatory update stops the sequence at the mandatory-update page; optional-update data
        /// is stored only on the way to normal navigation.
        /// </summary>
        private void UpdateCheckCompleted(object sender, ClientVersionsCheckCompletedEventArgs e)
        {
            if (e.MandatoryUpdateAvailable)
            {
                MandatoryUpdateNotificationPage.OpenMandatoryUpdateNotificationPage();
                return;
            }

            StoreOptionalUpdateData(e);
            HandleNavigation(NavigationContext.QueryString);
        }

        /// <summary>
        /// Stores the optional update data to iso storage.
        /// If greater optional update is available than the one in iso storage updates the stored data.
        /// </summary>
        /// <param name="e">The EapiUpdateManager.CheckForUpdateCompleted event args</param>
        private static void StoreOptionalUpdateData(ClientVersionsCheckCompletedEventArgs e)
        {
            var optionalUpdateAvailable = e.OptionalUpdateAvailable;
            var optionalVersion = e.OptionalVersion;

            // Nothing changes when no optional update is reported. When one is reported but is not
            // newer than the running client, for example 1.2 against 1.2, the stored
            // "OptionalUpdateSetting" entry is deleted.
            if (optionalUpdateAvailable)
            {
                var isoManager = new IsolatedStorageManager();

                // Version compares component by component, so 1.10 counts as newer than 1.9.
                if (optionalVersion > AppVersion.ClientVersion())
                {
                    OptionalUpdateSettings settings = CreateOrUpdateOptionalUpdateSettings(optionalVersion, isoManager);
                    isoManager.SaveSettings("OptionalUpdateSetting", settings);
                }
                else
                {
                    isoManager.DeleteSettings("OptionalUpdateSetting");
                }
            }
        }

        /// <summary>
        /// Keeps the highest optional version seen: a stored 2.1 with a new 2.0 stays 2.1, and a
        /// stored 1.5 with a new 2.0 becomes 2.0. With nothing stored, a new settings object holds
        /// 2.0. A read object is returned with only Version possibly changed.
        /// </summary>
        private static OptionalUpdateSettings CreateOrUpdateOptionalUpdateSettings(Version optionalVersion, IsolatedStorageManager isoManager)
        {
            OptionalUpdateSettings settings = null;

            if (isoManager.TryReadSettings("OptionalUpdateSetting", ref settings))
            {
                // A stored string that isn't a valid version makes the Version constructor throw.
                var prevOptionalVersion = new Version(settings.Version);

                if (optionalVersion > prevOptionalVersion)
                {
                    settings.Version = optionalVersion.ToString();
                }
            }
            else
            {
                settings = new OptionalUpdateSettings
                               {
                                   Version = optionalVersion.ToString()
                               };
            }

            return settings;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            
            this.PurgeBackEntries();
        }

        private void HandleNavigation(IDictionary<string, string> queryString)
        {
            // Example: a query of {id: "5"} gives "/Pages/MainPage.xaml?id=5"; with no query it is
            // just the page path.
            string uri = "/Pages/MainPage.xaml" + BuildQueryStringParams(queryString);
            
            if (FirstTimePageNeeded())
            {
                // Escaped whole, so its own query stays in the one parameter the first-time page reads.
                NavigationService.Navigate(FirstTimePage.FirstTimePageUri(Uri.EscapeDataString(uri)));
            }
            else
            {
                NavigationService.Navigate(new Uri(uri, UriKind.Relative));
            }
        }

        private bool IsNokiaDevice()
        {
            var deviceMonitor = new DeviceStatusProvider();

            return deviceMonitor.IsAllowedDevice();
        }

        /// <summary>
        /// A fresh FirstTimeViewModel decides on each call, from the "FirstTimeAndSettings"
        /// section, isolated storage and the service version; nothing is cached between calls.
        /// </summary>
        private static bool FirstTimePageNeeded()
        {
            var viewModel = 
                new FirstTimeViewModel(
                    App.Configuration.Section("FirstTimeAndSettings"), 
                    new IsolatedStorageManager(), 
                    AppVersion.ServiceVersion());
            
            return viewModel.FirstTimePageNeeded;
        }

        /// <summary>
        /// Rebuilds "?k1=v1&amp;k2=v2" from the dictionary; an empty dictionary gives "". Keys and
        /// values are URL-encoded again, as they came.
        /// </summary>
        private string BuildQueryStringParams(IDictionary<string, string> queryString)
        {
            if (!queryString.Any())
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder("?");
            
            // Example: {id: "5", q: "a b"} builds "?id=5&q=a%20b&" here, in the dictionary's
            // enumeration order, and the trailing '&' is then dropped.
            foreach (var data in queryString)
            {
                stringBuilder.Append(string.Format("{0}={1}&", Uri.EscapeDataString(data.Key), Uri.EscapeDataString(data.Value)));
            }

            //Remove last '&'
            stringBuilder.Remove(stringBuilder.Length - 1, 1);

            return stringBuilder.ToString();
        }
    }
}
