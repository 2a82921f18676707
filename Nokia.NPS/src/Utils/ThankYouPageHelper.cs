/*
 * Reads the device model, country and UI locale, requests a product page from a remote service
 * with WebClient, and exposes the returned share URL only if its host is on a fixed list.
 * FetchSharingUrl returns a Guid token that keys three dictionaries: clientCache holds the
 * WebClient, timerCache holds a 20-second timeout timer, and jsonResponse holds the parsed Data
 * once the download completes. Every path that follows a request ends in FetchShareURLCompleted:
 * missing social accounts, cancellation, error, a parsed result, or an exception in the handler.
 * After that event the caller passes its token to GetShareUrl. Separately, CheckNokiaCareInstalled
 * looks up a package by a fixed product id so that LaunchCare can start it, and CleanUp disposes
 * timers, cancels busy clients and empties the caches.
 */
using CellNative;
using Nokia.NPS.Utils;
using RegistryRT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Phone.Management.Deployment;

namespace Nokia.NPS.Utils
{
    /// <summary>
    /// Raised with empty EventArgs, so a handler cannot tell which request finished and must ask
    /// GetShareUrl with the token it holds.
    /// </summary>
    public delegate void GetShareURLEventHandler(object sender, EventArgs e);

    /// <summary>
    /// NPS Tool for Custom Thank You Page.
    /// </summary>
    public sealed class ThankYouPageHelper
    {
        /// <summary>
        /// Cleans up all the resources that were used by NPS in CCS server calls
        /// </summary>
        public void CleanUp()
        {
            LogResult("In CleanUp begin ", false);
            // Disposing each timer before the Clear stops further timeouts from being scheduled,
            // and a callback that still arrives finds its key gone and returns at its first check.
            if (timerCache.Keys != null && timerCache.Keys.Count > 0)
            {
                foreach (var key in timerCache.Keys)
                {
                    var timerObject = timerCache[key];
                    if (timerObject != null)
                    {
                        timerObject.Dispose();
                    }
                }
                timerCache.Clear();
            }

            // Cancelling makes WebClient raise DownloadStringCompleted with Cancelled set. If that
            // handler runs after the Clear below, it finds no cached client, takes the
            // invalid-sender branch and still raises FetchShareURLCompleted.
            if (clientCache.Keys != null && clientCache.Keys.Count > 0)
            {
                foreach (var key in clientCache.Keys)
                {
                    var client = clientCache[key];
                    if (client != null)
                    {
                        try
                        {
                            if (client.IsBusy)
                                client.CancelAsync();
                        }
                        catch (Exception e)
                        {
                            LogResult(e.ToString(), false);
                        }
                    }
                }
                clientCache.Clear();
            }

            // After this, GetShareUrl returns false for every earlier token, and
            // NokiaCareInstallationStatus stays false until FetchNokiaCareStatus runs again.
            jsonResponse.Clear();
            careApplicationPackage = null;
            LogResult("In CleanUp end ", true);
        }

        /// <summary>
        /// Checks whether Nokia Care is installed
        /// </summary>
        /// <value>
        /// Returns true if installed, else false
        /// </value>
        public bool NokiaCareInstallationStatus
        {
            get
            {
                // Reflects only the last CheckNokiaCareInstalled run, so it is false until
                // FetchNokiaCareStatus has been called.
                return (careApplicationPackage != null);
            }
        }

        /// <summary>
        /// Launches Nokia Care
        /// </summary>
        public void LaunchCare()
        {
            // Does nothing when no matching package was found; String.Empty passes no launch
            // arguments.
            if (null != careApplicationPackage)
            {
                careApplicationPackage.Launch(String.Empty);
            }
        }

        /// <summary>
        /// Drops spaces, carriage returns, line feeds and tabs and keeps every other character, so
        /// "Model 909\r\n" becomes "Model909". A null str throws on str.Length.
        /// </summary>
        public String ExceptBlanks(String str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; ++i)
            {
                switch (str[i])
                {
                    case ' ':
                    case '\r':
                    case '\n':
                    case '\t':
                        break;
                    default:
                        sb.Append(str[i]);
                        break;
                }
            }
            return sb.ToString();
        }

