/*
 * Unit tests for library parts that need no catalogue server: settings read from an EAPI section,
 * the OAuth authorization header, JSON deserialisation of catalogue pages, isolated-storage
 * settings, manifest and version parsing, the rules for offering updates, and the marketplace
 * mixin. Each test builds its own objects, except the storage test, which writes under a key
 * prefixed with the class name and deletes it again.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Phone.Tasks;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.MediaApi.Versioning;
using Nokia.Media.Video.PhoneAppUtils;
using Nokia.Media.Video.Utils;
using Nokia.Media.Video.Versioning;
using Nokia.Media.Video.Versioning.EventArguments;
using Nokia.Media.Video.Versioning.Mixins;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Returns a new dictionary on each call, so a test can change its copy freely. It has no
        /// Timeout key, so the default timeout applies.
        /// </summary>
        private static Dictionary<string, string> EapiSection()
        {
            return new Dictionary<string, string>
            {
                { "Version", "1.0" }, { "Token", "dev-token" }, { "BaseURL", "http://127.0.0.1:8080/eapi" },
                { "SecureURL", "http://127.0.0.1:8080/eapi-secure" }, { "Consumer", "demo-consumer" },
                { "Secret", "demo-secret" }, { "EapiEnvironment", "local" }
            };
        }

        [Fact]
        public void ApiSettingsReadTheSectionAndRefuseAMissingKeyOrABadTimeout()
        {
            var section = EapiSection();
            var settings = new ApiSettings(section);
            // BaseUrl is taken as given; the default timeout is 10 seconds. Territory "fi" is not
            // a key in this section.
            Assert.Equal("http://127.0.0.1:8080/eapi", settings.BaseUrl);
            Assert.Equal(TimeSpan.FromSeconds(10), settings.RequestTimeout);
            Assert.Equal("fi", settings.Territory);

            // A timeout that is not a number makes construction throw a plain Exception with this
            // message.
            section["Timeout"] = "ten";
            Assert.Equal("Cannot parse Timeout", Assert.Throws<Exception>(() => new ApiSettings(section)).Message);
            // The bad timeout is removed first, so the next failure can only come from the missing
            // Secret.
            section.Remove("Timeout");
            section.Remove("Secret");
            Assert.Equal("Secret not defined", Assert.Throws<Exception>(() => new ApiSettings(section)).Message);
        }

        /// <summary>
        /// Rebuilds the HMAC-SHA1 signature from the header's own nonce and timestamp, since those
        /// change on every call, and compares it with the signature the header carries.
        /// </summary>
        [Fact]
        public void TheOAuthHeaderCarriesAnHmacSha1SignatureOfTheBaseString()
        {
            string url = "http://127.0.0.1:8080/eapi-secure/1.0/fi/products";
            string header = new OAuthentication().GenerateAuthorizationHeader(string.Empty, "demo-consumer", "demo-secret", "POST", url);

            Assert.StartsWith("OAuth realm=\"\",oauth_consumer_key=\"demo-consumer\"", header);
            // Collects every name="value" pair in the header. ToDictionary would throw if a name
            // appeared twice.
            var p = Regex.Matches(header, "(\\w+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            // The OAuth parameters, in sorted order as the signature base requires; realm is not
            // part of them.
            string parameters = string.Format("oauth_consumer_key=demo-consumer&oauth_nonce={0}&oauth_signature_method=HMAC-SHA1&oauth_timestamp={1}&oauth_version=1.0",
                p["oauth_nonce"], p["oauth_timestamp"]);
            // The base string is the method, the encoded URL and the encoded parameter string,
            // joined by '&'.
            string baseString = "POST&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(parameters);
            // The signing key is the consumer secret followed by '&' and an empty token secret.
            string expected = Convert.ToBase64String(new HMACSHA1(Encoding.UTF8.GetBytes("demo-secret&")).ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            // The header carries the Base64 signature in percent-encoded form.
            Assert.Equal(Uri.EscapeDataString(expected), p["oauth_signature"]);
        }

        [Fact]
        public void TheSerializerReadsACataloguePage()
        {
            string json = "{\"items\":[{\"id\":\"prod-1\",\"type\":\"videoproduction\",\"name\":\"Episode 1\",\"duration\":1320," +
                "\"expirydate\":\"2030-12-31T23:59:00Z\",\"thumbnails\":{\"176x99\":\"http://127.0.0.1:8080/img/p.jpg\"}," +
                "\"videocontentpartner\":{\"id\":\"prov-1\",\"name\":\"Provider One\"},\"videoseries\":{\"id\":\"series-1\",\"name\":\"Series One\"}," +
                "\"videomedia\":[{\"url\":\"http://127.0.0.1:8080/media/prod-1.mp4\",\"streamtype\":\"mp4\",\"contentprotection\":\"none\"}]}]," +
                "\"paging\":{\"total\":41,\"startindex\":20,\"itemsperpage\":20}," +
                "\"facets\":[{\"field\":\"videocategory\",\"values\":[{\"id\":\"news\",\"name\":\"News\",\"count\":1}]}]}";
            // The page has a single production, paging where startindex 20 with 20 per page marks
            // the second page of 41, and one category facet.
            var page = new MediaApiSerializer().DeserializeResponse<EntityList<ProductionEntity>>(json);

            ProductionEntity production = Assert.Single(page);
            Assert.Equal("Episode 1", production.Name);
            Assert.Equal("prov-1", production.ProductionProvider.EntityId);
            Assert.Equal("Series One", production.ProductionSeries.Name);
            // The expiry date lies in 2030, so the production is not expired while the clock is
            // before that date.
            Assert.False(production.IsExpired);
            Assert.Equal(41, page.PagingInfo.Total);
            Assert.Equal("news", page.Facets.Single().Values.Single().EntityId);
            // A field missing from the JSON is left null rather than filled with a default.
            Assert.Null(new MediaApiSerializer().DeserializeResponse<ClientVersions>("{}").Mandatory);
        }

        [Fact]
        public void TheStorageManagerSavesReadsAndDeletesAndReportsWhatIsMissing()
        {
            IIsolatedStorageManager manager = new IsolatedStorageManager();
            manager.SaveSettings("LibraryTests.Flag", true);
            // The second save overwrites the first, so reading back gives false.
            manager.SaveSettings("LibraryTests.Flag", false);
            Assert.False(manager.ReadSettings<bool>("LibraryTests.Flag"));

            string text = "kept";
            // Asking for a string under a key that holds a bool returns false and leaves the ref
            // value unchanged.
            Assert.False(manager.TryReadSettings("LibraryTests.Flag", ref text));
            Assert.Equal("kept", text);
            manager.DeleteSettings("LibraryTests.Flag");
            bool flag = true;
            // For a deleted key TryReadSettings also returns false without touching the ref value,
            // whereas ReadSettings throws.
            Assert.False(manager.TryReadSettings("LibraryTests.Flag", ref flag));
            Assert.True(flag);
            Assert.Throws<IsolatedStorageException>(() => manager.ReadSettings<bool>("LibraryTests.Flag"));
            // A key that is only whitespace is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => manager.SaveSettings(" ", 1));
        }

        [Fact]
        public void TheVersionIsReadFromTheManifestAndCheckedPartByPart()
        {
            // Version and product id come from the app manifest; the service version is 1.0.
            Assert.Equal("1.0.23.1", AppManifestReader.Version());
            Assert.Equal("823ee1b8-8836-479a-a766-b98f97a73c63", AppManifestReader.ProductId());
            Assert.Equal(new Version(1, 0), AppVersion.ServiceVersion());
            // "1, 2" is accepted, an empty part between dots is refused, and five parts are one
            // more than the four-part limit.
            Assert.True(AppVersion.IsValidVersion("1, 2"));
            Assert.False(AppVersion.IsValidVersion("1..2"));
            Assert.False(AppVersion.IsValidVersion("1.2.3.4.5"));
        }

        /// <summary>
        /// Each row is judged against the app's manifest version, 1.0.23.1. 1.0.24 is newer, so a
        /// mandatory update is due; an equal mandatory version with optional 1.1 gives only an
        /// optional update; older versions give neither; the invalid "1.x" offers nothing.
        /// </summary>
        [Theory]
        [InlineData("1.0.24", null, true, false)]
        [InlineData("1.0.23.1", "1.1", false, true)]
        [InlineData("1.0.22", "1.0.23.1", false, false)]
        [InlineData("1.x", "0.9", false, false)]
        public void AnUpdateIsOfferedOnlyForAValidNewerVersion(string mandatory, string optional, bool mandatoryNeeded, bool optionalNeeded)
        {
            var versions = new ClientVersions
            {
                Mandatory = new ClientVersion { Value = mandatory },
                Optional = optional == null ? null : new ClientVersion { Value = optional }
            };
            var args = new ClientVersionsCheckCompletedEventArgs(versions);
            Assert.Equal(mandatoryNeeded, args.MandatoryUpdateAvailable);
            Assert.Equal(optionalNeeded, args.OptionalUpdateAvailable);
            // Null versions give no optional version and no mandatory update, rather than an
            // exception.
            Assert.Null(new ClientVersionsCheckCompletedEventArgs(null).OptionalVersion);
            Assert.False(new ClientVersionsCheckCompletedEventArgs(null).MandatoryUpdateAvailable);
        }

        [Fact]
        public void TheUpdateCheckRefusesABlankIdAndAMissingListener()
        {
            // The client is built from null parts; every check below throws before the client
            // would be used.
            var manager = new EapiUpdateManager(new MediaApiClient(null, null, null));
            // A blank id is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => manager.CheckForUpdate("  ", "1.0.23.1"));
            // A valid id with no CheckForUpdateCompleted handler attached throws
            // InvalidOperationException, since the result would have nowhere to go.
            Assert.Throws<InvalidOperationException>(() => manager.CheckForUpdate("823ee1b8", "1.0.23.1"));
            Assert.Throws<ArgumentNullException>(() => new EapiUpdateManager(null));
        }

        /// <summary>
        /// Implements only the launcher property; OpenMarketplace is not declared here and comes
        /// from the mixin side, working through this property.
        /// </summary>
        private class Mixin : IMarketplaceMixin
        {
            public IMarketplaceLauncher MarketplaceLauncher { get; set; }
        }

        [Fact]
        public void TheMixinOpensTheStorePageOfThisApp()
        {
            var mixin = new Mixin();
            // With no launcher set, opening the marketplace throws NullReferenceException.
            Assert.Throws<NullReferenceException>(() => mixin.OpenMarketplace());
            mixin.MarketplaceLauncher = new MarketplaceLauncher();
            mixin.OpenMarketplace();
            // MarketplaceDetailTask.Shown records what was displayed; the last entry is this app's
            // own store page.
            Assert.Equal("Applications (this app)", MarketplaceDetailTask.Shown.Last());
        }
    }
}
