/*
 * Covers app start-up: the session and analytics events, the device check, the client version
 * check with its mandatory and optional outcomes, the terms page shown until this version is
 * accepted, and saving the watch history on deactivation. Before each test the catalogue server's
 * client versions are reset, usage data is on, version "1.0" counts as accepted and no optional
 * update is stored. InitPage's device check ends the app on the emulator.
 * StartBehindTheDeviceCheck therefore lets that happen and then runs the update check itself,
 * handing the result to the page's own handler, so the page's navigation after the check can still
 * be observed.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MediaApiServer;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.Media.Video.Versioning;
using Nokia.Media.Video.Versioning.EventArguments;
using Nokia.Media.VideoClient;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Pages;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the "app" collection, so these tests never run alongside SettingsTests that use the
    /// same storage and server.
    /// </summary>
    [Collection("app")]
    public class StartUpTests
    {
        private readonly CatalogueServer server;
        private readonly IsolatedStorageManager settings = new IsolatedStorageManager();

        public StartUpTests(ServerFixture fixture)
        {
            server = fixture.Server;
            // This resets the versions the server reports, because the update tests set them per
            // test.
            server.ResetClientVersions();
            settings.SaveSettings("UsageDataCollectionStatus", true);
            // The value "1.0" is treated as accepted for this build, so the terms page is skipped
            // unless a test changes it.
            settings.SaveSettings("LastAcceptedVersion", "1.0");
            // This removes any optional update stored earlier, so the update tests see only what
            // this run stores.
            settings.DeleteSettings(OptionalUpdateSettings.OptionalUpdateSettingsKey);
        }

        /// <summary>
        /// Opens InitPage, whose device check refuses the emulator, and then runs what the page
        /// runs behind that check: the update check with the app's id and version.
        /// </summary>
        private static void StartBehindTheDeviceCheck(AppHost host)
        {
            host.OnUi(() => host.Frame.Navigate(new Uri(InitPage.PageUri, UriKind.Relative)));
            host.WaitFor(() => host.Ended.Count > 0);
            // Clearing the device check's ending lets the caller's later checks of Ended see only
            // what follows the update check.
            host.Ended.Clear();
            host.OnUi(() =>
            {
                var checker = new EapiUpdateManager(App.ApiClient);
                // The page's UpdateCheckCompleted method is bound by name through reflection.
                // CreateDelegate throws if the page has no method with that name and a matching
                // signature.
                checker.CheckForUpdateCompleted += (EventHandler<ClientVersionsCheckCompletedEventArgs>)Delegate.CreateDelegate(
                    typeof(EventHandler<ClientVersionsCheckCompletedEventArgs>), host.Frame.Content, "UpdateCheckCompleted");
                // The check is sent with the manifest's product id and the running client version,
                // the same way the page would send them.
                checker.CheckForUpdate(AppManifestReader.ProductId(), AppVersion.ClientVersion().ToString());
            });
        }

        [Fact]
        public void TheAppStartsItsSessionAndTheDeviceCheckRefusesTheEmulator()
        {
            using (var host = new AppHost())
            {
                // The URI mapper and the watched history are already in place before any
                // navigation.
                Assert.IsType<NokiaTvUriMapper>(host.Frame.UriMapper);
                Assert.NotNull(App.WatchedProductionHistory);
                host.OnUi(() =>
                {
                    PhoneApplicationService.Current.RaiseLaunching();
                    host.Frame.Navigate(new Uri(InitPage.PageUri, UriKind.Relative));
                });
                host.WaitFor(() => host.Ended.Count > 0);

                // On the emulator the device check ends the app with this exact message, while the
                // InitPage is still showing.
                Assert.Equal("Execution only possible on a Nokia device.", Assert.IsType<InvalidOperationException>(host.Ended.Single()).Message);
                Assert.IsType<InitPage>(host.Frame.Content);
                Assert.Same(host.Frame, Application.Current.RootVisual);
                // The launch and the first page must already have logged StartUpScreen to the
                // analytics bundle.
                Assert.Contains("StartUpScreen", AppHost.NewestAnalyticsBundle());
            }
        }

        /// <summary>
        /// A test double: its two overrides feed the chosen manufacturer and device type into the
        /// inherited IsAllowedDevice.
        /// </summary>
        private class Device : DeviceStatusProvider
        {
            public string Manufacturer;
            public Microsoft.Devices.DeviceType Type;

            protected override string DeviceManufacturer()
            {
                return Manufacturer;
            }

            protected override Microsoft.Devices.DeviceType DeviceType()
            {
                return Type;
            }
        }

        /// <summary>
        /// Each row pairs a manufacturer with a device type. Only the first row, real hardware, is
        /// expected to pass.
        /// </summary>
        [Theory]
        [InlineData("Nokia", Microsoft.Devices.DeviceType.Device, true)]
        [InlineData("NOKIA", Microsoft.Devices.DeviceType.Emulator, false)]
        [InlineData("Microsoft", Microsoft.Devices.DeviceType.Emulator, false)]
        [InlineData("Other", Microsoft.Devices.DeviceType.Device, false)]
        public void TheDeviceCheckAllowsOnlyTheMakersOwnHardware(string manufacturer, Microsoft.Devices.DeviceType type, bool allowed)
        {
            Assert.Equal(allowed, new Device { Manufacturer = manufacturer, Type = type }.IsAllowedDevice());
        }

        [Fact]
        public void AMandatoryUpdateLeavesOnlyTheNoticeWhoseButtonOpensTheStore()
        {
            // The same version is reported for both version arguments, which makes the update
            // mandatory for this build.
            server.SetClientVersions(CatalogueServer.AppProductId, "1.1.0.0", "1.1.0.0");
            using (var host = new AppHost())
            {
                StartBehindTheDeviceCheck(host);
                var notice = host.Shown<MandatoryUpdateNotificationPage>();
                // An empty back stack leaves the notice as the only page.
                Assert.Empty(host.Frame.BackStack);
                OptionalUpdateSettings stored = null;
                // A mandatory update must not store an optional update setting.
                Assert.False(settings.TryReadSettings(OptionalUpdateSettings.OptionalUpdateSettingsKey, ref stored));

                host.OnUi(() =>
                {
                    Assert.Equal(new[] { "VIDEO CONTENT CHANNELS", "UPDATE", "To continue playing content you must update to the latest version of VIDEO CONTENT CHANNELS.", "Click Update to continue." },
                        new[] { "ApplicationTitle", "PageTitle", "UpdateInfo1Label", "UpdateInfo2Label" }.Select(n => ((TextBlock)notice.FindName(n)).Text));
                    var button = (Button)notice.FindName("ContinueButton");
                    Assert.Equal("CONTINUE", button.Content);
                    button.RaiseTap();
                });
                // The Continue button opens the store page, recorded under this text.
                Assert.Equal("Applications (this app)", MarketplaceDetailTask.Shown.Last());
            }
        }

        [Theory]
        [InlineData("1.1.0.0", true)]
        [InlineData("1.0.23.1", false)]
        public void ANewerOptionalVersionIsRememberedAndOfferedOnTheMainPage(string optional, bool offered)
        {
            // Only the first version varies by row. The second stays at 1.0.0.0.
            server.SetClientVersions(CatalogueServer.AppProductId, optional, "1.0.0.0");
            using (var host = new AppHost())
            {
                StartBehindTheDeviceCheck(host);
                var main = host.Shown<MainPage>();
                var viewModel = (MainViewModel)main.DataContext;
                // Whether an update is offered must match in the view model and in the stored
                // setting.
                Assert.Equal(offered, viewModel.OptionalUpdateAvailable);
                OptionalUpdateSettings stored = null;
                Assert.Equal(offered, settings.TryReadSettings(OptionalUpdateSettings.OptionalUpdateSettingsKey, ref stored));
                if (!offered) return;

                Assert.Equal("1.1.0.0", stored.Version);
                // The count is taken before the tap, so the assertion checks for exactly one new
                // store launch.
                int shown = MarketplaceDetailTask.Shown.Count;
                host.OnUi(() => ((UIElement)main.FindName("OptionalUpdateAvailableHyperlink")).RaiseTap());
                Assert.Equal(shown + 1, MarketplaceDetailTask.Shown.Count);
            }
        }

        [Theory]
        [InlineData("1.0", false)]
        [InlineData("0.9", true)]
        [InlineData(null, true)]
        public void TheTermsAreShownUntilThisVersionIsAcceptedAndThenLeaveTheBackStack(string accepted, bool needed)
        {
            // The null row deletes the key, meaning no version has ever been accepted.
            if (accepted == null) settings.DeleteSettings("LastAcceptedVersion");
            else settings.SaveSettings("LastAcceptedVersion", accepted);
            using (var host = new AppHost())
            {
                StartBehindTheDeviceCheck(host);
                if (!needed)
                {
                    host.Shown<MainPage>();
                    return;
                }
                var terms = host.Shown<FirstTimePage>();
                // Clearing the list leaves only the three links tapped below for the final
                // comparison.
                lock (WebBrowserTask.Shown) WebBrowserTask.Shown.Clear();
                host.OnUi(() =>
                {
                    Func<string, string> text = name => ((TextBlock)terms.FindName(name)).Text;
                    Assert.Equal("Welcome to Video Content Channels", text("FirstTimeWelcomeTitle"));
                    Assert.Equal(new[] { ClientResources.FirstTimePageFirstParagraphLabel, ClientResources.FirstTimePageSecondParagraphLabel, ClientResources.FirstTimePageThirdParagraphLabel },
                        new[] { "First", "Second", "Third" }.Select(n => text("ServiceTerms" + n + "Paragraph")));
                    var links = new[] { "LearnMoreOnlineHyperlink", "NokiaServiceTermsHyperlink", "PrivacyPolicyHyperlink" }.Select(n => (HyperlinkButton)terms.FindName(n)).ToList();
                    Assert.Equal(new object[] { "LEARN MORE ONLINE", "SERVICE TERMS", "PRIVACY POLICY" }, links.Select(l => l.Content));
                    links.ForEach(l => l.RaiseClick());
                    // Accept has no name of its own, so it is taken as the first child of
                    // ButtonGrid.
                    var accept = (Button)((Panel)terms.FindName("ButtonGrid")).Children[0];
                    Assert.Equal("ACCEPT", accept.Content);
                    accept.RaiseTap();
                });
                lock (WebBrowserTask.Shown)
                    Assert.Equal(new[] { "LearnMoreOnlineURL", "NokiaServiceTermsURL", "PrivacyPolicyURL" }.Select(k => new Uri(App.Configuration.Section("FirstTimeAndSettings")[k])),
                        WebBrowserTask.Shown);
                host.Shown<MainPage>();
                // Accepting stores "1.0", the same version that the "1.0" row treats as already
                // accepted.
                Assert.Equal("1.0", settings.ReadSettings<string>("LastAcceptedVersion"));
                // The terms page leaves the back stack, so Back from MainPage cannot return to it.
                Assert.Empty(host.Frame.BackStack);
            }
        }

        [Fact]
        public void DeactivationEndsTheSessionAndKeepsTheHistoryUntilTheAppComesBack()
        {
            using (var host = new AppHost())
            {
                host.Open<MainPage>("/Pages/MainPage.xaml");
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The history file is deleted so that finding it again afterwards proves
                    // deactivation wrote it.
                    store.DeleteFile("WatchedProductionHistory.xml");
                }
                host.OnUi(() => PhoneApplicationService.Current.RaiseDeactivated());
                // Deactivation logs SessionStop, activation logs SessionStart, and closing logs
                // SessionStop again.
                Assert.Contains("SessionStop", AppHost.NewestAnalyticsBundle());
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    Assert.True(store.FileExists("WatchedProductionHistory.xml"));
                }
                host.OnUi(() => PhoneApplicationService.Current.RaiseActivated());
                Assert.Contains("SessionStart", AppHost.NewestAnalyticsBundle());
                host.OnUi(() => PhoneApplicationService.Current.RaiseClosing());
                Assert.Contains("SessionStop", AppHost.NewestAnalyticsBundle());
            }
        }
    }
}