        public void LogResult(String log, Boolean flush = false)
        {
        }

        #region Public Members

        /// <summary>
        /// Event notification to consumer
        /// </summary>
        public event GetShareURLEventHandler FetchShareURLCompleted;

        /// <summary>
        /// Checks whether Nokia Care is installed on the device.
        /// </summary>
        public void FetchNokiaCareStatus()
        {
            CheckNokiaCareInstalled();
        }

        /// <summary>
        /// Call to CCS SERVER to fetch sharing URL.
        /// </summary>
        /// <returns>
        /// Returns a token to the visit the sharing URL. This token is persisted across application sessions
        /// </returns>
        public object FetchSharingUrl()
        {
            // Without a Live ID or Facebook ID no request is sent, but the completion event is
            // still raised so listeners are not left waiting. The null token then matches nothing
            // in GetShareUrl.
            if (!CheckSocialNetworksAreConfiguredInDevice())
            {
                SendNotification();
                return null;
            }
            else
            {
                var registry = new CRegistryRT();
                // Blanks are removed because the model name goes into the query string unescaped.
                var deviceModel = ExceptBlanks(registry.GetRegistryValue(DEVICE_NAME_PATH, DEVICE_NAME_PROPERTYNAME));
                // Any "909" substring is rewritten before sending, so "Model909" becomes
                // "Model1020".
                if (deviceModel.Contains("909"))
                {
                    deviceModel = deviceModel.Replace("909", "1020");
                }
                string countrycode = null;
                // The home country id is cut to the two characters at indexes 3 and 4, so it needs
                // at least five characters. Without an id, the current region is used instead.
                // Both paths end upper-cased: region "US" gives "us" and then "US".
                if ((countrycode = Cellcore.GetHomeCountryId()) != null)
                {
                    countrycode = countrycode.Substring(3, 2);
                }
                else
                {
                    countrycode = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant();
                }
                countrycode = countrycode.ToUpper();
                // A culture name such as "en-US" is passed unchanged as the locale; version "1"
                // and platform "WP" are fixed.
                var localeCode = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                return FetchSharingUrl(GetCCSDomain(), "1", "WP", deviceModel, countrycode, localeCode);
            }
        }

        /// <summary>
        /// Validates whether the call to CCS Server is success or NOT
        /// </summary>
        /// <param name="token">
        /// Keeps track of which response belongs to the corresponding page visit. Persist it if user has to be prompted only once per device
        /// </param>
        /// <param name="url">
        /// The share URL from the CCS server response
        /// </param>
        /// <returns>
        /// Returns true if the call to CCS server is success, else false
        /// </returns>
        public bool GetShareUrl(object token, out string url)
        {
            Data resultData = null;
            // Three cases leave resultData null and the result false: a null token from a skipped
            // request, a token that has not completed, or one whose reply failed to parse.
            if (token != null && jsonResponse.ContainsKey(token))
                resultData = jsonResponse[token];
            url = null;
            // Both the outer status and productPage.status must equal "1" after trimming, so " 1 "
            // passes but "01" does not. The uri must then also pass ValidateUrl.
            if (resultData != null && !string.IsNullOrEmpty(resultData.status) && resultData.status.Trim() == "1")
            {
                ProductPage productPage = resultData.productPage;
                if (productPage != null && !string.IsNullOrEmpty(productPage.status) && productPage.status.Trim() == "1")
                {
                    url = productPage.uri;
                }
            }
            return ValidateUrl(url);
        }

        #endregion Public Members

        #region Private Members

