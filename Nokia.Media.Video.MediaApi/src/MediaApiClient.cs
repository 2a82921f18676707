/*
 * Builds catalogue requests for providers, productions, series, channels, featured lists, client
 * versions and anonymous product acquisition, and hands each parsed response back on the UI
 * thread. Public methods format a resource path and query string from the constants below.
 * MakeGetRequest or MakePostRequest turns these into a full URI through ApiUri and the injected
 * settings, and the HttpClient then calls a completion handler with either a stream or an
 * exception. Each handler runs GetObjectFromResponse, which deserializes the body or inspects a
 * WebException, and the dispatcher then invokes either a delegate passed in per call or one of the
 * class events. The GetAll series methods chain page requests, collecting results in one
 * SeriesRequestData until the paging info shows nothing is left, and then dispatch once.
 */
#region

using System;
using System.IO;
using System.Net;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.MediaApi.Versioning;

#endregion

namespace Nokia.Media.Video.MediaApi
{
    public class MediaApiClient : IApiClient
    {
        /// <summary>
        /// GET URI template whose arguments are base URL, version, territory, path, request token
        /// and query string. The query string follows "&amp;", so a GET for production 42 becomes
        /// "{BaseUrl}/{Version}/{Territory}/products/42?token={RequestToken}&amp;domain=video". An
        /// empty query string leaves a trailing "&amp;".
        /// </summary>
        private const string MediaApiRequestUriFormatWithToken = "{0}/{1}/{2}{3}?token={4}&{5}";
        /// <summary>
        /// Template for secure (POST) URIs, with no token and no query placeholder. ApiUri passes
        /// the query parameters as a fifth argument, which String.Format ignores, so they never
        /// appear in a secure URI. The only caller passes an empty string.
        /// </summary>
        private const string MediaApiRequestUriFormatWithoutToken = "{0}/{1}/{2}{3}";
        public const string GetProductionQueryResourcePathFormat = "/products/{0}";
        public const string GetProductionQueryParamsFormat = "domain=video";
        public const string GetProvidersQueryResourcePathFormat = "/providers";
        /// <summary>
        /// The paging values come from the caller: startindex is pageNumber * pageSize and
        /// itemsperpage is pageSize.
        /// </summary>
        public const string GetProvidersQueryParamsFormat = "domain=video&startindex={0}&itemsperpage={1}&orderby=name&sortorder=ascend";
        public const string GetProviderEntityQueryResourcePathFormat = "/providers/{0}";
        private const string GetProviderProductionsResourcePathFormat = "/providers/{0}/products";
        /// <summary>
        /// Here startindex comes before itemsperpage, and GetProviderProductions formats with
        /// (startIndex, pageSize) to match.
        /// </summary>
        private const string GetProviderProductionsQueryParamsFormat = "domain=video&category=video&startindex={0}&itemsperpage={1}&orderby=aireddate&sortorder=descend";
        private const string GetProviderProductionsGenreQueryParamsFormat = "domain=video&category=video&startindex={0}&itemsperpage={1}&genre={2}&orderby=aireddate&sortorder=descend";
        private const string GetProviderFeaturedProductionsResourcePathFormat = "/providers/{0}/products/featured";
        private const string GetProviderFeaturedProductionsQueryParamsFormat = "domain=video&category=video";
        private const string GetChannelProductionsResourcePathFormat = "/channels/{0}/products";
        private const string GetChannelProductionsQueryParamsFormat = "domain=video&category=video&startindex={0}&itemsperpage={1}&orderby=aireddate&sortorder=descend";
        private const string GetSearchProductionsResourcePathFormat = "/";
        /// <summary>
        /// In this template the search text comes first, then itemsperpage, then startindex.
        /// GetSearchProductions passes (text, pageSize, startIndex) in that order, so reordering
        /// the placeholders means reordering the arguments.
        /// </summary>
        private const string GetSearchProductionsQueryParamsFormat = "domain=video&category=video&q={0}&itemsperpage={1}&startindex={2}&orderby=aireddate&sortorder=descend";
        private const string GetSearchSeriesQueryResourcePathFormat = "/series";
        private const string GetSearchSeriesQueryParamsFormat = "domain=video&q={0}&itemsperpage={1}&startindex={2}";
        private const string GetSeriesProductionsQueryResourcePathFormat = "/series/{0}/products";
        /// <summary>
        /// itemsperpage comes before startindex, and GetSeriesProductions passes (pageSize,
        /// startIndex) to match.
        /// </summary>
        private const string GetSeriesProductionsQueryParamsFormat = "domain=video&category=video&itemsperpage={0}&startindex={1}&orderby=aireddate&sortorder=descend";
        private const string GetSeriesEntityQueryResourcePathFormat = "/series/{0}";
        private const string GetProviderSeriesQueryResourcePathFormat = "/providers/{0}/series";
        private const string GetProviderSeriesQueryParamsFormat = "domain=video&category=video";
        private const string GetGenreSeriesQueryParamsFormat = "domain=video&genre={0}";
        private const string GetChannelSeriesQueryResourcePathFormat = "/channels/{0}/series";
        private const string GetChannelSeriesQueryParamsFormat = "domain=video";
        /// <summary>
        /// Added to the end of a base query by MakeRequestForSeriesPage. It starts with "&amp;"
        /// because every base query it follows is non-empty.
        /// </summary>
        private const string PagingParameterFormat = "&startindex={0}&itemsperpage={1}";
        private const string GetTerritoryFeaturedProductionsResourcePathFormat = "/products/featured";
        /// <summary>
        /// Territory featured lists are fetched as one fixed page of 250 items with no paging.
        /// </summary>
        private const string GetTerritoryFeaturedProductionsQueryParamsFormat = "domain=video&category=video&itemsperpage=250";
        private const string OrderByAiredDateAndSortOrderDescendingString = "orderby=aireddate&sortorder=descend";
        private const string ProductsResourcePathFormat = "/products";
        /// <summary>
        /// Doubled braces are literal braces for String.Format. For id "42" the body becomes
        /// {"type" : "acquireproductrequest","id" : "42"}.
        /// </summary>
        private const string AcquireProductAnonymouslyRequestBodyFormat = "{{\"type\" : \"acquireproductrequest\",\"id\" : \"{0}\"}}";
        private const string GetClientVersionsQueryResourcePathFormat = "/clients/{0}/versions/";
        /// <summary>
        /// GetClientVersions fills lang with apiSettings.Territory, not with a separate language
        /// setting.
        /// </summary>
        private const string ClientVersionsQueryParamsFormat = "lang={0}&version={1}";

