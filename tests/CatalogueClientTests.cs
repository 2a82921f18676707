/*
 * Integration tests that drive the app's API client against the local catalogue server that
 * ServerFixture starts and later disposes. Each test reaches that server through its constructor,
 * which resets the response delay and client versions so one test's changes do not carry into the
 * next. Every request goes through Call, which starts the request on the UI dispatcher and pumps
 * that dispatcher until the callback has fired, checking that the callback ran on the UI thread.
 * The tests cover paging, featured lists, search, series gathered across pages, single entities,
 * signed anonymous acquisition, the update check, and errors from an unreachable or slow server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using MediaApiServer;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.Versioning;
using Nokia.Media.Video.Versioning.EventArguments;
using Nokia.Media.VideoClient;
using Nokia.Media.VideoClient.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The replacement catalogue server, at the address the app's ini names, for every test class
    /// that talks to it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// Starts the server at construction, so it is listening before any test that receives this
        /// fixture sends a request.
        /// </summary>
        public ServerFixture()
        {
            Server = new CatalogueServer();
            Server.Start();
        }

        /// <summary>
        /// The setter is private, so tests can change the server's settings but cannot replace the
        /// server itself.
        /// </summary>
        public CatalogueServer Server { get; private set; }

        /// <summary>
        /// Stops the server when the fixture is disposed.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [Collection("app")]
    public class CatalogueClientTests
    {
        private readonly CatalogueServer server;

        /// <summary>
        /// xUnit builds a new instance for each test, so these resets run before every test.
        /// </summary>
        public CatalogueClientTests(ServerFixture fixture)
        {
            server = fixture.Server;
            // A test that slows the server down leaves the delay set, so without this reset later
            // tests would wait for their responses.
            server.ResponseDelay = TimeSpan.Zero;
            // Resets the client versions on the shared server before every test, as the delay is
            // reset above.
            server.ResetClientVersions();
        }

        /// <summary>
        /// Starts a call on the UI thread and waits there for its callback, which must come on the
        /// UI thread too.
        /// </summary>
        internal static Tuple<T, Exception> Call<T>(Action<Action<T, Exception>> start)
        {
            // The callback is expected on this dispatcher's thread, and this dispatcher is pumped
            // while waiting.
            var dispatcher = Deployment.Current.Dispatcher;
            // The tuple stays null until the callback runs. A callback that passes null data and a
            // null error still ends the wait, because the tuple itself is not null.
            Tuple<T, Exception> result = null;
            // Invoke runs the starter on the UI thread, so event subscriptions and the request
            // itself are made there.
            dispatcher.Invoke(() => start((data, error) =>
            {
                Assert.True(dispatcher.CheckAccess());
                result = Tuple.Create(data, error);
            }));
            // Pumps the UI dispatcher so the callback can be delivered. The test fails unless
            // RunUntil reports that a result arrived within 30 seconds.
            Assert.True(dispatcher.RunUntil(() => result != null, TimeSpan.FromSeconds(30)));
            return result;
        }

        /// <summary>
        /// Builds a separate client whose EAPI settings differ from the app's in one key. For
        /// example, ClientWith("Timeout", "1") gives a client with a one-unit timeout and otherwise
        /// the app's URLs and credentials.
        /// </summary>
        private static IApiClient ClientWith(string key, string value)
        {
            // Copies the section, so the override does not change App.Configuration or
            // App.ApiClient.
            var section = new Dictionary<string, string>(App.Configuration.Section("EAPI"));
            // The indexer replaces an existing key or adds a missing one.
            section[key] = value;
            var settings = new ApiSettings(section);
            return new MediaApiClient(new HttpClient(settings), settings, new DispatcherProvider());
        }

        [Fact]
        public void ProvidersComePagedWithTheirTotal()
        {
            var first = Call<EntityList<ProviderEntity>>(done =>
            {
                // This client method reports through an event rather than a callback argument, so
                // the handler is attached before the request is made.
                App.ApiClient.ProvidersDataAvailable += (data, error) => done(data, error);
                App.ApiClient.GetProviders(0, 20);
            });
            Assert.Null(first.Item2);
            Assert.Equal(new[] { "Archive Vault", "Indie Screen", "Northwind TV" }, first.Item1.Select(p => p.Name));
            // The total of 3 equals the number of names returned, so a page of 20 holds every
            // provider.
            Assert.Equal(3, first.Item1.PagingInfo.Total);

            var provider = Call<ProviderEntity>(done => App.ApiClient.GetProviderEntity("prov-northwind", (data, error) => done(data, error)));
            Assert.Equal(2, provider.Item1.ProviderChannels.Count);
        }

        [Fact]
        public void TheTerritoryAndAProviderHaveFeaturedLists()
        {
            var territory = Call<EntityList<ProductionList>>(done => App.ApiClient.GetTerritoryFeaturedProductions((data, error) => done(data, error)));
            // The territory-wide list is the one whose provider has an empty id. Single fails if
            // there is no such list or more than one.
            ProductionList list = territory.Item1.Single(l => string.IsNullOrEmpty(l.ProductionListProvider.EntityId));
            Assert.Equal(6, list.Productions.Count);

            var provider = Call<EntityList<ProductionList>>(done => App.ApiClient.GetProviderFeaturedProductions("prov-indie", (data, error) => done(data, error)));
            Assert.Equal("Indie Screen", provider.Item1.First().ProductionListProvider.Name);
            Assert.Equal(2, provider.Item1.First().Productions.Count);
        }

        [Fact]
        public void ProductionsOfAProviderACategoryAndAChannelArePaged()
        {
            // The third and fourth arguments are a page index and a page size. Page 1 of 33
            // productions at 20 per page holds 33 - 20 = 13 items.
            var second = Call<EntityList<ProductionEntity>>(done => App.ApiClient.GetProviderProductions("prov-northwind", 1, 20, (data, error) => done(data, error)));
            Assert.Equal(33, second.Item1.PagingInfo.Total);
            Assert.Equal(13, second.Item1.Count());
            // Facets come with the page; the videocategory facet lists 4 category values.
            Assert.Equal(4, second.Item1.Facets.Single(f => f.Field == "videocategory").Values.Count);

            // Restricting to the news category gives a total of 14, all from a single series.
            var news = Call<EntityList<ProductionEntity>>(done => App.ApiClient.GetProviderCategoryProductions("prov-northwind", "news", 0, 20, (data, error) => done(data, error)));
            Assert.Equal(14, news.Item1.PagingInfo.Total);
            Assert.All(news.Item1, p => Assert.Equal("series-news", p.ProductionSeries.EntityId));

            // Channel productions are filtered by channel, so every item carries that channel's
            // id.
            var kids = Call<EntityList<ProductionEntity>>(done => App.ApiClient.GetChannelProductions("chan-northwind-kids", 0, 20, (data, error) => done(data, error)));
            Assert.Equal(6, kids.Item1.Count());
            Assert.All(kids.Item1, p => Assert.Equal("chan-northwind-kids", p.ProductionChannel.EntityId));
        }

        [Fact]
        public void SearchFindsProductionsAndSeriesInTheCatalogueOrInOneProvider()
        {
            var everywhere = Call<EntityList<ProductionEntity>>(done =>
            {
                App.ApiClient.SearchProductionsDataAvailable += (data, error) => done(data, error);
                App.ApiClient.GetSearchProductions("winter", 0, 20);
            });
            // Sorting descending makes the check independent of the order the server returns:
            // "prod-long-winter" sorts after "prod-aurora-concert".
            Assert.Equal(new[] { "prod-long-winter", "prod-aurora-concert" }, everywhere.Item1.Select(p => p.EntityId).OrderByDescending(id => id));

            var inNorthwind = Call<EntityList<SeriesEntity>>(done =>
            {
                App.ApiClient.SearchSeriesDataAvailable += (data, error) => done(data, error);
                // The fourth argument restricts the search to one provider; the query "s" then
                // matches a single series.
                App.ApiClient.GetSearchSeries("s", 0, 20, "prov-indie");
            });
            Assert.Equal("series-shorts", inNorthwind.Item1.Single().EntityId);
        }

        [Fact]
        public void AllSeriesOfAProviderAGenreAndAChannelAreChainedAcrossPages()
        {
            // The number is the page size used while chaining. With 3 per page, the 4 series need
            // two requests (3 + 1) before the callback delivers them all.
            var provider = Call<EntityList<SeriesEntity>>(done => App.ApiClient.GetAllProviderSeries("prov-northwind", 3, (data, error) => done(data, error)));
            Assert.Equal(4, provider.Item1.Count());
            // A page size of 1 forces one request per drama series, two in all.
            var drama = Call<EntityList<SeriesEntity>>(done => App.ApiClient.GetAllGenreSeries("prov-northwind", "drama", 1, (data, error) => done(data, error)));
            Assert.Equal(new[] { "series-fjord", "series-harbour" }, drama.Item1.Select(s => s.EntityId).OrderBy(id => id));
            // A page size of 250 gets the channel's only series in a single request.
            var channel = Call<EntityList<SeriesEntity>>(done => App.ApiClient.GetAllChannelSeries("chan-northwind-kids", 250, (data, error) => done(data, error)));
            Assert.Equal("series-puffin", channel.Item1.Single().EntityId);
        }

        [Fact]
        public void ASeriesItsProductionsAndOneProduction()
        {
            var series = Call<SeriesEntity>(done =>
            {
                App.ApiClient.SeriesEntityDataAvailable += (data, error) => done(data, error);
                App.ApiClient.GetSeriesEntity("series-harbour");
            });
            Assert.Equal("Harbour Street", series.Item1.Name);

            var episodes = Call<EntityList<ProductionEntity>>(done =>
            {
                App.ApiClient.SeriesProductionsDataAvailable += (data, error) => done(data, error);
                App.ApiClient.GetSeriesProductions("series-harbour", 0, 20);
            });
            Assert.Equal(8, episodes.Item1.PagingInfo.Total);

            var production = Call<ProductionEntity>(done => App.ApiClient.GetProductionEntity("prod-aurora-concert", (data, error) => done(data, error)));
            Assert.Equal("none", production.Item1.ProductionMedia.ContentProtection);
            // An unknown id gives neither data nor an error. Call still returns, because it waits
            // for the tuple and not for non-null data.
            var missing = Call<ProductionEntity>(done => App.ApiClient.GetProductionEntity("no-such-id", (data, error) => done(data, error)));
            Assert.Null(missing.Item1);
            Assert.Null(missing.Item2);
        }

        [Fact]
        public void TheAnonymousAcquisitionIsSignedAndRefusedForAWrongSecret()
        {
            // Anonymous acquisition returns a Smooth Streaming manifest address for the production
            // and a PlayReady licence address.
            var product = Call<AcquireProductAnonymously>(done => App.ApiClient.GetProductAnonymously("series-fjord-ep1", (data, error) => done(data, error)));
            Assert.EndsWith("/ss/series-fjord-ep1.ism/Manifest", product.Item1.ProductUrl.AbsoluteUri);
            Assert.Contains("/playready/", product.Item1.LicenseUrl.AbsoluteUri);

            // A client signing with the wrong secret is refused and gets no product.
            var refused = Call<AcquireProductAnonymously>(done => ClientWith("Secret", "wrong").GetProductAnonymously("series-fjord-ep1", (data, error) => done(data, error)));
            Assert.Null(refused.Item1);

            // A query in mixed case is signed as the server checks it.
            string header = new OAuthentication().GenerateAuthorizationHeader(string.Empty, "key", "secret", "POST", "http://127.0.0.1:8080/eapi/products?Zeta=1&alpha=2");
            // The header is built from the full URL including the query, while Verify is given the
            // path and query separately. In OAuth 1.0 parameters are sorted by byte value, so
            // "Zeta" ('Z' is 0x5A) comes before "alpha" ('a' is 0x61); sorting without regard to
            // case would order them the other way and change the signature.
            Assert.True(OAuth.Verify(header, "POST", "http://127.0.0.1:8080/eapi/products", "Zeta=1&alpha=2", "key", "secret"));
        }

        [Theory]
        [InlineData(CatalogueServer.AppProductId, false, false)]
        [InlineData("optional-update-client", true, false)]
        [InlineData("mandatory-update-client", true, true)]
        public void TheUpdateCheckReadsTheClientVersions(string clientId, bool optional, bool mandatory)
        {
            // The manager makes its request through the app's shared client.
            var manager = new EapiUpdateManager(App.ApiClient);
            var result = Call<ClientVersionsCheckCompletedEventArgs>(done =>
            {
                // The completion arguments are passed as the data, and the error is always null
                // here.
                manager.CheckForUpdateCompleted += (sender, args) => done(args, null);
                manager.CheckForUpdate(clientId, "1.0.23.1");
            });
            Assert.Equal(optional, result.Item1.OptionalUpdateAvailable);
            Assert.Equal(mandatory, result.Item1.MandatoryUpdateAvailable);
        }

        [Fact]
        public void NoServerAndASlowServerEndInAnError()
        {
            // Nothing answers at this base URL, so the request fails and the error arrives as a
            // WebException.
            var nobody = Call<ProductionEntity>(done => ClientWith("BaseURL", "http://127.0.0.1:9/eapi").GetProductionEntity("prod-long-winter", (data, error) => done(data, error)));
            Assert.IsType<WebException>(nobody.Item2);

            // With no server delay, a timeout of "300" is long enough for the response to arrive.
            var patient = Call<ProductionEntity>(done => ClientWith("Timeout", "300").GetProductionEntity("prod-long-winter", (data, error) => done(data, error)));
            Assert.Equal("prod-long-winter", patient.Item1.EntityId);

            // With a 3-second delay and a timeout of "1", the client gives up first: no data and a
            // WebException. The constructor clears this delay before the next test.
            server.ResponseDelay = TimeSpan.FromSeconds(3);
            var slow = Call<ProductionEntity>(done => ClientWith("Timeout", "1").GetProductionEntity("prod-long-winter", (data, error) => done(data, error)));
            Assert.Null(slow.Item1);
            Assert.IsType<WebException>(slow.Item2);
        }
    }
}