        /// <summary>
        /// Timer callback, run on a thread-pool thread 20 seconds after the request. It returns if
        /// the completion handler already stopped the timer. Otherwise it stops the timer, so the
        /// period never fires a second time, and cancels a download still in progress. WebClient
        /// then completes with Cancelled and the handler notifies listeners.
        /// </summary>
        private void CheckFetchUrlStatus(object userState)
        {
            if (!timerCache.ContainsKey(userState))
                return;

            WebClient client = null;
            if (clientCache.ContainsKey(userState))
            {
                client = clientCache[userState];
            }
            if (client == null)
            {
                return;
            }
            StopTimer(userState);
            LogResult("In Timer callback ", false);
            if (client != null && client.IsBusy)
            {
                try
                {
                    LogResult("In Timer callback , about to call client.CancelAsync()", false);
                    client.CancelAsync();
                }
                catch (Exception e)
                {
                    LogResult(e.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Searches the current publisher's packages for NokiaCareGuid, comparing
        /// case-insensitively, and skips any package whose Id throws when read.
        /// careApplicationPackage is set only on a match and is not reset otherwise.
        /// </summary>
        private void CheckNokiaCareInstalled()
        {
            LogResult("In CheckNokiaCareInstalled()", false);
            var packages = InstallationManager.FindPackagesForCurrentPublisher();
            if (packages != null)
            {
                foreach (Package package in packages)
                {
                    try
                    {
                        if (NokiaCareGuid.Equals(package.Id.ProductId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            LogResult("Found Nokia Care GUID");
                            careApplicationPackage = package;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
        }

        private async Task<int> DummyMethodToSimulateWebClientRequest(WebClient client, string url)
        {
            LogResult("DummyMethodToSimulateWebClientRequest to simulate network delay", false);
            return await Task.Run(
                                async () =>
                                {
                                    await Task.Delay(13000);
                                    client.DownloadStringAsync(new Uri(url));
                                    return 13;
                                });
        }

        /// <summary>
        /// Builds a URL such as
        /// "{domain}/nps/api/v1/getProductPage?platformType=WP&amp;device=Model1020&amp;country=US&amp;locale=en-US"
        /// with the values inserted unescaped. The client is cached before the download starts, and
        /// the token is the download's user state, so both the completion handler and the timer
        /// callback can find it. An exception, for example from a malformed Uri, returns null
        /// without raising the event.
        /// </summary>
        private object FetchSharingUrl(string domain, string version, string platformType, string deviceModel, string countryCode, string localeCode)
        {
            try
            {
                var client = new WebClient();
                LogResult("WebClient created", false);
                var url = string.Format("{0}/nps/api/v{1}/getProductPage?platformType={2}&device={3}&country={4}&locale={5}", domain, version, platformType, deviceModel, countryCode, localeCode);
                LogResult("URL to send is " + url, false);
                client.DownloadStringCompleted += client_DownloadStringCompleted;
                // A new Guid per call keeps keys unique, so the dictionary Add calls here and in
                // the handler never see a duplicate.
                object token = Guid.NewGuid();
                clientCache.Add(token, client);
                client.DownloadStringAsync(new Uri(url), token);
                StartSendTimer(token);
                return token;
            }
            catch (Exception ex)
            {
                LogResult(ex.ToString(), false);
                return null;
            }
        }

        /// <summary>
        /// Matches the finished download to its cached client through e.UserState and rejects any
        /// sender that is not that client. It stops the timer and unsubscribes before looking at
        /// the result. Cancelled, failed, unparsed and parsed downloads each end in one
        /// SendNotification call.
        /// </summary>
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                var userToken = e.UserState;

                WebClient client = null;
                if (clientCache.ContainsKey(userToken))
                {
                    client = clientCache[userToken];
                }
                if (client == null || client != sender)
                {
                    LogResult("Invalid sender\t");
                    SendNotification();
                    return;
                }
                // Stopping the timer first keeps CheckFetchUrlStatus from cancelling a request
                // that has already finished.
                StopTimer(userToken);
                client.DownloadStringCompleted -= client_DownloadStringCompleted;
                if (e.Cancelled)
                {
                    LogResult("client_DownloadStringCompleted cancelled the request\t", false);
                    SendNotification();
                    return;
                }
                if (e.Error != null)
                {
                    LogResult("client_DownloadStringCompleted\t" + e.Error, false);
                    SendNotification();
                    return;
                }
                var result = e.Result;
                LogResult("client_DownloadStringCompleted\te.Result is " + result, false);
                // Only non-null parse results are stored, so a reply that CCSResponseParser
                // rejects leaves no entry for GetShareUrl to find.
                if (result != null)
                {
                    var parser = new CCSResponseParser();
                    var data = parser.ParseData(result, this);
                    if (data != null)
                    {
                        jsonResponse.Add(userToken, data);
                    }
                }
                SendNotification();
            }
            catch (Exception ex)
            {
                LogResult(ex.ToString(), false);
                SendNotification();
            }
        }

        private string GetCCSDomain()
        {
            return CCSServerDomainRelease;
        }

        private void SendNotification()
        {
            // Runs on whichever thread reached this point: the download-completed handler's
            // thread, or the caller of FetchSharingUrl when no account is configured.
            if (FetchShareURLCompleted != null)
            {
                LogResult("Send FetchShareURLCompleted event ", false);
                FetchShareURLCompleted(this, new EventArgs());
            }
        }

        private void StartSendTimer(object state)
        {
            // Due time and period are both 20 seconds. The first callback disposes the timer, so
            // in effect it is a one-shot timeout.
            Timer timer = new Timer(CheckFetchUrlStatus, state, new TimeSpan(0, 0, 20), new TimeSpan(0, 0, 20));
            timerCache.Add(state, timer);
            LogResult("Timer started", false);
        }

        private void StopTimer(object userState)
        {
            // Ignores a token that was already stopped, so both the handler and the timer callback
            // can call this.
            if (timerCache.ContainsKey(userState))
            {
                var timer = timerCache[userState];
                if (timer != null)
                {
                    timer.Dispose();
                    timerCache.Remove(userState);
                }
            }
        }

        /// <summary>
        /// Returns false for null, empty or host-less URLs. The scheme and path are not checked, so
        /// any scheme on a listed host passes.
        /// </summary>
        private Boolean ValidateUrl(string url)
        {
            Boolean retVal = false;
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    Uri tempUri = new Uri(url);
                    var host = tempUri.Host;
                    if (string.IsNullOrEmpty(host))
                        return false;
                    // The host must be one of the four listed names exactly (Uri gives it in
                    // lower case); malformed or relative URLs throw inside Uri and give false.
                    if (host == "www.nokia.example" || host == "www.nokialink.example" || host == "nokialink.example" || host == "nokia.example")
                        retVal = true;
                    else
                        retVal = false;
                }
                catch (Exception ex)
                {
                    LogResult("ValidateUrl\t" + ex, false);
                }
            }
            return retVal;
        }

        /// <summary>
        /// True when the registry helper reports either a Live ID or a Facebook ID; otherwise
        /// FetchSharingUrl sends no request.
        /// </summary>
        private bool CheckSocialNetworksAreConfiguredInDevice()
        {
            var registry = new CRegistryRT();
            if (registry == null)
                return false;
            if (registry.CheckLiveIdExists() || registry.CheckFacebookIdExists())
                return true;
            return false;
        }

        #endregion Private Members

        #region Private Constants

        private const String DEVICE_NAME_PATH = @"System\Platform\DeviceTargetingInfo";
        private const String DEVICE_NAME_PROPERTYNAME = "PhoneModelName";
        private const string NokiaCareGuid = "{ccfdca81-e2fe-44bd-8957-d0c55c636933}";
        public const string CCSServerDomainRelease = "https://nps.ccs.nokia.example";

        #endregion Private Constants

        #region Private Variables

        /// <summary>
        /// Set only by CheckNokiaCareInstalled and cleared by CleanUp; null means no matching
        /// package is known.
        /// </summary>
        private Package careApplicationPackage = null;
        /// <summary>
        /// All three dictionaries are keyed by the Guid token from FetchSharingUrl. A timerCache
        /// entry exists only while its request is outstanding, whereas clientCache entries remain
        /// until CleanUp.
        /// </summary>
        private Dictionary<object, Timer> timerCache = new Dictionary<object, Timer>();
        private Dictionary<object, Data> jsonResponse = new Dictionary<object, Data>();
        private Dictionary<object, WebClient> clientCache = new Dictionary<object, WebClient>();

        #endregion Private Variables
    }
}
