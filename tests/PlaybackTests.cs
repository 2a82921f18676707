/*
 * Playback tests that run the app in an AppHost against the shared catalogue server and open the
 * player the way browsing pages do: a production is fetched by id and passed with MainPage's view
 * model. They then inspect the player page, its MediaElement, the analytics bundles, the hub's
 * recent plays, the watched-production history and any dialog left on the page underneath. The
 * constructor sets Wi-Fi and one event per analytics bundle, so the newest bundle holds the newest
 * event. Network type is a static setting that several tests change, so Dispose sets Wi-Fi again.
 * UI objects are read through OnUi or Get so that they are touched on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MediaApiServer;
using Microsoft.Devices;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Web.Media.SmoothStreaming;
using Nokia.InAppAnalytics;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient;
using Nokia.Media.VideoClient.Common.SmoothStreaming;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Pages;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels;
using Xunit;

namespace Tests;

/// <summary>The player opened as the browsing pages open it, from the main page, with a production fetched by id.</summary>
[Collection("app")]
public class PlaybackTests : IDisposable
{
    private readonly CatalogueServer server;

    public PlaybackTests(ServerFixture fixture)
    {
        server = fixture.Server;
        server.ResponseDelay = TimeSpan.Zero;
        // Each test starts on Wi-Fi unless it sets another network type itself.
        NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
        // As the app sets them: each event in a bundle of its own.
        Analytics.MinimumBundleSize = 1;
        // Keeping a single bundle in the cache makes NewestAnalyticsBundle contain just the event
        // that was logged last.
        Analytics.MaximumBundlesInCache = 1;
        Analytics.Instance().LoggingEnabled = true;
    }

    /// <summary>
    /// Sets Wi-Fi again after tests that switched to cellular, unknown or no network.
    /// </summary>
    public void Dispose() => NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;

    /// <summary>
    /// Keeps only the data; an unknown id or a failed request yields null.
    /// </summary>
    private static ProductionEntity Fetch(string id) =>
        CatalogueClientTests.Call<ProductionEntity>(done => App.ApiClient.GetProductionEntity(id, (p, e) => done(p, e))).Item1;

    /// <summary>
    /// Reuses the MainPage already shown; otherwise 'as' gives null and MainPage is opened.
    /// </summary>
    private static MainPage Home(AppHost host) => host.Frame.Content as MainPage ?? host.Open<MainPage>("/Pages/MainPage.xaml");

    private static void OpenPlayer(AppHost host, ProductionEntity production)
    {
        MainPage main = Home(host);
        host.OnUi(() =>
        {
            // The source screen is set before opening, so the mediaStreamOpen event reports
            // territoryFeaturedScreen.
            App.TvvAnalyticsInstance.MediaOpenSourceScreen = TvvAnalytics.TerritoryFeaturedScreen;
            // The main page's view model is passed as the view model that opens the player.
            VideoPlayerPageBase.OpenPlayerPage(production, (ViewModelBase)main.DataContext);
        });
    }

    private static PlayerPage Playing(AppHost host)
    {
        // Waits for the player page to be shown, then for playback to actually start.
        PlayerPage page = host.Shown<PlayerPage>();
        host.WaitFor(() => Player(page).CurrentState == MediaElementState.Playing);
        return page;
    }

    /// <summary>
    /// Looks up the MediaElement named "Player" in the page's markup.
    /// </summary>
    private static MediaElement Player(PlayerPage page) => (MediaElement)page.FindName("Player");

    /// <summary>
    /// Throws an InvalidCastException if the logo image's source is not a BitmapImage.
    /// </summary>
    private static string Logo(VideoPlayerPageBase page) => ((BitmapImage)((Image)page.FindName("ProviderLogo")).Source).UriSource.AbsoluteUri;

    private static T Get<T>(AppHost host, Func<T> read)
    {
        // Runs the read on the UI thread. The value comes back only because OnUi has run the
        // delegate by the time it returns.
        T value = default(T);
        host.OnUi(() => value = read());
        return value;
    }

    // The visibility of the dialog's secondary message, checkbox and cancel button.
    private static Visibility[] Shown(MessageDialog dialog) =>
        new[] { "DialogSecondaryMessage", "DialogCheckbox", "CancelButton" }.Select(n => ((UIElement)dialog.FindName(n)).Visibility).ToArray();

    [Fact]
    public void ClearMediaPlaysFromItsAddressWithTheProviderLogoAnalyticsAndAHubEntry()
    {
        using var host = new AppHost();
        ProductionEntity production = Fetch("series-news-ep3");
        OpenPlayer(host, production);
        PlayerPage page = Playing(host);

        // Clear media plays straight from the production's media URL.
        Assert.Equal(production.ProductionMedia.Url, Player(page).Source.AbsoluteUri);
        Assert.Equal("http://127.0.0.1:8080/img/prov-northwind-176x99.png", Logo(page));
        Assert.Equal(ClientResources.PlayerPageAdvertisementLoadingLabel, ((TextBlock)page.FindName("AdvertisementLoading")).Text);
        // Waits for the open event to be logged. With one event per bundle, that bundle also holds
        // the production, provider, channel, series, screen and network details.
        host.WaitFor(() => AppHost.NewestAnalyticsBundle().Contains("mediaStreamOpen"));
        foreach (string detail in new[] { "territoryFeaturedScreen", "series-news-ep3", "prov-northwind", "chan-northwind-one", "series-news-season-1", "WirelessNetwork" })
            Assert.Contains(detail, AppHost.NewestAnalyticsBundle());
        MediaHistoryItem hub = null;
        // Reads RecentPlays under a lock on the list itself and finds the hub entry by its
        // PlayHistoryItemName context value.
        host.WaitFor(() => { lock (MediaHistory.RecentPlays) return (hub = MediaHistory.RecentPlays.LastOrDefault(i => i.PlayerContext["PlayHistoryItemName"] == "series-news-ep3")) != null; });
        Assert.Equal(production.Name, hub.Title);
        // The hub entry carries a non-empty image held in a MemoryStream.
        Assert.NotEmpty(((MemoryStream)hub.ImageStream).ToArray());
        // Back from the player returns to the main page.
        host.Frame.PressBack();
        host.Shown<MainPage>();
    }

    [Fact]
    public void TheControlsPlayPauseStepSeekAndHideAndBackStopsAndKeepsThePosition()
    {
        using var host = new AppHost();
        OpenPlayer(host, Fetch("series-news-ep4"));
        PlayerPage page = Playing(host);
        MediaElement player = Player(page);
        // The player controls are the single PlayerControl among LayoutRoot's children.
        PlayerControl controls = ((Grid)page.FindName("LayoutRoot")).Children.OfType<PlayerControl>().Single();
        Func<string, UIElement> part = name => (UIElement)controls.FindName(name);

        // The controls hide on their own once playback runs; a tap on the video shows them again.
        host.WaitFor(() => !controls.ControlsVisibility);
        host.OnUi(() => player.RaiseTap());
        Assert.True(Get(host, () => controls.ControlsVisibility));

        host.OnUi(() => part("PlayPause").RaiseTap());
        host.WaitFor(() => player.CurrentState == MediaElementState.Paused);
        // All steps run in one UI call while paused, so every position read comes from the taps
        // and the drag alone.
        double[] seconds = Get(host, () =>
        {
            double paused = page.CurrentPosition.TotalSeconds;
            part("Forward").RaiseTap();
            double forward = page.CurrentPosition.TotalSeconds;
            part("Rewind").RaiseTap();
            double rewound = page.CurrentPosition.TotalSeconds;
            part("PlayerSlider").RaiseMouseDrag(new Point(100, 0), new Point(330, 0));
            return new[] { paused, forward, rewound, page.CurrentPosition.TotalSeconds };
        });
        // Forward moves by 29 seconds and rewind back by 7, compared to 3 decimal places.
        Assert.Equal(seconds[0] + 29, seconds[1], 3);
        Assert.Equal(seconds[1] - 7, seconds[2], 3);
        Assert.Equal(900, seconds[3], 3); // three quarters of the slider, of 20 minutes
        Assert.Equal(MediaElementState.Paused, player.CurrentState);
        // Position and duration are shown as minutes:seconds.
        Assert.Equal(new[] { "15:00", "20:00" }, Get(host, () => new[] { "CurrentTime", "TotalTime" }.Select(n => ((TextBlock)part(n)).Text).ToArray()));

        host.OnUi(() => part("PlayPause").RaiseTap());
        // Resumes playback, waits until it has moved past 900 seconds, then pauses again and keeps
        // that position.
        host.WaitFor(() => page.CurrentPosition.TotalSeconds > 900);
        host.OnUi(() => part("PlayPause").RaiseTap());
        host.WaitFor(() => player.CurrentState == MediaElementState.Paused);
        double left = Get(host, () => page.CurrentPosition.TotalSeconds);
        host.Frame.PressBack();
        host.Shown<MainPage>();
        // Leaving the player stops playback, turns idle detection back on and stores the paused
        // position as the newest history entry.
        Assert.Equal(MediaElementState.Stopped, player.CurrentState);
        Assert.Equal(IdleDetectionMode.Enabled, PhoneApplicationService.Current.UserIdleDetectionMode);
        WatchedProductionEntity last = Get(host, () => App.WatchedProductionHistory[0]);
        Assert.Equal("series-news-ep4", last.EntityId);
        Assert.Equal(left, last.SecondsPlayed.Value, 3);
    }

    [Fact]
    public void PlayingResumesAtTheStoredPositionAndTheEndGoesBackAndClearsIt()
    {
        using var host = new AppHost();
        ProductionEntity production = Fetch("series-news-ep5");
        // A stored position of 1000 seconds is added before opening, so the player starts there.
        host.OnUi(() => App.WatchedProductionHistory.Add(new WatchedProductionEntity(production, 1000)));
        OpenPlayer(host, production);
        PlayerPage page = Playing(host);
        // The upper bound leaves up to 10 seconds of playback before the read.
        Assert.InRange(Get(host, () => page.CurrentPosition.TotalSeconds), 1000, 1010);

        // Seeking to 0.2 seconds before the end lets playback finish, which returns to the main
        // page by itself.
        host.OnUi(() => page.CurrentPosition = page.TotalDuration.TimeSpan - TimeSpan.FromSeconds(0.2));
        host.Shown<MainPage>();
        WatchedProductionEntity last = Get(host, () => App.WatchedProductionHistory[0]);
        Assert.Equal("series-news-ep5", last.EntityId);
        // Playing to the end clears the stored position, so the entry has no seconds.
        Assert.Null(last.SecondsPlayed);
        // The close event for this production is the newest logged event.
        Assert.Contains("mediaStreamClose", AppHost.NewestAnalyticsBundle());
        Assert.Contains("series-news-ep5", AppHost.NewestAnalyticsBundle());

        // Played again: from the start, in one player page.
        OpenPlayer(host, production);
        page = Playing(host);
        // With no stored position left, playback starts near zero.
        Assert.InRange(Get(host, () => page.CurrentPosition.TotalSeconds), 0, 10);
        Assert.Single(host.Frame.BackStack);
        host.Frame.PressBack();
        host.Shown<MainPage>();
    }

    [Theory]
    [InlineData(NetworkInterfaceType.Wireless80211, 1000000)] // 1.4 Mbit/s is within the cap but 848 wide; 2.2 Mbit/s is over it
    [InlineData(NetworkInterfaceType.Unknown, 350000)] // 700 kbit/s is over the cap of other networks
    public void SmoothStreamingPlaysTheBestTrackWithinTheNetworksCapAnd720x480(NetworkInterfaceType network, int bitrate)
    {
        using var host = new AppHost();
        ProductionEntity production = Fetch("series-harbour-ep1");
        // The main page is opened before the request log is cleared, so its requests stay out of
        // the log.
        Home(host);
        server.ClearRequestLog();
        NetworkInterface.NetworkInterfaceType = network;
        OpenPlayer(host, production);
        // Smooth Streaming media opens SmoothPlayerPage rather than PlayerPage.
        SmoothPlayerPage page = host.Shown<SmoothPlayerPage>();
        Assert.Equal("http://127.0.0.1:8080/img/prov-northwind-176x99.png", Logo(page));
        var player = (SmoothStreamingMediaElement)page.FindName("SmoothStreamingPlayer");
        host.WaitFor(() => player.CurrentState == SmoothStreamingMediaElementState.Playing);
        // Single fails if fragments of any other quality level were requested, so only the chosen
        // bitrate may be fetched.
        Assert.Equal("GET /ss/series-harbour-ep1.ism/QualityLevels(" + bitrate + ")/Fragments(video=0)",
            Assert.Single(server.RequestLog, r => r.Contains("Fragments(video=")));
        host.Frame.PressBack();
        host.Shown<MainPage>();
    }

    [Fact]
    public void TheChosenTracksAreTheLargestGroupOfOneSize()
    {
        // Creates an instance through a non-public constructor by reflection.
        static T Make<T>(params object[] args) => (T)Activator.CreateInstance(typeof(T), BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
        // Bitrates go 300000 to 700000 in steps of 100000, so the two 720x480 tracks are 600000
        // and 700000, and all five are under the 1000000 cap.
        var tracks = new[] { "480x272", "480x272", "640x360", "720x480", "720x480" }.Select((size, i) => Make<TrackInfo>((ulong)(300000 + i * 100000),
            (IDictionary<string, string>)new Dictionary<string, string> { ["MaxWidth"] = size.Split('x')[0], ["MaxHeight"] = size.Split('x')[1] })).ToList();
        // The lone 640x360 group is dropped, not joined to the 720x480 tracks after it.
        Assert.Equal(tracks.Skip(3), new SmoothStreamingMediaChooser().ChooseMedia(Make<StreamInfo>(MediaStreamType.Video, (IList<TrackInfo>)tracks), 1000000));
    }

    [Theory]
    [InlineData("series-news-ep6", NetworkInterfaceType.Wireless80211, "GET /media/missing.mp4")] // media the server does not have
    [InlineData("series-fjord-ep1", NetworkInterfaceType.Wireless80211, "POST /playready/rightsmanager.asmx?cid=")] // the licence is refused
    [InlineData("series-harbour-ep2", NetworkInterfaceType.None, "GET /ss/series-harbour-ep2.ism/Manifest")] // no track within a cap of 0
    public void PlaybackThatCannotGoOnGoesBackAndThePreviousPageShowsTheError(string id, NetworkInterfaceType network, string request)
    {
        using var host = new AppHost();
        ProductionEntity production = Fetch(id);
        // Only the first row points the media at a file the server does not have.
        if (request.Contains("missing")) production.ProductionMedia.Url = "http://127.0.0.1:8080/media/missing.mp4";
        MainPage main = Home(host);
        // The log is cleared after the main page opens, so it holds only the player's requests.
        server.ClearRequestLog();
        NetworkInterface.NetworkInterfaceType = network;
        OpenPlayer(host, production);
        var dialog = (MessageDialog)main.DialogService.MessageDialog;
        host.WaitFor(() => dialog.DialogModel.IsVisible);
        // The player has gone away again, leaving the main page, whose dialog shows the error.
        Assert.Same(main, host.Frame.Content);
        Assert.Equal(ClientResources.PlayerPageUnableToPlayTitle, Get(host, () => ((TextBlock)dialog.FindName("DialogTitle")).Text));
        // The error dialog shows only its title, message and confirm button.
        Assert.Equal(new[] { Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed }, Get(host, () => Shown(dialog)));
        // The expected request reached the server, showing where playback stopped.
        Assert.Contains(server.RequestLog, r => r.StartsWith(request));
        // Playback that failed adds nothing to the watch history.
        Assert.False(Get(host, () => App.WatchedProductionHistory.Contains(new WatchedProductionEntity(production))));
    }

    [Theory]
    [InlineData(NetworkInterfaceType.MobileBroadbandGsm, true, "tick and continue")]
    [InlineData(NetworkInterfaceType.MobileBroadbandCdma, true, "go back")]
    [InlineData(NetworkInterfaceType.MobileBroadbandGsm, false, null)]
    [InlineData(NetworkInterfaceType.Wireless80211, true, null)]
    public void OnCellularDataTheWarningAsksFirstUnlessItIsOff(NetworkInterfaceType network, bool warning, string answer)
    {
        using var host = new AppHost();
        ProductionEntity production = Fetch("series-news-ep7");
        MainPage main = Home(host);
        // Sets the stored warning flag on the UI thread before opening.
        host.OnUi(() => IsolatedStorageSettings.ApplicationSettings["CellularStreamingWarning"] = warning);
        NetworkInterface.NetworkInterfaceType = network;
        OpenPlayer(host, production);
        var dialog = (MessageDialog)main.DialogService.MessageDialog;
        // The dialog shows only on cellular with the warning on. Wi-Fi, or the warning turned off,
        // goes straight to playback.
        Assert.Equal(answer != null, Get(host, () => dialog.DialogModel.IsVisible));
        if (answer != null)
        {
            host.OnUi(() =>
            {
                Assert.Equal(new object[] { ClientResources.CellularNetworkWarningTitle, ClientResources.GeneralContinueButtonLabel, ClientResources.GeneralGoBackButtonLabel },
                    new[] { ((TextBlock)dialog.FindName("DialogTitle")).Text, ((Button)dialog.FindName("ConfirmButton")).Content, ((Button)dialog.FindName("CancelButton")).Content });
                // The warning shows its checkbox and go-back button, but no secondary message.
                Assert.Equal(new[] { Visibility.Collapsed, Visibility.Visible, Visibility.Visible }, Shown(dialog));
                ((CheckBox)dialog.FindName("DialogCheckbox")).IsChecked = answer == "tick and continue";
                ((UIElement)dialog.FindName(answer == "go back" ? "CancelButton" : "ConfirmButton")).RaiseTap();
            });
        }
        // Going back closes the dialog and leaves the main page shown, with no player.
        if (answer == "go back")
        {
            host.WaitFor(() => !dialog.DialogModel.IsVisible);
            Assert.Same(main, host.Frame.Content);
        }
        else
        {
            Playing(host);
            host.Frame.PressBack();
            host.Shown<MainPage>();
        }
        // Only ticking the box and continuing turns the flag off: true, true, false and true for
        // the four rows.
        Assert.Equal(warning && answer != "tick and continue", Get(host, () => (bool)IsolatedStorageSettings.ApplicationSettings["CellularStreamingWarning"]));
    }

    [Fact]
    public void TheHistoryKeepsTheNewestFirstOneEntryPerProductionAndAtMost24()
    {
        using var host = new AppHost();
        // Fetches pages 0 and 1 of 20, which gives enough productions for the 25 adds below.
        var productions = Enumerable.Range(0, 2).SelectMany(page => CatalogueClientTests.Call<EntityList<ProductionEntity>>(done =>
            App.ApiClient.GetProviderProductions("prov-northwind", page, 20, (data, error) => done(data, error))).Item1).ToList();
        var entries = Get(host, () =>
        {
            IWatchedProductionHistory history = App.WatchedProductionHistory;
            // Clears the history first, so earlier tests' entries do not count.
            history.Clear();
            // Adds 25 entries against a limit of 24, so the oldest one, index 0, is dropped.
            foreach (ProductionEntity production in productions.Take(25)) history.Add(new WatchedProductionEntity(production, 10));
            history.Add(new WatchedProductionEntity(productions[5], 20));
            // Adding index 5 again moves it to the front and keeps the newest position, 30, in a
            // single entry.
            history.Add(new WatchedProductionEntity(productions[5], 30));
            return history.Select(p => p.EntityId + "@" + p.SecondsPlayed).ToList();
        });
        // Expected: index 5 at 30 seconds, then 24 down to 1 without 5 at 10 seconds, which is 24
        // entries.
        var expected = new[] { 5 }.Concat(Enumerable.Range(1, 24).Reverse().Where(i => i != 5))
            .Select(i => productions[i].EntityId + "@" + (i == 5 ? 30 : 10));
        Assert.Equal(expected, entries);
    }

    [Fact]
    public void TheWatchHistoryIsKeptAcrossAStartAndAHubRelaunchResumesTheProduction()
    {
        using (var host = new AppHost())
        {
            OpenPlayer(host, Fetch("series-news-ep8"));
            PlayerPage page = Playing(host);
            // Sets the position to 300 seconds, so leaving the player stores it.
            host.OnUi(() => page.CurrentPosition = TimeSpan.FromSeconds(300));
            host.Frame.PressBack();
            host.Shown<MainPage>();
            // Earlier apps' histories save themselves when collected: after this only the closing writes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Deletes the file, so whatever is found later must have been written when the app
            // closed.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                if (store.FileExists("WatchedProductionHistory.xml")) store.DeleteFile("WatchedProductionHistory.xml");
            // Back from the main page ends the app; waiting for Ended lets the closing save
            // finish.
            host.Frame.PressBack();
            host.WaitFor(() => host.Ended.Count > 0);
        }

        // A new start reads the history from the file again.
        Action newStart = () => typeof(WatchedProductionHistory).GetField("historyContent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Clears the static history content by reflection, then builds a history on the UI thread
        // so it loads from the file, as on a new start.
        AppHost.Ui.Invoke(() =>
        {
            newStart();
            new WatchedProductionHistory();
        });
        using (var host = new AppHost())
        {
            // The entry read back keeps its id, a position of 300 to 302 seconds and the provider
            // logo address.
            WatchedProductionEntity watched = Get(host, () => App.WatchedProductionHistory[0]);
            Assert.Equal("series-news-ep8", watched.EntityId);
            Assert.InRange(watched.SecondsPlayed.Value, 300, 302);
            Assert.Equal("http://127.0.0.1:8080/img/prov-northwind-176x99.png", watched.ProviderLogoUri);

            // A PlayHistoryItemName with no history entry leaves the main page open.
            host.Open<MainPage>("/Pages/MainPage.xaml?PlayHistoryItemName=never-watched");
            // A name that is in the history opens the player and resumes at the stored position.
            host.OnUi(() => host.Frame.Navigate(new Uri("/Pages/MainPage.xaml?PlayHistoryItemName=series-news-ep8", UriKind.Relative)));
            PlayerPage page = Playing(host);
            Assert.InRange(Get(host, () => page.CurrentPosition.TotalSeconds), watched.SecondsPlayed.Value, watched.SecondsPlayed.Value + 10);
            host.Frame.PressBack();
            host.Shown<MainPage>();
            Assert.Single(host.Frame.BackStack); // the main page opened first; the player is dropped
        }

        // A file cut short by a save that never finished is read as an empty history.
        using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
        using (var writer = new StreamWriter(store.OpenFile("WatchedProductionHistory.xml", FileMode.Create)))
            writer.Write("<WatchedProductionHistory><WatchedProductionHistoryItem><Name>Harb");
        // Clears the static content again, so the new history reads the truncated file and comes
        // out empty.
        AppHost.Ui.Invoke(() =>
        {
            newStart();
            Assert.Empty(new WatchedProductionHistory());
        });
    }
}
