/*
 * Drives the settings pages, the notification page and the feedback survey inside an AppHost and
 * checks labels, toggles, browser launches, stored settings and the analytics engine's bundle
 * files. The constructor makes every analytics event a bundle of its own and deletes the old
 * bundle files, so LastEvent reads the event the test's own action produced. Tests touch page
 * elements only inside host.OnUi. They then check host state from the test thread through Shown,
 * WaitFor and Ended. WithEnvironment edits the shared Ini dictionary for one test and always puts
 * the old value back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Nokia.InAppAnalytics;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient;
using Nokia.Media.VideoClient.Pages;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.NPS;
using Nokia.NPS.L10n.Resx;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which these tests need because they share
    /// isolated storage, the static Ini dictionary and the recorded WebBrowserTask.Shown list.
    /// </summary>
    [Collection("app")]
    public class SettingsTests
    {
        private const string Warning = "CellularStreamingWarning";
        private const string UsageData = "UsageDataCollectionStatus";
        private const string Settings = "/Pages/SettingsPage.xaml";
        private const string Notice = "/Nokia.NPS;component/NotificationPage.xaml";
        /// <summary>
        /// This is a single static dictionary for the FirstTimeAndSettings section. WithEnvironment
        /// edits it in place, and the tests read the expected URLs, project id and source id from
        /// it.
        /// </summary>
        private static readonly Dictionary<string, string> Ini = App.Configuration.Section("FirstTimeAndSettings");

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test in the
        /// class.
        /// </summary>
        public SettingsTests(ServerFixture fixture)
        {
            // As TvvAnalytics sets the engine: each event is a bundle.
            Analytics.MinimumBundleSize = 1;
            Analytics.MaximumBundlesInCache = 1;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only the Bundle files are deleted, so LastEvent returns null until the test's
                // own action logs something.
                if (store.DirectoryExists("InAppAnalytics"))
                    foreach (string file in store.GetFileNames("InAppAnalytics/Bundle*")) store.DeleteFile("InAppAnalytics/" + file);
            }
            // Usage data starts as on, the state the toggle checks and the analytics assertions
            // below expect unless a test changes it.
            Store(UsageData, true);
            // This clears any survey configuration left over from an earlier test, since the
            // feedback test checks Current after opening the survey.
            NPSConfig.Current = null;
        }

        private static void Store(string key, bool value) => new IsolatedStorageManager().SaveSettings(key, value);

        /// <summary>
        /// Unlike a plain read, this fails the test when the key is missing, instead of quietly
        /// returning the false default.
        /// </summary>
        private static bool Stored(string key)
        {
            bool value = false;
            // The value is passed by ref, so the false initial value survives only if the read
            // fails, and then the assertion has already failed.
            Assert.True(new IsolatedStorageManager().TryReadSettings(key, ref value));
            return value;
        }

        /// <summary>
        /// FindName looks the name up in the page's XAML namescope. The cast throws if the element
        /// has another type.
        /// </summary>
        private static T Find<T>(PhoneApplicationPage page, string name) => (T)page.FindName(name);

        private static string Text(PhoneApplicationPage page, string name) => Find<TextBlock>(page, name).Text;

        /// <summary>
        /// This raises the button's click the way a tap would. Every caller runs it inside
        /// host.OnUi, on the UI thread.
        /// </summary>
        private static void Tap(PhoneApplicationPage page, string button) => Find<ButtonBase>(page, button).RaiseClick();

        // The engine's latest event (each is a bundle of its own): name, screen and details.
        private static Dictionary<string, string> LastEvent()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The file name that sorts last is taken as the newest bundle, and with one event
                // per bundle it holds the latest event.
                string file = store.GetFileNames("InAppAnalytics/Bundle*").OrderBy(f => f).LastOrDefault();
                // A null result means nothing was logged since the constructor's cleanup, and
                // several tests assert exactly that.
                if (file == null) return null;
                XElement entry;
                using (Stream stream = store.OpenFile("InAppAnalytics/" + file, FileMode.Open))
                    entry = XDocument.Load(stream).Descendants().Last(e => e.Name.LocalName == "AnalyticsEntry");
                // In each KeyValueOfstringstring pair, the first child becomes the key and the
                // last child the value. A repeated key would make ToDictionary throw.
                var result = entry.Descendants().Where(e => e.Name.LocalName == "KeyValueOfstringstring")
                    .ToDictionary(e => e.Elements().First().Value, e => e.Elements().Last().Value);
                // The entry's own fields go under parenthesised keys such as "(Kind)", so they
                // cannot collide with detail keys like score or email. Single throws if a field is
                // missing or repeated.
                foreach (string field in new[] { "Kind", "Name", "Screen" })
                    result["(" + field + ")"] = entry.Elements().Single(e => e.Name.LocalName == field).Value;
                return result;
            }
        }

        // The steps with NPSEnvironment set to the value (null: none).
        private static void WithEnvironment(string value, Action steps)
        {
            // The old value is read before any change so the finally block can restore it. The
            // indexer throws KeyNotFoundException if the section has no such key.
            string before = Ini["NPSEnvironment"];
            if (value == null) Ini.Remove("NPSEnvironment");
            else Ini["NPSEnvironment"] = value;
            // Restoring in finally keeps the original environment for later tests even when an
            // assertion inside steps fails.
            try { steps(); }
            finally { Ini["NPSEnvironment"] = before; }
        }

        // Taps the button of that name; returns the page it opens.
        private static T Via<T>(AppHost host, PhoneApplicationPage page, string button) where T : PhoneApplicationPage
        {
            // Only the tap runs on the UI thread. Shown<T> is called afterwards, from the test
            // thread.
            host.OnUi(() => Tap(page, button));
            return host.Shown<T>();
        }

        [Fact]
        public void SettingsShowTheStoredStatesWithTheirDefaultsAndTheVersion()
        {
            // The warning is stored as off while the usage data key is removed, so one label shows
            // a stored value and the other falls back to its default of ON.
            Store(Warning, false);
            IsolatedStorageSettings.ApplicationSettings.Remove(UsageData);
            using (var host = new AppHost())
            {
                var page = host.Open<SettingsPage>(Settings);
                host.OnUi(() =>
                {
                    Assert.Equal("OFF", Text(page, "NotificationsStatusLabel"));
                    Assert.Equal("ON", Text(page, "UsageDataStatusLabel"));
                    Assert.Equal("VERSION " + AppVersion.ClientVersion(), Text(page, "VersionLabel"));
                    Assert.Equal(new[] { "video content channels", "SETTINGS", "NOTIFICATIONS", "USAGE DATA", "FEEDBACK", "Help us to make the app better, send us your feedback.", "ABOUT" },
                        new[] { "ApplicationTitle", "PageTitle", "NotificationsLabel", "UsageDataLabel", "FeedbackLabel", "FeedbackDescription", "AboutLabel" }.Select(n => Text(page, n)));
                });
            }
        }

        /// <summary>
        /// A null row removes the key and "STAGE" is an unrecognised value. Both must end the app
        /// with a configuration error that names only NPSEnvironment.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("STAGE")]
        public void AMissingOrUnknownNpsEnvironmentIsTheConfigurationError(string environment)
        {
            WithEnvironment(environment, () =>
            {
                using (var host = new AppHost())
                {
                    // The settings page never gets as far as being shown here, so the test waits
                    // for the host to record how the app ended.
                    host.OnUi(() => host.Frame.Navigate(new Uri(Settings, UriKind.Relative)));
                    host.WaitFor(() => host.Ended.Count > 0);
                    // Single also checks that exactly one ending was recorded.
                    var error = Assert.IsType<ViewModelBase.ConfigurationException>(host.Ended.Single());
                    Assert.Equal(new[] { "NPSEnvironment" }, error.Settings);
                }
            });
        }

        [Fact]
        public void TheCellularWarningToggleWritesTheSettingThatThePlayerFollows()
        {
            // The warning is stored as on, so the toggle must start checked.
            Store(Warning, true);
            using (var host = new AppHost())
            {
                var settings = host.Open<SettingsPage>(Settings);
                var page = Via<NotificationsSettingsPage>(host, settings, "Notifications");
                host.OnUi(() =>
                {
                    Assert.Equal(new[] { "SETTINGS", "NOTIFICATIONS", "Notification setting will allow you to be notified when a new episodes become available." },
                        new[] { "ApplicationTitle", "PageTitle", "NotificationsWarningTitle" }.Select(n => Text(page, n)));
                    var toggle = Find<ToggleSwitch>(page, "NotificationsToggleSwitch");
                    Assert.True(toggle.IsChecked);
                    toggle.IsChecked = false;
                    Assert.Equal("OFF", toggle.Content);
                });
                // This runs after the OnUi block has returned, so the toggle's change has already
                // been saved.
                Assert.False(Stored(Warning));
                host.OnUi(() => host.Frame.PressBack());
                // Back returns to the same SettingsPage instance, and its status label must
                // refresh to OFF.
                host.WaitFor(() => host.Frame.Content == settings && Text(settings, "NotificationsStatusLabel") == "OFF");

                // On cellular data the player now opens without the warning.
                bool played = false;
                // The network type is switched to cellular only around the call and set back to
                // wireless in finally, so later tests see Wi-Fi again.
                NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
                // A fresh view model reads the stored warning setting. With that setting off, the
                // continuation runs during the OnUi call and sets played.
                try { host.OnUi(() => new NotificationsSettingsViewModel(new IsolatedStorageManager()).ConfirmCellularAccess(() => played = true, null)); }
                finally { NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211; }
                Assert.True(played);
            }
        }

        [Fact]
        public void UsageDataOffStopsAnalyticsAcrossARestartAndOnStartsItAgain()
        {
            using (var host = new AppHost())
            {
                var settings = host.Open<SettingsPage>(Settings);
                var page = Via<UsageDataSettingsPage>(host, settings, "UsageData");
                host.OnUi(() =>
                {
                    Assert.Equal(new[] { "SETTINGS", "Usage data setting", "Allow us to use your personal data to improve your future use of our services and will allow us to contact you with related service announcements." },
                        new[] { "ApplicationTitle", "PageTitle", "UsageDataDescription" }.Select(n => Text(page, n)));
                    var toggle = Find<ToggleSwitch>(page, "UsageDataToggleSwitch");
                    Assert.True(toggle.IsChecked);
                    toggle.IsChecked = false;
                    Assert.Equal("OFF", toggle.Content);
                    Assert.Equal("PRIVACY POLICY", Find<ButtonBase>(page, "PrivacyPolicyHyperlink").Content);
                    Tap(page, "PrivacyPolicyHyperlink");
                });
                // Tapping the privacy link records its URI in the shared WebBrowserTask.Shown
                // list, which is locked wherever it is read or cleared.
                lock (WebBrowserTask.Shown) Assert.Equal(new Uri(Ini["PrivacyPolicyURL"]), WebBrowserTask.Shown.Last());
                Assert.False(Stored(UsageData));
                host.OnUi(() => host.Frame.PressBack());
                host.WaitFor(() => host.Frame.Content == settings && Text(settings, "UsageDataStatusLabel") == "OFF");
                // With usage data off, a launch must log nothing, so no bundle file exists.
                host.OnUi(() => PhoneApplicationService.Current.RaiseLaunching());
                Assert.Null(LastEvent());
            }

            // A second host stands for a restart. The stored off state must have disabled logging
            // before any page opens.
            using (var host = new AppHost())
            {
                Assert.False(Analytics.Instance().LoggingEnabled);
                var settings = host.Open<SettingsPage>(Settings);
                var page = Via<UsageDataSettingsPage>(host, settings, "UsageData");
                // Turning the toggle back on and then launching must log SessionStart as the
                // newest event.
                host.OnUi(() => Find<ToggleSwitch>(page, "UsageDataToggleSwitch").IsChecked = true);
                host.OnUi(() => host.Frame.PressBack());
                host.Shown<SettingsPage>();
                host.OnUi(() => PhoneApplicationService.Current.RaiseLaunching());
                Assert.Equal("SessionStart", LastEvent()["(Kind)"]);
            }
        }

        [Fact]
        public void FeedbackOpensTheSurveyWhoseAnswerIsLoggedAsNpsDataAndBackReturnsToSettings()
        {
            // The value "qa" must select the CI environment, which the logged answer also carries
            // as genericParameter2Value.
            WithEnvironment("qa", () =>
            {
                using (var host = new AppHost())
                {
                    var settings = host.Open<SettingsPage>(Settings);
                    var survey = Via<SurveyPage>(host, settings, "Feedback");
                    Assert.Equal(NPSConfig.NPSEnvironment.CI, NPSConfig.Current.Environment);
                    host.OnUi(() =>
                    {
                        // Index 9 is logged as score "9" below.
                        Find<ListBox>(survey, "ListBoxScore").SelectedIndex = 9;
                        Find<TextBox>(survey, "TextBoxFeedback").Text = "Plays well";
                        Find<TextBox>(survey, "TextBoxEmail").Text = "viewer@127.0.0.1";
                        Tap(survey, "ButtonSend");
                        // The sending title shows right after Send. The thanks title appears only
                        // when sending completes, and the test waits for it.
                        Assert.Equal(AppResources.NwwpNPSSendingPageTitleText, Text(survey, "TextBlockTitle"));
                    });
                    host.WaitFor(() => Text(survey, "TextBlockTitle") == AppResources.NwwpNPSThanksPageTitleText);

                    // The answer is logged under the service screen and carries the score, the
                    // text fields, the project and source ids from Ini, and the client version.
                    var answer = LastEvent();
                    Assert.Equal(NACConstants.EVENT_NAME, answer["(Name)"]);
                    Assert.Equal(NACConstants.SCREEN_NAME_SERVICE, answer["(Screen)"]);
                    Assert.Equal("9", answer["score"]);
                    Assert.Equal("Plays well", answer["feedback"]);
                    Assert.Equal("viewer@127.0.0.1", answer["email"]);
                    Assert.Equal(Ini["NPSProjectID"], answer["projectId"]);
                    Assert.Equal(Ini["NPSSourceID"], answer["sourceId"]);
                    Assert.Equal(AppVersion.ClientVersion().ToString(), answer["releaseVersion"]);
                    Assert.Equal("CI", answer["genericParameter2Value"]);

                    host.OnUi(() => host.Frame.PressBack());
                    host.Shown<SettingsPage>();
                }
            });
        }

        [Fact]
        public void TheSurveyAsksForAScoreFirstAndCutsFeedbackAtTheLimit()
        {
            using (var host = new AppHost())
            {
                // The survey is opened straight from NPSConfig's URI, without going through the
                // settings page.
                var survey = host.Open<SurveyPage>(NPSConfig.GetNavigationUri());
                host.OnUi(() =>
                {
                    // Pressing Send with no score selected only shows the prompt to tap a score,
                    // and the next assertion confirms nothing was logged.
                    Tap(survey, "ButtonSend");
                    Assert.Equal(AppResources.NwwpNPSPleaseTapToScoreText, Text(survey, "TextBlockNotes"));
                });
                Assert.Null(LastEvent());

                host.OnUi(() =>
                {
                    // Index 0 is logged as score "0", which shows that the list index is the score
                    // itself.
                    Find<ListBox>(survey, "ListBoxScore").SelectedIndex = 0;
                    // The feedback is 200 characters over MAX_FEEDBACK_TEXT_LENGTH, and the logged
                    // feedback must be cut to exactly that limit.
                    Find<TextBox>(survey, "TextBoxFeedback").Text = new string('x', NACConstants.MAX_FEEDBACK_TEXT_LENGTH + 200);
                    Tap(survey, "ButtonSend");
                });
                host.WaitFor(() => LastEvent() != null);
                Assert.Equal("0", LastEvent()["score"]);
                Assert.Equal(NACConstants.MAX_FEEDBACK_TEXT_LENGTH, LastEvent()["feedback"].Length);
            }
        }

        [Fact]
        public void HelpAndTheAboutLinksOpenTheBrowserAndAboutShowsTheVersion()
        {
            // Clearing the list first makes the final comparison cover only this test's browser
            // launches, in order.
            lock (WebBrowserTask.Shown) WebBrowserTask.Shown.Clear();
            using (var host = new AppHost())
            {
                var settings = host.Open<SettingsPage>(Settings);
                host.OnUi(() =>
                {
                    Assert.Equal("HELP & SUPPORT", Find<ButtonBase>(settings, "HelpAndSupport").Content);
                    Tap(settings, "HelpAndSupport");
                });
                var about = Via<AboutPage>(host, settings, "About");
                host.OnUi(() =>
                {
                    Assert.Equal(new[] { "SETTINGS", "ABOUT", "Video Content Channels version " + AppVersion.ClientVersion(), "Copyright notice and trademarks." },
                        new[] { "ApplicationTitle", "PageTitle", "ApplicationTitleAndVersion", "CopyrightNotice" }.Select(n => Text(about, n)));
                    Assert.Equal(new object[] { "SERVICE TERMS", "PRIVACY POLICY", "For enquiries & feedback, please see the support website" },
                        new[] { "NokiaServiceTerms", "NokiaPrivacyPolicy", "TechnicalSupport" }.Select(n => Find<ButtonBase>(about, n).Content));
                    foreach (string link in new[] { "NokiaServiceTerms", "NokiaPrivacyPolicy", "TechnicalSupport" })
                        Tap(about, link);
                });
                // The expected order is the help button's support URL, then the three About links
                // in the order they were tapped, so TechnicalSupportURL appears twice.
                lock (WebBrowserTask.Shown)
                    Assert.Equal(new[] { "TechnicalSupportURL", "NokiaServiceTermsURL", "PrivacyPolicyURL", "TechnicalSupportURL" }.Select(k => new Uri(Ini[k])),
                        WebBrowserTask.Shown);
            }
        }

        [Fact]
        public void TheNoticeOkOpensTheDeviceSurveyWhichEndsTheAppWhenDone()
        {
            using (var host = new AppHost())
            {
                // With msg=0 the notice's notes start with the WillNotStoreInformation1 text.
                var notice = host.Open<NotificationPage>(Notice + "?msg=0");
                host.OnUi(() =>
                {
                    Assert.Equal(AppResources.NwwpNPSFeedbackToNokiaDialogTitleText, Text(notice, "TextBlockTitle"));
                    Assert.StartsWith(AppResources.NwwpNokiaWillNotStoreInformation1Text + "\n\n", Text(notice, "TextBlockNotes"));
                    Tap(notice, "ButtonOk");
                });
                var survey = host.Shown<SurveyPage>();
                // Nothing is left to go back to after OK, so the survey is the only page in the
                // frame's history.
                Assert.False(host.Frame.CanGoBack);
                host.OnUi(() =>
                {
                    Find<ListBox>(survey, "ListBoxScore").SelectedIndex = 10;
                    Tap(survey, "ButtonSend");
                });
                // The OK button becomes visible once sending has finished.
                host.WaitFor(() => Find<ButtonBase>(survey, "ButtonOk").Visibility == Visibility.Visible);
                var answer = LastEvent();
                Assert.Equal(NACConstants.SCREEN_NAME_DEVICE, answer["(Screen)"]);
                // A survey opened from the notice is logged under the device screen with source
                // "notification" and without a projectId.
                Assert.Equal("notification", answer["source"]);
                Assert.False(answer.ContainsKey("projectId"));

                host.OnUi(() => Tap(survey, "ButtonOk"));
                host.WaitFor(() => host.Ended.Count > 0);
                // A null entry in Ended means the app ended without an exception.
                Assert.Null(host.Ended.Single());
            }
        }

        /// <summary>
        /// One row each: Cancel with msg=1, Back with msg=0, and no message at all, where the app
        /// must end on its own.
        /// </summary>
        [Theory]
        [InlineData("?msg=1", "cancel")]
        [InlineData("?msg=0", "back")]
        [InlineData("", null)]
        public void TheNoticeEndsTheAppOnCancelBackOrWithoutAMessage(string query, string action)
        {
            using (var host = new AppHost())
            {
                host.OnUi(() => host.Frame.Navigate(new Uri(Notice + query, UriKind.Relative)));
                // The wait accepts either a shown notice or an ending that has already been
                // recorded. In the empty-query row no button is pressed.
                host.WaitFor(() => host.Frame.Content is NotificationPage || host.Ended.Count > 0);
                var notice = (NotificationPage)host.Frame.Content;
                // With msg=1 the notes start with the updated-phone text instead.
                if (query == "?msg=1")
                    host.OnUi(() => Assert.StartsWith(AppResources.NwwpNokiaWillNotStoreInformationUpdatedPhoneText + "\n\n", Text(notice, "TextBlockNotes")));
                if (action == "cancel") host.OnUi(() => Tap(notice, "ButtonCancel"));
                if (action == "back") host.OnUi(() => host.Frame.PressBack());
                host.WaitFor(() => host.Ended.Count > 0);
                Assert.Null(host.Ended.Single());
            }
        }
    }
}