        /// <summary>
        /// Raised for GetProviders results. If no handler is attached when the response arrives,
        /// the response is never read or parsed.
        /// </summary>
        public event ReceiveData<ProviderEntity> ProvidersDataAvailable;

        public event ReceiveData<ProductionEntity> SearchProductionsDataAvailable;

        public event ReceiveData<SeriesEntity> SearchSeriesDataAvailable;

        /// <summary>
        /// GetSeriesProductions, GetSeriesEntity and the search methods report results only through
        /// these events, so callers subscribe before making the request.
        /// </summary>
        public event ReceiveData<ProductionEntity> SeriesProductionsDataAvailable;

        public event ReceiveEntityData<SeriesEntity> SeriesEntityDataAvailable;

        /// <summary>
        /// Sends the GET and POST requests. Each call is given a handler that receives a stream on
        /// success or an exception on failure.
        /// </summary>
        private HttpClient webClient;
        private MediaApiSerializer serializer;
        private IApiSettings apiSettings;
        /// <summary>
        /// Moves every result onto the UI thread. Both single-request handlers and the chained
        /// series paging finish through it.
        /// </summary>
        private IDispatcherProvider dispatcher;

        public MediaApiClient(HttpClient webClient, IApiSettings settings, IDispatcherProvider dispatcher)
        {
            this.webClient = webClient;
            this.serializer = new MediaApiSerializer();
            this.apiSettings = settings;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Holds the state shared by the chained page requests of one GetAll series call. Path and
        /// base parameters stay fixed, Data collects entities across pages, and DispatchCallback
        /// runs once at the end. Each call makes its own instance, so concurrent calls do not mix
        /// their results.
        /// </summary>
        private class SeriesRequestData
        {
            public string RequestPath { get; set; }
            public string RequestParameters { get; set; }
            public EntityList<SeriesEntity> Data { get; set; }
            public DispatchCallback DispatchCallback { get; set; }
        }

        /// <summary>
        /// A null callback means no request is sent at all. The same guard appears in most methods
        /// that take a delegate.
        /// </summary>
        public void GetProductionEntity(string productionId, ReceiveEntityData<ProductionEntity> onFeaturedProductionDataFetched)
        {
            if (onFeaturedProductionDataFetched != null)
            {
                string path = String.Format(GetProductionQueryResourcePathFormat, productionId);
                string parameters = GetProductionQueryParamsFormat;
                MakeGetRequest(path, parameters,
                    (result, error) => ProductionEntityOpenReadCompleted(result, error, onFeaturedProductionDataFetched));
            }
        }

        public void GetProviderEntity(string providerEntityId, ReceiveEntityData<ProviderEntity> requestCallback)
        {
            if (requestCallback != null)
            {
                string path = String.Format(GetProviderEntityQueryResourcePathFormat, providerEntityId);
                // With no query parameters, the token template still adds "&", so the URI ends
                // with "?token={token}&".
                string parameters = string.Empty;
                MakeGetRequest(path, parameters,
                    (result, error) => ProviderEntityOpenReadCompleted(result, error, requestCallback));
            }
        }

        /// <summary>
        /// There is no null check here: the request is always sent, and ProvidersDataAvailable is
        /// checked only when the response arrives. Pages are zero-based; pageNumber 2 with pageSize
        /// 20 gives startindex 40.
        /// </summary>
        public void GetProviders(int pageNumber, int pageSize)
        {
            int startIndex = pageNumber * pageSize;
            string path = GetProvidersQueryResourcePathFormat;
            string parameters = String.Format(GetProvidersQueryParamsFormat, startIndex, pageSize);
            MakeGetRequest(path, parameters, ProvidersListOpenReadCompleted);
        }

        public void GetTerritoryFeaturedProductions(ReceiveObjectData<EntityList<ProductionList>> requestCallback)
        {
            if (requestCallback != null)
            {
                string path = GetTerritoryFeaturedProductionsResourcePathFormat;
                string parameters = GetTerritoryFeaturedProductionsQueryParamsFormat;
                MakeGetRequest(path, parameters, (result, error) => TerritoryFeaturedProductionsListOpenReadCompleted(result, error, requestCallback));
            }
        }

        /// <summary>
        /// A missing callback returns early, so nothing is sent.
        /// </summary>
        public void GetProviderProductions(string providerEntityId, int pageNumber, int pageSize, ReceiveData<ProductionEntity> onProviderProductionsDataAvailable)
        {
            if (onProviderProductionsDataAvailable == null)
            {
                return;
            }

            int startIndex = pageNumber * pageSize;
            string path = String.Format(GetProviderProductionsResourcePathFormat, providerEntityId);
            string parameters = String.Format(GetProviderProductionsQueryParamsFormat, startIndex, pageSize);

            MakeGetRequest(path, parameters,
                (stream, exception) => ProviderProductionsListOpenReadCompleted(stream, exception, onProviderProductionsDataAvailable));
        }

        public void GetProviderCategoryProductions(string providerEntityId, string genre, int pageNumber, int pageSize, ReceiveData<ProductionEntity> requestCallback)
        {
            if (requestCallback != null)
            {
                int startIndex = pageNumber * pageSize;
                string path = String.Format(GetProviderProductionsResourcePathFormat, providerEntityId);
                string parameters = String.Format(GetProviderProductionsGenreQueryParamsFormat, startIndex, pageSize, genre);

                // The response goes straight to the list helper, with no named handler and no
                // second null check. requestCallback was already checked above and the closure
                // keeps that same reference.
                MakeGetRequest(path, parameters, (result, error) => 
                    GetListFromResponseAndDispatchToUiThread<ProductionEntity>(result, error,
                        dp => requestCallback(dp.Data as EntityList<ProductionEntity>, dp.Error)));
            }
        }

        public void GetProviderFeaturedProductions(string providerEntityId, ReceiveObjectData<EntityList<ProductionList>> onProviderFeaturedProductionsDataAvailable)
        {
            if (onProviderFeaturedProductionsDataAvailable != null)
            {
                string path = String.Format(GetProviderFeaturedProductionsResourcePathFormat, providerEntityId);
                string parameters = GetProviderFeaturedProductionsQueryParamsFormat;

                MakeGetRequest(path, parameters,
                    (s, e) => GetProviderFeaturedProductionsOpenReadCompleted(s, e, onProviderFeaturedProductionsDataAvailable));
            }
        }

        public void GetChannelProductions(string channelEntityId, int pageNumber, int pageSize, ReceiveData<ProductionEntity> requestCallback)
        {
            if (requestCallback != null)
            {
                int startIndex = pageNumber * pageSize;
                string path = String.Format(GetChannelProductionsResourcePathFormat, channelEntityId);
                string parameters = String.Format(GetChannelProductionsQueryParamsFormat, startIndex, pageSize);

                MakeGetRequest(path, parameters, (result, error) =>
                    GetListFromResponseAndDispatchToUiThread<ProductionEntity>(result, error,
                        dp => requestCallback(dp.Data as EntityList<ProductionEntity>, dp.Error)));
            }
        }
            
        /// <summary>
        /// With no entity id the search runs against the territory root, giving
        /// ".../{Territory}/?token=...". With an id, the same query runs against that provider's
        /// products path.
        /// </summary>
        public void GetSearchProductions(string searchProductionString, int pageNumber, int pageSize, string searchEntityId = null)
        {
            int startIndex = pageNumber * pageSize;
            string path = string.Empty;

            if (searchEntityId == null)
            {
                path = GetSearchProductionsResourcePathFormat;
            }
            else
            {
                path = String.Format(GetProviderProductionsResourcePathFormat, searchEntityId);
            }

            // The search text is inserted into the query string as given.
            string parameters = String.Format(GetSearchProductionsQueryParamsFormat, searchProductionString, pageSize,
                                              startIndex);
            MakeGetRequest(path, parameters, SearchProductionsListOpenReadCompleted);
        }

        /// <summary>
        /// Series search uses the series root, or the provider's series path when searchEntityId is
        /// set. Results arrive through SearchSeriesDataAvailable.
        /// </summary>
        public void GetSearchSeries(string searchSeriesString, int pageNumber, int pageSize, string searchEntityId = null)
        {
            int startIndex = pageNumber * pageSize;
            string path = string.Empty;

            if (searchEntityId == null)
            {
                path = GetSearchSeriesQueryResourcePathFormat;
            }
            else
            {
                path = String.Format(GetProviderSeriesQueryResourcePathFormat, searchEntityId);
            }

            string parameters = String.Format(GetSearchSeriesQueryParamsFormat, searchSeriesString, pageSize,
                                              startIndex);
            MakeGetRequest(path, parameters, SearchSeriesListOpenReadCompleted);
        }

        /// <summary>
        /// Fetches every page of a provider's series for one genre, starting at index 0 with
        /// pageSize items per request. requestCallback runs once, after the last page or the first
        /// failure, and it is not checked for null.
        /// </summary>
        public void GetAllGenreSeries(string providerEntityId, string genre, int pageSize, ReceiveData<SeriesEntity> requestCallback)
        {
            var requestData = new SeriesRequestData();
            requestData.RequestPath = String.Format(GetProviderSeriesQueryResourcePathFormat, providerEntityId);
            requestData.RequestParameters = String.Format(GetGenreSeriesQueryParamsFormat, genre);
            requestData.DispatchCallback = dp => requestCallback(dp.Data as EntityList<SeriesEntity>, dp.Error);

            MakeRequestForSeriesPage(0, pageSize, requestData);
        }

        /// <summary>
        /// Works like GetAllGenreSeries, but over a channel's series path with only the domain
        /// filter.
        /// </summary>
        public void GetAllChannelSeries(string channelId, int pageSize, ReceiveData<SeriesEntity> onChannelSeriesAvailable)
        {
            var requestData = new SeriesRequestData();
            requestData.RequestPath = String.Format(GetChannelSeriesQueryResourcePathFormat, channelId);
            requestData.RequestParameters = GetChannelSeriesQueryParamsFormat;
            requestData.DispatchCallback = dp => onChannelSeriesAvailable(dp.Data as EntityList<SeriesEntity>, dp.Error);

            MakeRequestForSeriesPage(0, pageSize, requestData);
        }
        
        /// <summary>
        /// pageSize is passed before startIndex to match the placeholder order of
        /// GetSeriesProductionsQueryParamsFormat.
        /// </summary>
        public void GetSeriesProductions(string seriesEntityId, int pageNumber, int pageSize)
        {
            int startIndex = pageNumber * pageSize;
            string path = String.Format(GetSeriesProductionsQueryResourcePathFormat, seriesEntityId);
            string parameters = String.Format(GetSeriesProductionsQueryParamsFormat, pageSize, startIndex);

            MakeGetRequest(path, parameters, SeriesProductionsListOpenReadCompleted);
        }

        /// <summary>
        /// The result arrives only through SeriesEntityDataAvailable, and it is parsed only if a
        /// handler is attached by then.
        /// </summary>
        public void GetSeriesEntity(string seriesEntityId)
        {
            string path = String.Format(GetSeriesEntityQueryResourcePathFormat, seriesEntityId);
            string parameters = string.Empty;
            MakeGetRequest(path, parameters, SeriesEntityOpenReadCompleted);
        }

        /// <summary>
        /// Sends a JSON body to "/products" through MakePostRequest, which uses SecureUrl and no
        /// request token.
        /// </summary>
        public void GetProductAnonymously(string productionEntityId, ReceiveObjectData<AcquireProductAnonymously> onAnonymouslyAcquiredProductDataAvailable)
        {
            if (onAnonymouslyAcquiredProductDataAvailable != null)
            {
                string requestBody = String.Format(AcquireProductAnonymouslyRequestBodyFormat, productionEntityId);
                MakePostRequest(ProductsResourcePathFormat, string.Empty, requestBody,
                    (s, e) => GetProductAnonymouslyReadComplete(s, e, onAnonymouslyAcquiredProductDataAvailable));
            }
        }

        /// <summary>
        /// Pages through every series of a provider in the same way as GetAllGenreSeries, without a
        /// genre filter.
        /// </summary>
        public void GetAllProviderSeries(string providerEntityId, int pageSize, ReceiveData<SeriesEntity> requestCallback)
        {
            var requestData = new SeriesRequestData();
            requestData.RequestPath = String.Format(GetProviderSeriesQueryResourcePathFormat, providerEntityId);
            requestData.RequestParameters = GetProviderSeriesQueryParamsFormat;
            requestData.DispatchCallback = dp => requestCallback(dp.Data as EntityList<SeriesEntity>, dp.Error);

            MakeRequestForSeriesPage(0, pageSize, requestData);
        }

        public void GetClientVersions(string clientId, string currentVersion, ReceiveObjectData<ClientVersions> onClientVersionsAvailable)
        {
            if (onClientVersionsAvailable != null)
            {
                string path = String.Format(GetClientVersionsQueryResourcePathFormat, clientId);
                string parameters = String.Format(ClientVersionsQueryParamsFormat, apiSettings.Territory, currentVersion);
                MakeGetRequest(path, parameters,
                    (stream, error) => GetClientVersionsReadCompleted(stream, error, onClientVersionsAvailable));
            }
        }
        
        /// <summary>
        /// Only a UriFormatException thrown while building or sending the request is caught. The
        /// callback then runs at once on the calling thread with a null stream, and the handler
        /// still forwards the error through the dispatcher. Any other exception reaches the caller
        /// of the public method.
        /// </summary>
        private void MakeGetRequest(string path, string queryParams, HttpClientEventHandler callback)
        {
            try
            {
                webClient.Get(ApiUri(path, queryParams, false), callback);
            }
            catch (UriFormatException ex)
            {
                callback(null, ex);
            }
        }

        private void MakePostRequest(string path, string queryParams, string requestBody, HttpClientEventHandler callback)
        {
            try
            {
                webClient.Post(ApiUri(path, queryParams, true), callback, requestBody);
            }
            catch (UriFormatException ex)
            {
                callback(null, ex);
            }
        }
        
        /// <summary>
        /// The secure flag picks SecureUrl and the tokenless template; otherwise BaseUrl and
        /// RequestToken are used. Version and territory form the first two path segments in both
        /// cases.
        /// </summary>
        private Uri ApiUri(string path, string queryParameters, bool secure)
        {
            string uriString;
            if (secure)
            {
                uriString = String.Format(MediaApiRequestUriFormatWithoutToken,
                    apiSettings.SecureUrl,
                    apiSettings.Version,
                    apiSettings.Territory,
                    path,
                    queryParameters);
            }
            else
            {
                uriString = String.Format(MediaApiRequestUriFormatWithToken,
                    apiSettings.BaseUrl,
                    apiSettings.Version,
                    apiSettings.Territory,
                    path,
                    apiSettings.RequestToken,
                    queryParameters);
            }

            // Throws UriFormatException if the settings or path produce an invalid URI.
            // MakeGetRequest and MakePostRequest catch this.
            return new Uri(uriString);
        }

        /// <summary>
        /// The caller already checked the delegate, so this check only repeats that guard before
        /// parsing and dispatching.
        /// </summary>
        private void ProductionEntityOpenReadCompleted(Stream result, System.Exception error, ReceiveEntityData<ProductionEntity> onProductionDataAvailable)
        {
            if (onProductionDataAvailable != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<ProductionEntity>(result, error,
                    dispatchData => onProductionDataAvailable(dispatchData.Data as ProductionEntity,
                                                              dispatchData.Error));
            }
        }

        private void ProviderEntityOpenReadCompleted(Stream result, System.Exception error, ReceiveEntityData<ProviderEntity> requestCallback)
        {
            if (requestCallback != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<ProviderEntity>(result, error,
                    dispatchData=> requestCallback(dispatchData.Data as ProviderEntity, dispatchData.Error));
            }
        }

        /// <summary>
        /// The event is checked here to skip parsing when nobody listens. It is checked again in
        /// ProvidersDataCallback because handlers can detach before the UI thread runs it.
        /// </summary>
        private void ProvidersListOpenReadCompleted(Stream result, System.Exception error)
        {
            if (ProvidersDataAvailable != null)
            {
                this.GetListFromResponseAndDispatchToUiThread<ProviderEntity>(result, error, ProvidersDataCallback);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and casts the payload back to the list type
        /// parsed in ProvidersListOpenReadCompleted.
        /// </summary>
        private void ProvidersDataCallback(DispatchParameter data)
        {
            if (ProvidersDataAvailable != null)
            {
                ProvidersDataAvailable(data.Data as EntityList<ProviderEntity>, data.Error);
            }
        }

        private void TerritoryFeaturedProductionsListOpenReadCompleted(Stream result, System.Exception error,
            ReceiveObjectData<EntityList<ProductionList>> requestCallback)
        {
            if (requestCallback != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<EntityList<ProductionList>>(result, error,
                    dispatchData => requestCallback(dispatchData.Data as EntityList<ProductionList>, dispatchData.Error));
            }
        }

        private void ProviderProductionsListOpenReadCompleted(Stream result, System.Exception error,
            ReceiveData<ProductionEntity> onProviderProductionsDataAvailable)
        {
            if (onProviderProductionsDataAvailable != null)
            {
                this.GetListFromResponseAndDispatchToUiThread<ProductionEntity>(result,
                                                                                      error,
                                                                                      data => onProviderProductionsDataAvailable(data.Data as EntityList<ProductionEntity>, data.Error));
            }
        }

        private void GetProviderFeaturedProductionsOpenReadCompleted(Stream response, System.Exception error, ReceiveObjectData<EntityList<ProductionList>> onProviderFeaturedProductionsProductDataAvailable)
        {
            if (onProviderFeaturedProductionsProductDataAvailable != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<EntityList<ProductionList>>(response, error, (dp) =>
                         onProviderFeaturedProductionsProductDataAvailable(dp.Data as EntityList<ProductionList>, dp.Error));
            }
        }

        /// <summary>
        /// Search, series and series-entity handlers follow the same pattern: check the event,
        /// parse, then check it again on the UI thread.
        /// </summary>
        private void SearchProductionsListOpenReadCompleted(Stream result, System.Exception error)
        {
            if (this.SearchProductionsDataAvailable != null)
            {
                this.GetListFromResponseAndDispatchToUiThread<ProductionEntity>(result, error, SearchProductionsDataCallback);
            }
        }

        private void SearchProductionsDataCallback(DispatchParameter data)
        {
            if (SearchProductionsDataAvailable != null)
            {
                SearchProductionsDataAvailable(data.Data as EntityList<ProductionEntity>, data.Error);
            }
        }

        private void SearchSeriesListOpenReadCompleted(Stream result, System.Exception error)
        {
            if (SearchSeriesDataAvailable != null)
            {
                this.GetListFromResponseAndDispatchToUiThread<SeriesEntity>(result, error, SearchSeriesDataCallback);
            }
        }

        private void SearchSeriesDataCallback(DispatchParameter data)
        {
            if (SearchSeriesDataAvailable != null)
            {
                SearchSeriesDataAvailable(data.Data as EntityList<SeriesEntity>, data.Error);
            }
        }

        private void SeriesProductionsListOpenReadCompleted(Stream result, System.Exception error)
        {
            if (this.SeriesProductionsDataAvailable != null)
            {
                this.GetListFromResponseAndDispatchToUiThread<ProductionEntity>(result, error, SeriesProductionsDataCallback);
            }
        }

        private void SeriesProductionsDataCallback(DispatchParameter data)
        {
            if (SeriesProductionsDataAvailable != null)
            {
                SeriesProductionsDataAvailable(data.Data as EntityList<ProductionEntity>, data.Error);
            }
        }

        private void SeriesEntityOpenReadCompleted(Stream result, System.Exception error)
        {
            if (this.SeriesEntityDataAvailable != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<SeriesEntity>(result, error, SeriesEntityDataCallback);
            }
        }

        /// <summary>
        /// data.Data is null whenever parsing failed or an HTTP error was suppressed, so handlers
        /// can receive a null entity.
        /// </summary>
        private void SeriesEntityDataCallback(DispatchParameter data)
        {
            if (this.SeriesEntityDataAvailable != null)
            {
                this.SeriesEntityDataAvailable(data.Data as SeriesEntity, data.Error);
            }
        }

        private void GetProductAnonymouslyReadComplete(Stream response, System.Exception error, ReceiveObjectData<AcquireProductAnonymously> onAnonymouslyAcquiredProductDataAvailable)
        {
            if (onAnonymouslyAcquiredProductDataAvailable != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<AcquireProductAnonymously>(response, error, 
                     dp => onAnonymouslyAcquiredProductDataAvailable(dp.Data as AcquireProductAnonymously, dp.Error));
            }
        }

        private void GetClientVersionsReadCompleted(Stream response, System.Exception error, ReceiveObjectData<ClientVersions> onClientVersionsAvailable)
        {
            if (onClientVersionsAvailable != null)
            {
                this.GetObjectFromResponseAndDispatchToUiThread<ClientVersions>(response, error, 
                    dispatchData => onClientVersionsAvailable(dispatchData.Data as ClientVersions, dispatchData.Error));
            }
        }

        /// <summary>
        /// Wraps T in EntityList&lt;T&gt; so that list endpoints share the single-object parsing
        /// path.
        /// </summary>
        private void GetListFromResponseAndDispatchToUiThread<T>(Stream response, System.Exception error, DispatchCallback callback) where T : Entity
        {
            this.GetObjectFromResponseAndDispatchToUiThread<EntityList<T>>(response, error, callback);
        }

        /// <summary>
        /// error is passed by reference, so the parse step can replace it with a read or parse
        /// exception, or clear it. Dispatch happens whatever the outcome, so the callback always
        /// fires, with data, with an error, or with both null.
        /// </summary>
        private void GetObjectFromResponseAndDispatchToUiThread<T>(Stream response, System.Exception error, DispatchCallback callback) where T : class
        {
            T data = GetObjectFromResponse<T>(response, ref error);
            dispatcher.DispatchToUiThread(callback, new DispatchParameter(data, error));
        }

        /// <summary>
        /// Success returns the parsed object and leaves error null. A read or parse failure returns
        /// null and replaces error. A WebException whose HTTP response has a non-empty body and a
        /// status that SuppressWebException accepts returns null and clears error, so the callback
        /// gets null data and no error.
        /// </summary>
        private T GetObjectFromResponse<T>(Stream response, ref System.Exception error) where T : class
        {
            T data = null;
            if (error == null)
            {
                try
                {
                    // The reader is closed before parsing, so a parse failure, caught below,
                    // leaves it closed too.
                    StreamReader reader = new StreamReader(response);
                    string jsonString = reader.ReadToEnd();
                    reader.Close();
                    data = serializer.DeserializeResponse<T>(jsonString);
                }
                catch (System.Exception ex)
                {
                    error = ex;
                }
            }
            else
            {
                // Only WebExceptions that carry an HttpWebResponse are examined. Any other error
                // is passed on unchanged with null data.
                var exception = error as WebException;

                if (exception != null && exception.Response != null)
                {
                    var webResponse = exception.Response as HttpWebResponse;

                    if (webResponse != null)
                    {
                        // The error body is read only so SuppressWebException can test whether it
                        // is empty.
                        string messageBody = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();

                        if (SuppressWebException(webResponse.StatusCode, messageBody))
                        {
                            error = null;
                        }
                        // The response is closed whether the error was suppressed or not.
                        webResponse.Close();
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Returns true only when the body has text and the status is neither 500 nor 400. A 404
        /// with a body is suppressed; a 500, a 400 or any status with an empty body keeps the
        /// exception. The method is not virtual, so subclasses can call it but cannot replace it.
        /// </summary>
        protected bool SuppressWebException(HttpStatusCode status, string response)
        {
            if (!string.IsNullOrEmpty(response) && status != HttpStatusCode.InternalServerError && status != HttpStatusCode.BadRequest)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles each page of a chained series fetch. The first response is stored whole, even
        /// when it is null. Later pages are appended only on success. For example, page one
        /// succeeding and page two failing dispatches the page-one entities together with page
        /// two's error.
        /// </summary>
        private void GetAllSeriesPagesRequestCompleted(Stream result, System.Exception error, SeriesRequestData requestParameter)
        {
            var series = this.GetObjectFromResponse<EntityList<SeriesEntity>>(result, ref error);

            // Data is null only before the first page. If that page failed, Data stays null, the
            // check below stops the chain, and null is dispatched.
            if (requestParameter.Data == null)
            {
                requestParameter.Data = series;
            }
            else if (error == null && series != null && series.Entities != null)
            {
                for(int i = 0; i < series.Entities.Count; i++)
                {
                    requestParameter.Data.Entities.Add(series.Entities[i]);
                }
            }

            // The next start index is computed from what the server reported, not from the
            // requested pageSize. Any error, missing list or missing paging info ends the chain
            // and triggers dispatch.
            if(error == null && series != null && series.PagingInfo != null && MoreItemsToFetch<SeriesEntity>(series.PagingInfo))
            {
                MakeRequestForSeriesPage(series.PagingInfo.StartIndex + series.PagingInfo.ItemsPerPage, series.PagingInfo.ItemsPerPage, requestParameter);
            }
            else
            {
                dispatcher.DispatchToUiThread(requestParameter.DispatchCallback, new DispatchParameter(requestParameter.Data, error));
            }
        }

        /// <summary>
        /// There are more items while StartIndex + ItemsPerPage is below Total. With ItemsPerPage
        /// 50 and Total 120, the starts go 0, 50, 100; at 100, 150 is not below 120, so three
        /// requests are made.
        /// </summary>
        private bool MoreItemsToFetch<T>(EntityList<T>.Paging paging)
        {
            if (paging.StartIndex + paging.ItemsPerPage < paging.Total)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds this page's startindex and itemsperpage to the fixed base query. The same
        /// SeriesRequestData travels through the closure into GetAllSeriesPagesRequestCompleted,
        /// which calls back here for the next page.
        /// </summary>
        private void MakeRequestForSeriesPage(int startIndex, int itemsPerPage, SeriesRequestData requestParameter)
        {
            string parameters = requestParameter.RequestParameters + String.Format(PagingParameterFormat, startIndex, itemsPerPage);
            MakeGetRequest(requestParameter.RequestPath, parameters, (resultParam, errorParam) => GetAllSeriesPagesRequestCompleted(resultParam, errorParam, requestParameter));
        }
    }
}
