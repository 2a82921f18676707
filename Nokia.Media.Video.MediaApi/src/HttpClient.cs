/*
 * Issues asynchronous GET and POST requests through HttpWebRequest and reports each outcome to the
 * caller's callback, either as a response stream or as an exception. GET adds a random query
 * parameter and no-cache headers. POST adds an OAuth Authorization header and writes the UTF-8
 * body in a request-stream callback before it waits for the response. A per-request
 * RequestStatusObject carries the request, the callback, the body and a one-shot timer through
 * these callbacks, and the timer aborts the request if the response has not arrived in time.
 */
namespace Nokia.Media.Video.MediaApi
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    public class HttpClient
    {
        private const string HttpPostMethod = "POST";
        private const string RequestContentType = "application/vnd.nokia.ent.acquireproductrequest+json";

        private OAuthentication auth;
        private IApiSettings settings;

        public HttpClient(IApiSettings settings)
        {
            this.settings = settings;
            // HttpWebRequest.Create picks the creator registered for the longest matching prefix,
            // so URLs under these two bases use the SharpGIS GZip creator.
            WebRequest.RegisterPrefix(settings.BaseUrl, SharpGIS.WebRequestCreator.GZip);
            WebRequest.RegisterPrefix(settings.SecureUrl, SharpGIS.WebRequestCreator.GZip);
        }

        public virtual void Get(Uri uri, HttpClientEventHandler callback)
        {
            RequestStatusObject statusObj = new RequestStatusObject(settings.RequestTimeout);
            statusObj.CallbackFunc = callback;

            try
            {
                // Avoid any caching. 
                string randomKeyPrefix = uri.AbsoluteUri.Contains("?") ? "&" : "?";
                randomKeyPrefix += "rndParam=" + new Random().Next().ToString();

                statusObj.Request = (HttpWebRequest)HttpWebRequest.Create(uri.AbsoluteUri + randomKeyPrefix);
                statusObj.Request.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                statusObj.Request.Headers[HttpRequestHeader.Pragma] = "no-cache";

                // The timer starts before the request is begun, so that a quick response always
                // finds it running; it measures the wait for the response.
                statusObj.StartTimer();
                statusObj.Request.BeginGetResponse(new AsyncCallback(RequestCallback), statusObj);
            }
            catch (Exception e)
            {
                statusObj.CallbackFunc(null, e);
            }
        }

        public virtual void Post(Uri uri, HttpClientEventHandler callback, string requestBody)
        {
            RequestStatusObject statusObj = new RequestStatusObject(settings.RequestTimeout);
            statusObj.CallbackFunc = callback;
            statusObj.RequestBody = requestBody;
            // The shared field is replaced on each Post call.
            auth = new OAuthentication();

            try
            {
                statusObj.Request = (HttpWebRequest)HttpWebRequest.Create(uri);
                statusObj.Request.Method = HttpPostMethod;
                statusObj.Request.ContentType = RequestContentType;
                // The header is built from the POST method and the full request URI, so it is tied
                // to this exact URL.
                statusObj.Request.Headers[HttpRequestHeader.Authorization] = auth.GenerateAuthorizationHeader(string.Empty,
                    settings.ConsumerKey, settings.SecretKey, HttpPostMethod, uri.ToString(), null);
                Uri sUri = new Uri(settings.SecureUrl);
                // The Host header always names the secure URL's host, whatever host the request
                // uri holds.
                statusObj.Request.Headers[HttpRequestHeader.Host] = sUri.Host;
                // The body is written and the response requested only later, in
                // PostRequestStreamCallback.
                statusObj.Request.BeginGetRequestStream(new AsyncCallback(PostRequestStreamCallback), statusObj);
            }
            catch (Exception e)
            {
                statusObj.CallbackFunc(null, e);
            }
        }

        private void PostRequestStreamCallback(IAsyncResult result)
        {
            RequestStatusObject statusObj = (RequestStatusObject)result.AsyncState;
            // A failing stream or a null body reaches the caller's callback as the error.
            try
            {
                Stream stream = statusObj.Request.EndGetRequestStream(result);
                byte[] content = Encoding.UTF8.GetBytes(statusObj.RequestBody);
                stream.Write(content, 0, content.Length);
                stream.Close();
                // The timer starts only after the body is written, so the timeout covers just the
                // wait for the response.
                statusObj.StartTimer();
                statusObj.Request.BeginGetResponse(new AsyncCallback(RequestCallback), statusObj);
            }
            catch (Exception e)
            {
                statusObj.CallbackFunc(null, e);
            }
        }

        private void RequestCallback(IAsyncResult result)
        {
            RequestStatusObject statusObj = (RequestStatusObject)result.AsyncState;
            // The timer is disposed before the response is ended. If it already fired, Abort makes
            // EndGetResponse throw, and that exception reaches the callback.
            statusObj.EndTimer();
            WebResponse response = null;
            try
            {
                response = statusObj.Request.EndGetResponse(result);
            }
            catch (Exception e)
            {
                statusObj.CallbackFunc(null, e);
                return;
            }

            // The response is disposed as soon as the callback returns, so the callback must read
            // the stream before it returns.
            statusObj.CallbackFunc(response.GetResponseStream(), null);
            response.Dispose();
        }

        #region RequestStatusObject (timeouts)
        /// <summary>
        /// Internal request object that holds the request, timer instace as well as the callback function
        /// </summary>
        class RequestStatusObject
        {
            public RequestStatusObject(TimeSpan timeout)
            {
                this.timeout = timeout;
            }
            public HttpWebRequest Request { get; set; }
            public HttpClientEventHandler CallbackFunc { get; set; }

            private Timer timer;
            private TimeSpan timeout;
            public void StartTimer()
            {
                // A period of -1 ms (Timeout.Infinite) makes the timer fire at most once, after
                // the timeout.
                timer = new Timer(TimeoutCallback, this, timeout, new TimeSpan(0, 0, 0, 0, -1));
            }

            public void EndTimer()
            {
                timer.Dispose();
            }

            /// <summary>
            /// The state passed to the timer is this same object, so aborting its Request cancels
            /// the pending request.
            /// </summary>
            private void TimeoutCallback(object state)
            {
                ((RequestStatusObject)state).Request.Abort();
            }

            public string RequestBody { get; set; }
        }
        #endregion
    }
}
