/*
 * Drives the app as a user would, through an AppHost and the shared catalogue server, and checks
 * what its pages show, which requests reach the server and where each tap navigates. Every test
 * gets a new AppHost, and the Frame.Navigated handler records each navigation's URI. Helpers read
 * lists, rows and models inside host.OnUi so that UI objects are touched on the UI thread, and
 * they wait with host.WaitFor on a condition rather than a time. A test first takes a mark
 * (Navigations, server.RequestLog.Length) and then looks only at what came after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MediaApiServer;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Extensions;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Pages;
using Nokia.Media.VideoClient.Resources.Localization;
using Nokia.Media.VideoClient.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The browsing jobs (reference/jobs.md C-J), each tried as a user would on the stand-in frame:
    /// from the main page (past the device check), by taps on the pages' own elements, against the
    /// replacement catalogue server. "Plays" is the navigation to the player page; playing itself
    /// is another job's.
    /// </summary>
    [Collection("app")]
    public class BrowsingTests : IDisposable
    {
        /// <summary>
        /// These are the URIs that Plays expects as the first navigation after a tap. The smooth
        /// page is the one chosen for productions whose media is smooth streaming (see the
        /// latest-productions test).
        /// </summary>
        private const string PlayerPage = "/Pages/PlayerPage.xaml";
        private const string SmoothPlayerPage = "/Pages/SmoothPlayerPage.xaml";

        /// <summary>
        /// Shared by every test of the app collection, so each test undoes its changes to the
        /// server's settings and catalogue (see the constructor, Dispose and the providers paging
        /// test).
        /// </summary>
        private readonly CatalogueServer server;
        private readonly AppHost host;
        /// <summary>
        /// Holds each navigation's original URI in order, query string included; it is read through
        /// Navigations and NavigationsSince.
        /// </summary>
        private readonly List<string> navigated = new List<string>();

        /// <summary>
        /// The fixture's server outlives a test, so its delay and failure hook are reset here
        /// before the app starts. The Navigated handler is added before any navigation, so the
        /// first page is recorded too.
        /// </summary>
        public BrowsingTests(ServerFixture fixture)
        {
            server = fixture.Server;
            server.ResponseDelay = TimeSpan.Zero;
            server.FailRequests = null;
            host = new AppHost();
            host.Frame.Navigated += (sender, e) => navigated.Add(e.Uri.OriginalString);
            host.OnUi(() => App.WatchedProductionHistory.Clear());
        }

        /// <summary>
        /// FailRequests is cleared before host.Dispose lets the work still queued on the UI thread
        /// run, so that work meets a working server rather than this test's failures.
        /// </summary>
        public void Dispose()
        {
            server.FailRequests = null;
            host.OnUi(() => App.WatchedProductionHistory.Clear());
            host.Dispose();
        }

        // ---------------------------------------------------------------- helpers

        private MainPage OpenMainPage()
        {
            // The wait ends only when both lists have items and loading is over. If requests fail,
            // WaitFor asserts after its 30 seconds; for that reason the error test opens the page
            // through host.Open instead.
            MainPage page = host.Open<MainPage>(MainPage.PageUri);
            MainViewModel model = Model<MainViewModel>(page);
            host.WaitFor(() => model.TerritoryFeaturedProductions.Count > 0 && model.Providers.Count > 0 && !model.IsLoadingData);
            return page;
        }

        /// <summary>From the main page, a tap on the provider of that name in the providers list.</summary>
        private ProviderPage OpenProvider(string name)
        {
            // The provider is chosen by a title tap (false) on its row. The wait ends on either
            // rows or an error message, so a provider with no productions, such as Archive Vault,
            // returns through its error text.
            MainPage main = OpenMainPage();
            ListBox providers = Element<ListBox>(main, "ProvidersList");
            Tap(Row(providers, IndexOf(providers, item => ((ProviderEntity)item).Name == name)), false);
            ProviderPage page = host.Shown<ProviderPage>();
            ProviderViewModel model = Model<ProviderViewModel>(page);
            host.WaitFor(() => model.ProviderProductions.Count > 0 || model.ProviderProductionsErrorMessage != string.Empty);
            return page;
        }

        /// <summary>
        /// Throws InvalidCastException when the page's DataContext is not a T.
        /// </summary>
        private static T Model<T>(FrameworkElement page)
        {
            return (T)page.DataContext;
        }

        private static T Element<T>(FrameworkElement page, string name)
        {
            return (T)page.FindName(name);
        }

        /// <summary>
        /// Searches on the UI thread and stops at the first match: with matches at rows 3 and 7,
        /// found becomes 3 and the loop condition ends the search. Null items (rows whose page has
        /// not arrived) are skipped. If nothing matches, the assertion names the list.
        /// </summary>
        private int IndexOf(ListBox list, Func<object, bool> match)
        {
            int found = -1;
            host.OnUi(() =>
            {
                for (int i = 0; i < list.Items.Count && found < 0; i++)
                {
                    if (list.Items[i] != null && match(list.Items[i])) found = i;
                }
            });
            Assert.True(found >= 0, "No such item in " + list.Name + ".");
            return found;
        }

        /// <summary>
        /// Items.Count can include rows that are not loaded yet: the providers list reports 25
        /// after a single request for its first page.
        /// </summary>
        private int Count(ItemsControl list)
        {
            int count = 0;
            host.OnUi(() => count = list.Items.Count);
            return count;
        }

        /// <summary>The item the list shows in that row (read as the list reads it, on the UI thread).</summary>
        private T Item<T>(ItemsControl list, int index)
        {
            // Reading a row's item can make the list ask for that row's page. A row that is not
            // loaded yet gives null; the error-dialog test relies on both effects when it reads
            // row 25.
            T item = default(T);
            host.OnUi(() => item = (T)list.Items[index]);
            return item;
        }

        private List<T> Items<T>(ItemsControl list)
        {
            var items = new List<T>();
            host.OnUi(() => items.AddRange(list.Items.Cast<T>()));
            return items;
        }

        /// <summary>The element and every element it holds, as the visual tree has them.</summary>
        private static IEnumerable<DependencyObject> Within(DependencyObject element)
        {
            // Walks depth first, visiting an element before its children. It is lazy, so it has to
            // be enumerated on the UI thread, as its callers do inside host.OnUi.
            yield return element;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foreach (DependencyObject inner in Within(VisualTreeHelper.GetChild(element, i))) yield return inner;
            }
        }

        /// <summary>
        /// The row that the list shows at index, built as the phone builds a row it shows: the
        /// ListItemControl of its template, or null while its item has not arrived (on the UI thread).
        /// </summary>
        private static ListItemControl RowAt(ItemsControl list, int index)
        {
            return list.ItemContainerGenerator.ContainerFromIndex(index).FindFirstElementOrDefault<ListItemControl>();
        }

        private ListItemControl Row(ItemsControl list, int index)
        {
            ListItemControl row = null;
            // Building a row reads its item, so asking for row 19 (the last of a 20-row page)
            // makes the list request the next page.
            host.OnUi(() => row = RowAt(list, index));
            return row;
        }

        /// <summary>The A-Z list's row of the show, once the list is scrolled to it.</summary>
        private ListItemControl Row(LongListSelector list, SeriesEntity show)
        {
            ListItemControl row = null;
            host.OnUi(() =>
            {
                // ScrollTo comes first so that the show's row exists in the tree. Single fails if
                // no row, or more than one, has the show as its DataContext.
                list.ScrollTo(show);
                row = Within(list).OfType<ListItemControl>().Single(r => r.DataContext == show);
            });
            return row;
        }

        /// <summary>The titles of all the list's rows.</summary>
        private List<string> Titles(ItemsControl list)
        {
            var titles = new List<string>();
            // Builds every row, so it suits only lists whose items have all arrived; a row that is
            // still null makes .Title throw.
            host.OnUi(() => titles.AddRange(Enumerable.Range(0, list.Items.Count).Select(i => RowAt(list, i).Title)));
            return titles;
        }

        /// <summary>The A-Z list's jump tiles, one a letter, as the list shows them when they are opened.</summary>
        private List<Border> Tiles(LongListSelector list)
        {
            var tiles = new List<Border>();
            host.OnUi(() =>
            {
                // DisplayAllGroups opens the jump list so the tiles are in the tree. Every Border
                // under the list is then taken as a tile, which the provider test checks by
                // counting 26.
                list.DisplayAllGroups();
                tiles.AddRange(Within(list).OfType<Border>());
            });
            return tiles;
        }

        private static string Letter(Border tile)
        {
            // The cast throws if a tile's Child is not its TextBlock.
            return ((TextBlock)tile.Child).Text;
        }

        /// <summary>The user's tap on the row's thumbnail (its image) or on its title, in the layout the row shows.</summary>
        private void Tap(ListItemControl row, bool thumbnail)
        {
            host.OnUi(() =>
            {
                // A row in the joined tilt layout names its parts NonProductionItem…, other rows
                // ProductionItem…. For example, JoinedTilt false with thumbnail true picks
                // ProductionItemThumbnail and taps its ThumbnailImage, so the tap is routed from
                // the image up through the thumbnail and the row.
                var part = (FrameworkElement)row.FindName((row.JoinedTilt ? "NonProductionItem" : "ProductionItem") + (thumbnail ? "Thumbnail" : "Title"));
                (thumbnail ? (UIElement)part.FindName("ThumbnailImage") : part).RaiseTap();
            });
        }

        private int Navigations
        {
            get
            {
                // Read on the UI thread and taken as the mark before an action; NavigationsSince
                // then skips that many.
                int count = 0;
                host.OnUi(() => count = navigated.Count);
                return count;
            }
        }

        /// <summary>The navigations made after the first <paramref name="since"/> ones.</summary>
        private List<string> NavigationsSince(int since)
        {
            var uris = new List<string>();
            host.OnUi(() => uris.AddRange(navigated.Skip(since)));
            return uris;
        }

        /// <summary>
        /// Waits for the navigation that the tap asked for and checks that it is to the player page
        /// (playing itself is another job's, so a test ends there).
        /// </summary>
        private void Plays(int since, string playerPage)
        {
            // The wait also ends if the app has ended with an error, which the next line then
            // reports in place of a timeout. Only the first navigation after the mark is checked,
            // so any later ones do not matter.
            host.WaitFor(() => navigated.Count > since || host.Ended.Count > 0);
            Assert.Empty(host.Ended);
            Assert.Equal(playerPage, NavigationsSince(since).First());
        }

        /// <summary>The Back key, and the page it goes back to.</summary>
        private void Back(Page to)
        {
            // Frame.Content is compared by reference, so the wait ends only when the frame shows
            // the same page object again, not a new one. A Back that only closes a dialog on that
            // page satisfies it at once.
            host.OnUi(() => host.Frame.PressBack());
            host.WaitFor(() => host.Frame.Content == to || host.Ended.Count > 0);
            Assert.Empty(host.Ended);
        }

        private string[] RequestsSince(int since)
        {
            // The mark is a RequestLog.Length taken earlier; Skip keeps the requests logged after
            // it, in order.
            return server.RequestLog.Skip(since).ToArray();
        }

        private static ProductionEntity Production(string id)
        {
            // Fetched through the app's own API client, so the entity is built as the app builds
            // it. Item1 holds the data, and a fetch that gives none fails the assertion.
            var fetched = CatalogueClientTests.Call<ProductionEntity>(done => App.ApiClient.GetProductionEntity(id, (data, error) => done(data, error)));
            Assert.NotNull(fetched.Item1);
            return fetched.Item1;
        }

        /// <summary>Puts the productions into the watch history, the first one as the last watched.</summary>
        private void Watched(params string[] ids)
        {
            // The productions are fetched before the UI block and then added last first: for ("a",
            // "b", "c") the adds are c, b, a. The first id given is therefore the one added last,
            // which the pages show as the latest watched.
            List<ProductionEntity> productions = ids.Select(Production).ToList();
            host.OnUi(() =>
            {
                App.WatchedProductionHistory.Clear();
                for (int i = productions.Count - 1; i >= 0; i--)
                {
                    App.WatchedProductionHistory.Add(new WatchedProductionEntity(productions[i], 60));
                }
            });
        }

        /// <summary>Counts the dialogs the page shows from now on.</summary>
        private Func<int> DialogsShown(PhonePageBase page)
        {
            // The handler is added on the UI thread and counts only dialogs shown after it; the
            // returned function also reads the count there.
            int shown = 0;
            host.OnUi(() => page.DialogService.MessageDialog.DialogModel.ShowDialogCalled += () => shown++);
            return () =>
            {
                int count = 0;
                host.OnUi(() => count = shown);
                return count;
            };
        }

        /// <summary>Counts the dialogs that the page the frame shows next shows, from its start.</summary>
        private Func<int> DialogsOnNextPage()
        {
            int shown = 0;
            System.Windows.Navigation.NavigatedEventHandler hook = null;
            // The handler removes itself on its first call, so only the next page is hooked. It
            // attaches at that navigation, so it has to be set up before the navigation starts, as
            // the main-page error test does. Single fails unless LayoutRoot holds exactly one
            // MessageDialog.
            hook = (sender, e) =>
            {
                host.Frame.Navigated -= hook;
                var root = (Panel)((FrameworkElement)e.Content).FindName("LayoutRoot");
                root.Children.OfType<Nokia.Media.VideoClient.Controls.MessageDialog>().Single().DialogModel.ShowDialogCalled += () => shown++;
            };
            host.OnUi(() => host.Frame.Navigated += hook);
            return () =>
            {
                int count = 0;
                host.OnUi(() => count = shown);
                return count;
            };
        }

        /// <summary>The user types the text into the search box and presses Enter.</summary>
        private void Search(SearchPage page, string text)
        {
            TextBox box = Element<TextBox>(page, "SearchBox");
            host.OnUi(() =>
            {
                // The text is set before the key so that the page reads the new text when Enter
                // comes.
                box.Text = text;
                box.RaiseKeyUp(Key.Enter);
            });
        }

        // ---------------------------------------------------------------- main page (C)

        [Fact]
        public void TheMainPageListsTheTerritoryFeaturedProductionsAndTheProviders()
        {
            // The titles are read from the built rows, so they are what the user sees. An empty
            // error text means the providers fetch went through.
            MainPage page = OpenMainPage();

            // An episode is shown under its series' name.
            Assert.Equal(new[] { "Harbour Street", "Aurora Concert", "The Long Winter", "Silent Fjord", "Puffin Island", "Lake House" },
                Titles(Element<ListBox>(page, "TerritoryFeaturedProductionsList")));
            Assert.Equal(new[] { "Archive Vault", "Indie Screen", "Northwind TV" }, Titles(Element<ListBox>(page, "ProvidersList")));
            Assert.Equal(string.Empty, Element<TextBlock>(page, "ProvidersListErrorText").Text);
            Assert.Equal(ClientResources.MainPageProvidersTitle, Element<PanoramaItem>(page, "ProvidersPanoramaItem").Header);
        }

        [Fact]
        public void TheProvidersListIsPagedAsTheListAsks()
        {
            // Adds 22 providers, giving 25, which is more than one 20-row page. In name order the
            // extras (Extra Provider 01 to 22) fall after Archive Vault and before Indie Screen,
            // which puts Northwind TV at row 24, on the second page.
            var extra = Enumerable.Range(1, 22).Select(n => new ProviderData
            {
                Id = "prov-extra-" + n, Name = "Extra Provider " + n.ToString("00"), Description = "One of many."
            }).ToList();
            // The server's catalogue is shared, so the finally below removes the extras even when
            // an assertion fails.
            server.Catalogue.Providers.AddRange(extra);
            try
            {
                int before = server.RequestLog.Length;
                MainPage page = OpenMainPage();
                ListBox list = Element<ListBox>(page, "ProvidersList");
                var asked = new List<int>();
                // ListExhausted reports each page the list asks for; page 1 is the second page,
                // starting at index 20.
                host.OnUi(() => Model<MainViewModel>(page).Providers.ListExhausted += (sender, e) => asked.Add(e.Page));
                // The count is already the full 25 after a single request for the first page.
                Assert.Equal(25, Count(list));
                Assert.Single(RequestsSince(before), r => r.Contains("/providers?"));

                // The list reads the rows it shows: the last row of the first page asks for the next,
                // the last row of the list for none past the end.
                Assert.NotNull(Row(list, 19));
                host.WaitFor(() => RowAt(list, 24) != null);
                Assert.Equal("Northwind TV", Row(list, 24).Title);
                Assert.Equal(new[] { 1 }, asked);
                // The last providers request starts at index 20, which is the second page.
                Assert.Contains("startindex=20&", RequestsSince(before).Where(r => r.Contains("/providers?")).Last());

                // A provider of the second page opens like any other.
                Tap(Row(list, 24), false);
                ProviderPage provider = host.Shown<ProviderPage>();
                Assert.Equal("prov-northwind", Model<ProviderViewModel>(provider).Provider.EntityId);
            }
            finally
            {
                server.Catalogue.Providers.RemoveAll(extra.Contains);
            }
        }

        [Fact]
        public void ATapOnAFeaturedThumbnailPlaysAndElsewhereOpensTheProduction()
        {
            MainPage page = OpenMainPage();
            ListBox list = Element<ListBox>(page, "TerritoryFeaturedProductionsList");
            ListItemControl row = Row(list, IndexOf(list, item => ((ProductionEntity)item).EntityId == "series-harbour-ep8"));

            Tap(row, false);
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal("series-harbour-ep8", Model<ProductionViewModel>(production).PreLoadedData.EntityId);
            Back(page);

            // The same row object is tapped again after Back, which works because Back returns to
            // the same page object.
            int since = Navigations;
            Tap(row, true);
            Plays(since, SmoothPlayerPage);
        }

        [Fact]
        public void AFeaturedProductionWhoseProtectionIsNotKnownIsFetchedFirst()
        {
            MainPage page = OpenMainPage();
            ListBox list = Element<ListBox>(page, "TerritoryFeaturedProductionsList");
            int index = IndexOf(list, item => ((ProductionEntity)item).EntityId == "prod-aurora-concert");
            // The featured reply gives this production an empty ContentProtection, so the tap has
            // to fetch it first. The product request and the page's none value show that the fetch
            // happened before the page opened.
            Assert.Equal(string.Empty, Item<ProductionEntity>(list, index).ProductionMedia.ContentProtection);

            int before = server.RequestLog.Length;
            Tap(Row(list, index), false);
            ProductionPage production = host.Shown<ProductionPage>();
            ProductionEntity shown = Model<ProductionViewModel>(production).PreLoadedData;
            Assert.Equal("prod-aurora-concert", shown.EntityId);
            Assert.Equal("none", shown.ProductionMedia.ContentProtection);
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/products/prod-aurora-concert?"));
            Back(page);

            // The marks are taken again, so the thumbnail tap is also shown to fetch the product
            // before it plays, this time on the non-smooth player page.
            before = server.RequestLog.Length;
            int since = Navigations;
            Tap(Row(list, index), true);
            Plays(since, PlayerPage);
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/products/prod-aurora-concert?"));
        }

        [Fact]
        public void TheLastThreeWatchedArePlayedAgainAndMoreOpensMyShows()
        {
            // Four entries, the first being the latest watched. The main page names three, and
            // because there is a fourth, the more link shows.
            Watched("series-news-ep2", "series-puffin-ep1", "prod-old-reel", "series-news-ep1");
            MainPage page = OpenMainPage();

            // With a watch history, the panorama opens on the last-watched item.
            Assert.Same(page.FindName("LastWatchedPanoramaItem"), Element<Panorama>(page, "MainPanorama").DefaultItem);
            Assert.Equal("Evening News, episode 2", Element<TextBlock>(page, "FirstWatchedProductionName").Text);
            Assert.Equal("Puffin Island, episode 1", Element<TextBlock>(page, "SecondWatchedProductionName").Text);
            Assert.Equal("The Old Reel", Element<TextBlock>(page, "ThirdWatchedProductionName").Text);
            Assert.Equal(Visibility.Visible, Element<UIElement>(page, "MoreWatchedProductionItemsTiltingContainer").Visibility);

            int since = Navigations;
            host.OnUi(() => Element<UIElement>(page, "MoreWatchedProductionItems").RaiseTap());
            MyShowsPage myShows = host.Shown<MyShowsPage>();
            // The more link opens My shows on its watched pivot item, which is named in the query
            // string.
            Assert.Equal("/Pages/MyShowsPage.xaml?SelectedPivotItem=WatchedShowsPivotItem", NavigationsSince(since).Single());
            Back(page);

            // The third has expired: it is shown, dimmed, but not played.
            Assert.Same(Application.Current.Resources["DimmedSecondAndThirdWatchedProductionHistoryItemTitleStyle"], Element<TextBlock>(page, "ThirdWatchedProductionName").Style);
            since = Navigations;
            int before = server.RequestLog.Length;
            // The expired third entry is clicked first. Assert.Single below shows it navigated
            // nowhere, so the first entry's click is the one that plays. These clicks also send no
            // request to the prov-indie provider path.
            host.OnUi(() => Element<Button>(page, "ThirdWatchedProductionHistoryItemThumbnailTiltingContainer").RaiseClick());
            host.OnUi(() => Element<Button>(page, "FirstWatchedProductionHistoryItemThumbnailTiltingContainer").RaiseClick());
            Plays(since, PlayerPage);
            Assert.Single(NavigationsSince(since));
            Assert.DoesNotContain(RequestsSince(before), r => r.Contains("/providers/prov-indie?"));
        }

        [Fact]
        public void TheSettingsLinkAndTheSearchButtonOpenTheirPages()
        {
            MainPage page = OpenMainPage();

            int since = Navigations;
            // The settings link navigates to the settings page, with no query string.
            host.OnUi(() => Element<HyperlinkButton>(page, "SettingsHyperlink").RaiseClick());
            host.WaitFor(() => navigated.Count > since);
            Assert.Equal("/Pages/SettingsPage.xaml", NavigationsSince(since).Single());
            Back(page);

            // The first application bar button is search. Opened from the main page, the search
            // has no context entity, so it is not limited to one provider (compare the provider
            // search test).
            host.OnUi(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[0]).RaiseClick());
            SearchPage search = host.Shown<SearchPage>();
            Assert.Null(Model<SearchViewModel>(search).SearchContextEntityId);
        }

        [Fact]
        public void AServerErrorIsShownOnceForThePageWithTheFetchingErrorLabels()
        {
            // Every catalogue API request fails from before the page opens. The dialog counter is
            // set up first because it hooks the next page at its navigation.
            server.FailRequests = request => request.Contains("/eapi/");
            Func<int> dialogs = DialogsOnNextPage();
            MainPage page = host.Open<MainPage>(MainPage.PageUri);
            MainViewModel model = Model<MainViewModel>(page);
            host.WaitFor(() => model.TerritoryFeaturedProductionsErrorMessage != string.Empty && model.ProvidersErrorMessage != string.Empty);

            Assert.Equal(ClientResources.GeneralFetchingErrorLabel, Element<TextBlock>(page, "TerritoryFeaturedProductionsListErrorText").Text);
            Assert.Equal(ClientResources.GeneralFetchingErrorLabel, Element<TextBlock>(page, "ProvidersListErrorText").Text);
            // Two lists fail, but the page shows only one dialog.
            Assert.Equal(1, dialogs());
            Assert.Equal(ClientResources.GeneralNoConnectionErrorTitle, page.DialogService.MessageDialog.DialogModel.Title);
        }

        // ---------------------------------------------------------------- provider page (E)

        [Fact]
        public void TheProviderPageShowsFeaturedLatestCategoriesChannelsAndShows()
        {
            ProviderPage page = OpenProvider("Northwind TV");
            ProviderViewModel model = Model<ProviderViewModel>(page);
            // Featured, A-Z and channels load separately from the productions that OpenProvider
            // waited for, so each of them is waited on here.
            host.WaitFor(() => model.FeaturedProduction != null && model.ProviderSeriesByAlphabet.Count > 0 && model.ProviderChannels.Count > 0);

            Assert.Equal("series-harbour-ep8", model.FeaturedProduction.EntityId);
            Assert.Equal("NORTHWIND TV", Element<Pivot>(page, "ProviderPivotControl").Title);
            Assert.Equal(Visibility.Visible, Element<UIElement>(page, "MoreProviderFeaturedProductionsLink").Visibility);
            Assert.Equal(33, Count(Element<ListBox>(page, "ProviderProductionsList")));
            Assert.Equal(new[] { "Drama", "Kids", "Music", "News" }, Titles(Element<ListBox>(page, "ProviderCategoriesList")));
            Assert.Equal(new[] { "Northwind One", "Northwind Kids" }, Titles(Element<ListBox>(page, "ProviderChannelsList")));
            var shows = Element<LongListSelector>(page, "ProviderAllSeriesList");
            // The shows come grouped by their first letter: the jump list has every letter, and
            // only those with shows can be chosen.
            List<Border> tiles = Tiles(shows);
            // There is one tile per letter from a to z, and only the four letters with shows are
            // hit-test visible.
            Assert.Equal(26, tiles.Count);
            Assert.Equal(new[] { "e", "h", "p", "s" }, tiles.Where(t => t.IsHitTestVisible).Select(Letter));
            // The s group holds Silent Fjord alone; Single fails otherwise.
            Group<SeriesEntity> s = ((IEnumerable<Group<SeriesEntity>>)shows.ItemsSource).Single(g => g.Key == "s");
            Assert.Equal("Silent Fjord", Row(shows, s.Single()).Title);
            // Its group's header is its letter.
            host.OnUi(() => shows.ScrollTo(s));
            // A TextBlock reading s whose parent is a ContentControl is the group header, not the
            // jump tile, whose text sits in a Border.
            Assert.Contains(Within(shows).OfType<TextBlock>(), header => header.Text == "s" && VisualTreeHelper.GetParent(header) is ContentControl);
            // All five pivot items show for a provider with several categories and several
            // channels; the next test shows two of them left out.
            Assert.Equal(new[] { "FeaturedPivotItem", "ProviderProductionsPivotItem", "ProviderCategoriesPivotItem", "ProviderChannelsPivotItem", "ProviderAllShowsPivotItem" },
                Items<PivotItem>(Element<Pivot>(page, "ProviderPivotControl")).Select(p => p.Name));
        }

        [Fact]
        public void TheCategoriesAndChannelsPivotsAreShownOnlyForMoreThanOne()
        {
            ProviderPage page = OpenProvider("Indie Screen");
            ProviderViewModel model = Model<ProviderViewModel>(page);
            host.WaitFor(() => model.FeaturedProduction != null && model.ProviderSeriesByAlphabet.Count > 0 && model.ProviderChannels.Count > 0);

            // Indie Screen has one category and one channel, so both of those pivot items are left
            // out and three remain.
            Assert.Equal("Film", model.ProviderCategories.Single().Name);
            Assert.Equal("Indie Cinema", model.ProviderChannels.Single().Name);
            Assert.Equal(new[] { "FeaturedPivotItem", "ProviderProductionsPivotItem", "ProviderAllShowsPivotItem" },
                Items<PivotItem>(Element<Pivot>(page, "ProviderPivotControl")).Select(p => p.Name));
        }

        [Fact]
        public void AProviderWithNothingShowsNoContent()
        {
            // Archive Vault has no productions, so OpenProvider returns on its error message. Both
            // lists then show the no-content label, and with no featured production the more link
            // is collapsed.
            ProviderPage page = OpenProvider("Archive Vault");
            ProviderViewModel model = Model<ProviderViewModel>(page);
            host.WaitFor(() => model.ProviderSeriesByAlphabetErrorMessage != null);

            Assert.Equal(ClientResources.GeneralNoContentErrorLabel, Element<TextBlock>(page, "ProviderProductionsListErrorText").Text);
            Assert.Equal(ClientResources.GeneralNoContentErrorLabel, Element<TextBlock>(page, "ProviderAllSeriesErrorText").Text);
            Assert.Empty(Element<ListBox>(page, "ProviderProductionsList").Items);
            Assert.Null(model.FeaturedProduction);
            Assert.Equal(Visibility.Collapsed, Element<UIElement>(page, "MoreProviderFeaturedProductionsLink").Visibility);
        }

        [Fact]
        public void TheProviderImageOpensItsWebSiteAndTheFeaturedThumbnailPlays()
        {
            ProviderPage page = OpenProvider("Northwind TV");
            ProviderViewModel model = Model<ProviderViewModel>(page);
            host.WaitFor(() => model.FeaturedProduction != null);

            int shown;
            // WebBrowserTask.Shown is a shared list of the URIs that were opened, read under its
            // lock. The count taken before the tap lets Skip keep only the URI this tap opened.
            lock (WebBrowserTask.Shown) shown = WebBrowserTask.Shown.Count;
            host.OnUi(() => Element<UIElement>(page, "FeaturedProviderImage").RaiseTap());
            lock (WebBrowserTask.Shown) Assert.Equal(new Uri(server.Settings.RootUrl + "/web/prov-northwind.html"), WebBrowserTask.Shown.Skip(shown).Single());
            // The link's NavigateUri is the same web site that the image opens.
            Assert.Equal(new Uri(server.Settings.RootUrl + "/web/prov-northwind.html"), Element<HyperlinkButton>(page, "FeatureProviderLink").NavigateUri);

            var thumbnail = Element<FrameworkElement>(page, "FeaturedProductionThumbnail");
            int since = Navigations;
            host.OnUi(() => ((UIElement)thumbnail.FindName("ThumbnailImage")).RaiseTap());
            Plays(since, SmoothPlayerPage);
        }

        [Fact]
        public void MoreFeaturedOpensTheProviderFeaturedPageToPlayOrOpen()
        {
            ProviderPage provider = OpenProvider("Northwind TV");
            ProviderViewModel providerModel = Model<ProviderViewModel>(provider);
            // The more link is clicked only once the model says more featured productions are
            // available.
            host.WaitFor(() => providerModel.MoreFeaturedProductionsItemsAvailable);

            host.OnUi(() => Element<HyperlinkButton>(provider, "MoreProviderFeaturedProductionsLink").RaiseClick());
            ProviderFeaturedPage page = host.Shown<ProviderFeaturedPage>();
            // NavigationsSince(0).Last() is the newest navigation, and it names the provider in
            // its query string.
            Assert.Equal("/Pages/ProviderFeaturedPage.xaml?providerEntityId=prov-northwind", NavigationsSince(0).Last());
            ListBox list = Element<ListBox>(page, "FeaturedProductionsList");
            host.WaitFor(() => list.Items.Count > 0);
            Assert.Equal("NORTHWIND TV", Element<Pivot>(page, "ProviderFeaturedProductionsPivotControl").Title);
            // The rows come in this order, with episodes shown under their series name.
            Assert.Equal(new[] { "Harbour Street", "Aurora Concert", "Silent Fjord", "Evening News" }, Titles(list));

            // The concert comes without its protection: it is fetched before its page opens.
            Tap(Row(list, IndexOf(list, item => ((ProductionEntity)item).EntityId == "prod-aurora-concert")), false);
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal("none", Model<ProductionViewModel>(production).PreLoadedData.ProductionMedia.ContentProtection);
            Back(page);

            int since = Navigations;
            // Row 0, Harbour Street, plays on the smooth player page.
            Tap(Row(list, 0), true);
            Plays(since, SmoothPlayerPage);
        }

        [Fact]
        public void TheLatestProductionsArePagedAsTheListAsksAndOpenTheProduction()
        {
            ProviderPage page = OpenProvider("Northwind TV");
            ListBox list = Element<ListBox>(page, "ProviderProductionsList");
            var asked = new List<int>();
            // Hooked after OpenProvider has loaded the first page, so only the pages asked for
            // from here on are recorded.
            host.OnUi(() => Model<ProviderViewModel>(page).ProviderProductions.ListExhausted += (sender, e) => asked.Add(e.Page));
            int before = server.RequestLog.Length;

            Assert.NotNull(Row(list, 19));
            // Row 32 is the last of 33. Its page is the second one, asked for by row 19 with
            // startindex 20, and only that one request is made.
            host.WaitFor(() => RowAt(list, 32) != null);
            string[] pages = RequestsSince(before).Where(r => r.Contains("/providers/prov-northwind/products?")).ToArray();
            Assert.Contains("startindex=20&", Assert.Single(pages));
            // The last row asks for no page past the end.
            Assert.Equal(new[] { 1 }, asked);

            ProductionEntity first = Item<ProductionEntity>(list, 0);
            ListItemControl row = Row(list, 0);
            Tap(row, false);
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal(first.EntityId, Model<ProductionViewModel>(production).PreLoadedData.EntityId);
            Back(page);

            int since = Navigations;
            Tap(row, true);
            // Which player page opens depends on the first row's media, so the expected page is
            // chosen from it.
            Plays(since, first.ProductionMedia.IsSmoothStreaming ? SmoothPlayerPage : PlayerPage);
        }

        [Fact]
        public void TheRowsShowSerialSingularAndExpiredProductionsAndEmptyLettersAndTheExpiredIsNotOpened()
        {
            ProviderPage page = OpenProvider("Indie Screen");
            ListBox list = Element<ListBox>(page, "ProviderProductionsList");

            // An episode is shown under its series' name, a film under its own, with its length.
            ListItemControl serial = Row(list, IndexOf(list, item => ((ProductionEntity)item).ProductionSeries.EntityId == "series-shorts"));
            Assert.Equal("Short Stories", serial.Title);
            Assert.StartsWith("Short Stories, episode ", serial.FirstDetail);
            int film = IndexOf(list, item => ((ProductionEntity)item).EntityId == "prod-long-winter");
            ListItemControl singular = Row(list, film);
            // A film's row shows its own name and its length, with its expiry in the second
            // detail.
            Assert.Equal(new[] { "The Long Winter", "90 minutes" }, new[] { singular.Title, singular.FirstDetail });
            Assert.Matches("^Expires in [0-9]+ days$", singular.SecondDetail);
            // A film whose reply gives its series as null gets the film's row too.
            var bare = new ProductionEntity(Item<ProductionEntity>(list, film)) { ProductionSeries = null };
            host.OnUi(() =>
            {
                var selector = (ContentControl)((DataTemplate)Application.Current.Resources["ProductionItemTemplate"]).LoadContent();
                selector.Content = bare;
                Assert.Same(Application.Current.Resources["SingularProductionTemplate"], selector.ContentTemplate);
            });
            // An expired one is dimmed and says so.
            ListItemControl expired = Row(list, IndexOf(list, item => ((ProductionEntity)item).IsExpired));
            Assert.Equal(new[] { "The Old Reel", ClientResources.GeneralExpiredLabel }, new[] { expired.Title, expired.SecondDetail });
            Assert.Same(Application.Current.Resources["DimmedGeneralListItemTitleStyle"], ((TextBlock)expired.FindName("ProductionItemTitle")).Style);
            Assert.True(((ThumbnailControl)expired.FindName("ProductionItemThumbnail")).ThumbnailDisabled);
            Assert.Same(Application.Current.Resources["GeneralListItemTitleStyle"], ((TextBlock)singular.FindName("ProductionItemTitle")).Style);

            // A letter without shows is dimmed and cannot be chosen.
            host.WaitFor(() => Model<ProviderViewModel>(page).ProviderSeriesByAlphabet.Count > 0);
            // Letter a has no shows, so it cannot be tapped and has the chrome background and a
            // disabled foreground. Letter s has shows and gets the accent background.
            List<Border> tiles = Tiles(Element<LongListSelector>(page, "ProviderAllSeriesList"));
            Border a = tiles.Single(t => Letter(t) == "a"), s = tiles.Single(t => Letter(t) == "s");
            Assert.False(a.IsHitTestVisible);
            Assert.Same(Application.Current.Resources["PhoneChromeBrush"], a.Background);
            Assert.Same(Application.Current.Resources["PhoneDisabledBrush"], ((TextBlock)a.Child).Foreground);
            Assert.True(s.IsHitTestVisible);
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], s.Background);

            int since = Navigations;
            // Both taps on the expired row do nothing. The title tap on row 0 then opens its page,
            // and Assert.Single shows that this was the only navigation.
            Tap(expired, false);
            Tap(expired, true);
            Tap(Row(list, 0), false);
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal(Item<ProductionEntity>(list, 0).EntityId, Model<ProductionViewModel>(production).PreLoadedData.EntityId);
            Assert.Single(NavigationsSince(since));
        }

        [Fact]
        public void ACategoryOpensItsProductionsAndItsShowsAToZ()
        {
            ProviderPage provider = OpenProvider("Northwind TV");
            ListBox categories = Element<ListBox>(provider, "ProviderCategoriesList");
            host.WaitFor(() => categories.Items.Count > 0);
            // Tapping Drama opens the sub page with the category name as its title, shown
            // upper-cased in the pivot.
            Tap(Row(categories, IndexOf(categories, item => ((FacetEntity)item).Name == "Drama")), false);
            ProviderSubPage page = host.Shown<ProviderSubPage>();
            Assert.Equal("/Pages/ProviderSubPage.xaml?Title=Drama", NavigationsSince(0).Last());
            ProviderSubViewModel model = Model<ProviderSubViewModel>(page);
            host.WaitFor(() => model.AllSeriesItems.Count > 0 && model.ProductionsItems.Count > 0);
            Assert.Equal("DRAMA", Element<Pivot>(page, "ProductionsPivotControl").Title);
            ListBox productions = Element<ListBox>(page, "ProductionList");
            // There are 12 productions, all episodes of the two Drama series, and the A-Z list
            // offers only h and s.
            Assert.Equal(12, Count(productions));
            Assert.All(Titles(productions), title => Assert.Contains(title, new[] { "Harbour Street", "Silent Fjord" }));
            var shows = Element<LongListSelector>(page, "AllSeriesList");
            Assert.Equal(new[] { "h", "s" }, Tiles(shows).Where(t => t.IsHitTestVisible).Select(Letter));

            // SelectMany flattens the letter groups so that Single can find the one Harbour Street
            // show.
            SeriesEntity harbour = ((IEnumerable<Group<SeriesEntity>>)shows.ItemsSource).SelectMany(g => g).Single(se => se.Name == "Harbour Street");
            Tap(Row(shows, harbour), false);
            SeriesPage series = host.Shown<SeriesPage>();
            Assert.Equal("series-harbour", Model<SeriesViewModel>(series).PreLoadedData.EntityId);
            Back(page);

            Tap(Row(productions, 0), false);
            host.Shown<ProductionPage>();
            Back(page);

            int since = Navigations;
            Tap(Row(productions, 0), true);
            Plays(since, SmoothPlayerPage);
        }

        [Fact]
        public void AChannelOpensItsProductionsAndItsShows()
        {
            ProviderPage provider = OpenProvider("Northwind TV");
            ListBox channels = Element<ListBox>(provider, "ProviderChannelsList");
            host.WaitFor(() => channels.Items.Count > 0);
            // The channel's sub page holds only Puffin Island, both in its productions and as the
            // single show of its A-Z list.
            Tap(Row(channels, IndexOf(channels, item => ((ChannelEntity)item).Name == "Northwind Kids")), false);
            ProviderSubPage page = host.Shown<ProviderSubPage>();
            ProviderSubViewModel model = Model<ProviderSubViewModel>(page);
            host.WaitFor(() => model.AllSeriesItems.Count > 0 && model.ProductionsItems.Count > 0);
            Assert.Equal("NORTHWIND KIDS", Element<Pivot>(page, "ProductionsPivotControl").Title);
            Assert.All(Titles(Element<ListBox>(page, "ProductionList")), title => Assert.Equal("Puffin Island", title));
            var shows = Element<LongListSelector>(page, "AllSeriesList");
            Assert.Equal("Puffin Island", Row(shows, ((IEnumerable<Group<SeriesEntity>>)shows.ItemsSource).SelectMany(g => g).Single()).Title);
        }

        [Fact]
        public void AShowFromAToZOpensTheSeriesPageOnItsEpisodes()
        {
            ProviderPage provider = OpenProvider("Northwind TV");
            ProviderViewModel providerModel = Model<ProviderViewModel>(provider);
            host.WaitFor(() => providerModel.ProviderSeriesByAlphabet.Count > 0);
            var list = Element<LongListSelector>(provider, "ProviderAllSeriesList");
            SeriesEntity news = ((IEnumerable<Group<SeriesEntity>>)list.ItemsSource).SelectMany(g => g).Single(se => se.Name == "Evening News");

            // The A-Z tap opens the series page on its episodes pivot item, which is named in the
            // query string.
            Tap(Row(list, news), false);
            SeriesPage page = host.Shown<SeriesPage>();
            Assert.Equal("/Pages/SeriesPage.xaml?SelectedPivotItem=SeriesProductionsPivotItem", NavigationsSince(0).Last());
            var pivot = Element<Pivot>(page, "SeriesPivotControl");
            Assert.Same(page.FindName("SeriesProductionsPivotItem"), pivot.Items[pivot.SelectedIndex]);
            // The A-Z selection is cleared after the tap, so choosing the same show again counts
            // as a new selection; a selection is what opens the series page (see the series page
            // test).
            Assert.Null(list.SelectedItem);
        }

        [Fact]
        public void TheProviderSearchSearchesOnlyThatProvider()
        {
            ProviderPage provider = OpenProvider("Indie Screen");
            // From a provider page, the search button passes the provider's id and name to the
            // search page as its context.
            host.OnUi(() => ((ApplicationBarIconButton)provider.ApplicationBar.Buttons[0]).RaiseClick());
            SearchPage page = host.Shown<SearchPage>();
            SearchViewModel model = Model<SearchViewModel>(page);
            Assert.Equal("prov-indie", model.SearchContextEntityId);
            Assert.Equal("INDIE SCREEN", Element<Pivot>(page, "SearchPivotControl").Title);

            int before = server.RequestLog.Length;
            Search(page, "the");
            host.WaitFor(() => model.SearchDone);
            // Both requests go to the provider's own products and series paths and carry the
            // query.
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/providers/prov-indie/products?") && r.Contains("q=the&"));
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/providers/prov-indie/series?") && r.Contains("q=the&"));
            List<ProductionEntity> found = Items<ProductionEntity>(Element<ListBox>(page, "SearchProductionsList"));
            Assert.NotEmpty(found);
            // Every production found belongs to prov-indie.
            Assert.All(found, p => Assert.Equal("prov-indie", p.ProductionProvider.EntityId));
        }

        [Fact]
        public void AServerErrorIsShownOncePerVisitOfThePage()
        {
            ProviderPage page = OpenProvider("Northwind TV");
            ProviderViewModel model = Model<ProviderViewModel>(page);
            ListBox list = Element<ListBox>(page, "ProviderProductionsList");
            // Dialogs and list updates are counted from here, after the first page has loaded, and
            // requests fail only from now on.
            Func<int> dialogs = DialogsShown(page);
            int updates = 0;
            host.OnUi(() => model.ProviderProductions.ListUpdated += (sender, e) => updates++);
            server.FailRequests = request => request.Contains("/eapi/");

            // The second page fails: one dialog; the user closes it with Back.
            Assert.Null(Item<ProductionEntity>(list, 25));
            // Reading row 25, which is not loaded yet, asks for the second page; the failed reply
            // counts as one update.
            host.WaitFor(() => updates == 1);
            Assert.Equal(1, dialogs());
            Back(page);
            // It fails again on the same visit: no second dialog, and the rows loaded stay.
            Assert.Null(Item<ProductionEntity>(list, 25));
            host.WaitFor(() => updates == 2);
            Assert.Equal(1, dialogs());
            // The error message stays empty and the 33 rows stay listed, with no error label in
            // their place.
            Assert.Equal(string.Empty, model.ProviderProductionsErrorMessage);
            Assert.Equal(33, Count(list));

            // On the next visit of the page the next error is shown again.
            host.OnUi(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[0]).RaiseClick());
            host.Shown<SearchPage>();
            Back(page);
            Assert.Null(Item<ProductionEntity>(list, 25));
            host.WaitFor(() => updates == 3);
            Assert.Equal(2, dialogs());
        }

        // ---------------------------------------------------------------- series and production pages (J, G)

        [Fact]
        public void TheSeriesPageShowsAboutAndItsEpisodesToPlayOrOpen()
        {
            ProviderPage provider = OpenProvider("Northwind TV");
            ProviderViewModel providerModel = Model<ProviderViewModel>(provider);
            host.WaitFor(() => providerModel.ProviderSeriesByAlphabet.Count > 0);
            var shows = Element<LongListSelector>(provider, "ProviderAllSeriesList");
            // Setting the A-Z selection opens the series page, just as a tap on a show does.
            host.OnUi(() => shows.SelectedItem = providerModel.ProviderSeriesByAlphabet.SelectMany(g => g).Single(se => se.Name == "Evening News"));
            SeriesPage page = host.Shown<SeriesPage>();
            ListBox episodes = Element<ListBox>(page, "SeriesProductionsList");
            host.WaitFor(() => episodes.Items.Count > 0);

            Assert.Equal("EVENING NEWS", Element<Pivot>(page, "SeriesPivotControl").Title);
            Assert.Equal("Northwind One", Element<TextBlock>(page, "SeriesChannelInfo").Text);
            Assert.Equal("The day's news in twenty minutes.", Element<TextBlock>(page, "SeriesDescription").Text);
            // The series page's rows are not ListItemControls, so the container at index 0 (the
            // newest episode, 14) is searched for its first TextBlock and ThumbnailControl.
            Assert.Equal(14, Count(episodes));
            // The series page's own row: the episode's thumbnail and name.
            DependencyObject episode = null;
            host.OnUi(() => episode = episodes.ItemContainerGenerator.ContainerFromIndex(0));
            Assert.Equal("Evening News, episode 14", episode.FindFirstElementOrDefault<TextBlock>().Text);
            Assert.EndsWith("/img/series-news-ep14-320x180.png", episode.FindFirstElementOrDefault<ThumbnailControl>().Source);

            int shown;
            lock (WebBrowserTask.Shown) shown = WebBrowserTask.Shown.Count;
            // The website link opens the series web page through WebBrowserTask, checked the same
            // way as in the provider image test.
            host.OnUi(() => Element<HyperlinkButton>(page, "GoToSeriesWebSiteHyperlinkButton").RaiseClick());
            lock (WebBrowserTask.Shown) Assert.Equal(new Uri(server.Settings.RootUrl + "/web/series-news.html"), WebBrowserTask.Shown.Skip(shown).Single());

            int before = server.RequestLog.Length;
            int since = Navigations;
            // A tap on the episode's text opens its production page with series navigation turned
            // off, and it sends no request for the series.
            host.OnUi(() => episode.FindFirstElementOrDefault<TextBlock>().RaiseTap());
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal("/Pages/ProductionPage.xaml?SeriesPageNavigationEnabled=false", NavigationsSince(since).Single());
            Assert.False(Model<ProductionViewModel>(production).SeriesPageNavigationEnabled);
            Assert.DoesNotContain(RequestsSince(before), r => r.Contains("/series/series-news?"));
            Back(page);

            since = Navigations;
            // A tap on the episode's image plays it on the non-smooth player page.
            host.OnUi(() => episode.FindFirstElementOrDefault<Image>().RaiseTap());
            Plays(since, PlayerPage);
        }

        [Fact]
        public void TheProductionPageShowsTheDetailsLinksToItsSeriesAndPlays()
        {
            MainPage main = OpenMainPage();
            ListBox featured = Element<ListBox>(main, "TerritoryFeaturedProductionsList");
            // TapItem is given a TextBlock as the tapped element, which opens the production page
            // just as a title tap does.
            host.OnUi(() => featured.TapItem(IndexOf(featured, item => ((ProductionEntity)item).EntityId == "series-puffin-ep1"), new TextBlock()));
            ProductionPage page = host.Shown<ProductionPage>();
            ProductionViewModel model = Model<ProductionViewModel>(page);
            host.WaitFor(() => model.SeriesInfoAvailable);

            Assert.Equal("PUFFIN ISLAND", Element<TextBlock>(page, "ProductionName").Text);
            Assert.Equal("series-puffin", model.Series.EntityId);
            Assert.Equal(Visibility.Visible, Element<UIElement>(page, "ProductionSeriesLinkWrapper").Visibility);
            // The info line joins season, episode label and minutes with commas: Season 1, then
            // GeneralProductionLabel with 1, then GeneralMinutesInclusion with 10.
            Assert.Equal("Season 1, " + string.Format(ClientResources.GeneralProductionLabel, 1) + ", " + string.Format(ClientResources.GeneralMinutesInclusion, 10),
                Element<TextBlock>(page, "ProductionInfo").Text);
            Assert.NotEmpty(model.ProductionExpiryInfo);
            Assert.Equal(model.ProductionExpiryInfo, Element<TextBlock>(page, "ProductionExpiryInfo").Text);
            Assert.Equal("Episode 1 of Puffin Island. Cartoon adventures of a young puffin.", Element<TextBlock>(page, "ProductionDescription").Text);
            Assert.Equal("Duration: 10 minutes", Element<TextBlock>(page, "ProductionDurationInfo").Text);
            // The release date is formatted with the model's pattern in the current UI culture.
            Assert.Equal(string.Format(ClientResources.ProductionPageAiredOnLabel, new DateTime(2013, 3, 1).ToString(ProductionViewModel.ReleaseDatePattern, CultureInfo.CurrentUICulture)),
                Element<TextBlock>(page, "ProductionReleaseDateInfo").Text);

            // The series link opens the series page; after Back, the first application bar button
            // plays the production.
            host.OnUi(() => Element<UIElement>(page, "ProductionSeriesLink").RaiseTap());
            SeriesPage series = host.Shown<SeriesPage>();
            Assert.Equal("series-puffin", Model<SeriesViewModel>(series).PreLoadedData.EntityId);
            Back(page);

            int since = Navigations;
            host.OnUi(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[0]).RaiseClick());
            Plays(since, PlayerPage);
        }

        [Fact]
        public void ATapOnTheProductionThumbnailPlays()
        {
            MainPage main = OpenMainPage();
            ListBox featured = Element<ListBox>(main, "TerritoryFeaturedProductionsList");
            int film = IndexOf(featured, item => ((ProductionEntity)item).EntityId == "prod-long-winter");
            // A film whose reply gives its series as null opens, plays and is kept as one without.
            host.OnUi(() => Item<ProductionEntity>(featured, film).ProductionSeries = null);
            host.OnUi(() => featured.TapItem(film, new TextBlock()));
            ProductionPage page = host.Shown<ProductionPage>();
            Assert.Equal("THE LONG WINTER", Element<TextBlock>(page, "ProductionName").Text);
            // With no series, the series link wrapper is collapsed.
            Assert.Equal(Visibility.Collapsed, Element<UIElement>(page, "ProductionSeriesLinkWrapper").Visibility);

            var thumbnail = Element<FrameworkElement>(page, "ProductionThumbnail");
            int since = Navigations;
            host.OnUi(() => ((UIElement)thumbnail.FindName("ThumbnailImage")).RaiseTap());
            Plays(since, PlayerPage);
            var player = (MediaElement)host.Shown<PlayerPage>().FindName("Player");
            // The wait ends when the player reports Playing. Deactivation is raised after Back,
            // and host.Ended must stay empty while it runs with this series-less production.
            host.WaitFor(() => player.CurrentState == MediaElementState.Playing);
            Back(page);
            host.OnUi(() => PhoneApplicationService.Current.RaiseDeactivated());
            Assert.Empty(host.Ended);
        }

        [Fact]
        public void TheProductionModelRaisesItsValuesUnderTheirOwnNames()
        {
            ProductionEntity production = Production("series-news-ep3");
            var raised = new List<string>();
            host.OnUi(() =>
            {
                // The model is created, used and disposed on the UI thread.
                // CreateReferenceToProduction runs before AssignReferencedEntityToPreLoadedData,
                // which takes the production that was referenced.
                var model = new ProductionViewModel(App.ApiClient);
                model.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
                ProductionViewModel.CreateReferenceToProduction(ref production);
                model.AssignReferencedEntityToPreLoadedData();
                model.RefreshProperties();
                model.Dispose();
            });
            Assert.Contains("ProductionExpiryInfo", raised);
            // Each raised name must be a real property of the model, so that a binding by that
            // name receives the update.
            Assert.All(raised, name => Assert.NotNull(typeof(ProductionViewModel).GetProperty(name)));
        }

        // ---------------------------------------------------------------- search (I)

        [Fact]
        public void TheSearchFindsSeriesAndProductionsAndOpensThem()
        {
            MainPage main = OpenMainPage();
            host.OnUi(() => ((ApplicationBarIconButton)main.ApplicationBar.Buttons[0]).RaiseClick());
            SearchPage page = host.Shown<SearchPage>();
            SearchViewModel model = Model<SearchViewModel>(page);

            int before = server.RequestLog.Length;
            Search(page, "harbour street");
            host.WaitFor(() => model.SearchDone);
            // The text is sent URL-encoded, with a space as %20, to both the general products path
            // and the series path.
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/?") && r.Contains("q=harbour%20street&"));
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/series?") && r.Contains("q=harbour%20street&"));
            ListBox series = Element<ListBox>(page, "SearchSeriesList");
            ListBox productions = Element<ListBox>(page, "SearchProductionsList");
            // One series and 8 productions are found; when there are series results, the pivot
            // shows the series list.
            Assert.Equal(new[] { "Harbour Street" }, Titles(series));
            Assert.Equal(8, Count(productions));
            Assert.Equal(SearchViewModel.SeriesPivotItemIndex, Element<Pivot>(page, "SearchPivotControl").SelectedIndex);

            Tap(Row(series, 0), false);
            SeriesPage seriesPage = host.Shown<SeriesPage>();
            Assert.Equal("series-harbour", Model<SeriesViewModel>(seriesPage).PreLoadedData.EntityId);
            Back(page);

            Tap(Row(productions, 0), false);
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal("series-harbour-ep8", Model<ProductionViewModel>(production).PreLoadedData.EntityId);
            Back(page);

            int since = Navigations;
            Tap(Row(productions, 0), true);
            Plays(since, SmoothPlayerPage);
        }

        [Fact]
        public void ThePivotTurnsToTheListWithResultsAndThePagesComeAsTheListAsks()
        {
            MainPage main = OpenMainPage();
            host.OnUi(() => ((ApplicationBarIconButton)main.ApplicationBar.Buttons[0]).RaiseClick());
            SearchPage page = host.Shown<SearchPage>();
            SearchViewModel model = Model<SearchViewModel>(page);

            int before = server.RequestLog.Length;
            Search(page, "episode");
            host.WaitFor(() => model.SearchDone);
            // No series match episode, so the pivot turns to productions. The list counts 35 even
            // though only the first page has arrived.
            Assert.Equal(ClientResources.SearchPageNoResultsLabel, Element<TextBlock>(page, "SearchSeriesListErrorText").Text);
            Assert.Equal(SearchViewModel.ProductionsPivotItemIndex, Element<Pivot>(page, "SearchPivotControl").SelectedIndex);
            ListBox productions = Element<ListBox>(page, "SearchProductionsList");
            Assert.Equal(35, Count(productions));

            Assert.NotNull(Item<ProductionEntity>(productions, 19));
            // Reading row 19 asks for the second page (startindex 20), and the wait ends once the
            // last row, 34, has its item.
            host.WaitFor(() => productions.Items[34] != null);
            Assert.Contains(RequestsSince(before), r => r.StartsWith("GET /eapi/1.0/fi/?") && r.Contains("q=episode&") && r.Contains("startindex=20&"));
        }

        [Fact]
        public void AnEmptySearchTextIsNotSentAndNoResultsAreSaid()
        {
            MainPage main = OpenMainPage();
            host.OnUi(() => ((ApplicationBarIconButton)main.ApplicationBar.Buttons[0]).RaiseClick());
            SearchPage page = host.Shown<SearchPage>();
            SearchViewModel model = Model<SearchViewModel>(page);

            int before = server.RequestLog.Length;
            Search(page, "   ");
            // A text of only spaces sends nothing, and SearchDone stays false.
            Assert.False(model.SearchDone);
            Search(page, "nothing like this");
            host.WaitFor(() => model.SearchDone);
            string[] sent = RequestsSince(before).Where(r => r.Contains("/eapi/")).ToArray();
            // The real search sends two API requests, one for products and one for series, both
            // carrying the encoded text, and finds nothing.
            Assert.Equal(2, sent.Length);
            Assert.All(sent, r => Assert.Contains("q=nothing%20like%20this&", r));
            Assert.Equal(ClientResources.SearchPageNoResultsLabel, Element<TextBlock>(page, "SearchSeriesListErrorText").Text);
            Assert.Equal(ClientResources.SearchPageNoResultsLabel, Element<TextBlock>(page, "SearchProductionsListErrorText").Text);
            Assert.Equal(Visibility.Collapsed, Element<UIElement>(page, "SearchProductionsList").Visibility);
            Assert.Empty(Element<ListBox>(page, "SearchProductionsList").Items);
        }

        [Fact]
        public void ASearchRunAgainFromTheSavedPageStateSendsTheSameText()
        {
            var state = new Dictionary<string, object>();
            var first = new List<string>();
            var again = new List<string>();
            SearchViewModel before = null, after = null;
            host.OnUi(() =>
            {
                // The first model searches on its own, without the page, and the property names it
                // raises are recorded.
                before = new SearchViewModel(App.ApiClient);
                before.PropertyChanged += (sender, e) => first.Add(e.PropertyName);
                before.ExecutedSearchString = "silent fjord";
                before.StartSearch();
            });
            host.WaitFor(() => before.SearchDone);
            int sent = server.RequestLog.Length;
            host.OnUi(() =>
            {
                // The state is saved into the dictionary and read back by a new model, whose
                // search must send the same text. The two requests counted below are those of this
                // second search.
                before.SaveStateWhenNavigatingFrom(state);
                before.Dispose();
                after = new SearchViewModel(App.ApiClient);
                after.RestoreStateWhenNavigatedTo(state);
                after.StartSearch();
            });
            host.WaitFor(() => after.SearchDone);
            host.OnUi(() => after.Dispose());

            Assert.Equal("silent fjord", after.ExecutedSearchString);
            Assert.Equal(2, RequestsSince(sent).Count(r => r.Contains("q=silent%20fjord&")));
            Assert.Equal(before.SearchProductions.Count, after.SearchProductions.Count);
            // Both models find the same 4 productions and 1 series.
            Assert.Equal(4, after.SearchProductions.Count);
            Assert.Equal(1, after.SearchSeries.Count);
            Assert.Contains("ExecutedSearchString", first);
            Assert.All(first, name => Assert.NotNull(typeof(SearchViewModel).GetProperty(name)));
        }

        // ---------------------------------------------------------------- my shows (D)

        [Fact]
        public void MyShowsListsTheHistoryToPlayOrOpenButNotTheExpired()
        {
            Watched("series-news-ep2", "prod-old-reel", "series-puffin-ep1", "series-news-ep1");
            MainPage main = OpenMainPage();
            host.OnUi(() => Element<UIElement>(main, "MoreWatchedProductionItems").RaiseTap());
            MyShowsPage page = host.Shown<MyShowsPage>();
            ListBox list = Element<ListBox>(page, "WatchedProductionsList");

            // Four entries, given latest first; the list shows them in that order, with episodes
            // under their series name.
            Assert.Equal(new[] { "Evening News", "The Old Reel", "Puffin Island", "Evening News" }, Titles(list));
            // Row 1 is The Old Reel, which has expired.
            Assert.True(Row(list, 1).Expired);

            int since = Navigations;
            // The thumbnail and title taps on the expired row do nothing. The title tap on row 2
            // opens Puffin Island's page and is the only navigation.
            Tap(Row(list, 1), true);
            Tap(Row(list, 1), false);
            Tap(Row(list, 2), false);
            ProductionPage production = host.Shown<ProductionPage>();
            Assert.Equal("series-puffin-ep1", Model<ProductionViewModel>(production).PreLoadedData.EntityId);
            Assert.Single(NavigationsSince(since));
            Back(page);

            since = Navigations;
            // Row 0's thumbnail plays on the non-smooth player page.
            Tap(Row(list, 0), true);
            Plays(since, PlayerPage);
        }
    }
}
