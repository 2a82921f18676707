using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Media;


namespace Nokia.Media.VideoClient.Common.SmoothStreaming
{
    /// <summary>
    /// This class is necessary because when we send the license request for SmoothStreaming
    /// it doesn't work. That's because LicenseAcquirer sends a WebRequest and doesn't let us
    /// add any needed headers for the response to be processed correctly. Instead of using HttpWebRequest
    /// we encapsulate every request inside this class where we modify the headers in order for it to work
    /// </summary>
    public class ManualLicenseAcquirer : LicenseAcquirer
    {
        /// <summary>
        /// Set in OnAcquireLicense and read later in WriteLicenseRequestBody and the error log. A
        /// second acquisition started before the first finishes overwrites it.
        /// </summary>
        private string challengeString;
        // Holds the request from which the license will be acquired.
        public IWebRequest ObtainLicenseRequest { get; set; }
        /// <summary>
        /// Raised on the UI thread when the license server request fails with a WebException.
        /// </summary>
        public event EventHandler LicenseNotFound;
        /// <summary>
        /// Raised when the license request could not be created
        /// </summary>
        public event EventHandler RequestError;

        public ManualLicenseAcquirer(IWebRequest request)
        {
            ObtainLicenseRequest = request;
        }

        /// <summary>
        /// This method is overriden from SmoothStreaming API's LicenseAcquirer class. It's called every time we want to obtain
        /// a license for reproduction
        /// </summary>
        /// <param name="licenseChallenge">License for a given region</param>
        /// <param name="licenseServerUri">Uri needed as part of the root to ask for or request a license</param>
        protected override void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            // Disposing the reader also closes the challenge stream.
            using (var sr = new StreamReader(licenseChallenge))
            {
                challengeString = sr.ReadToEnd();
            }

            // The last character of licenseServerUri is dropped and LicenseServerUriOverride is
            // appended. The joined string is then unescaped and must form an absolute URI, or the
            // constructor throws.
            Uri lastUri = new Uri(Uri.UnescapeDataString(licenseServerUri.ToString().Substring(0, licenseServerUri.ToString().Length - 1) + LicenseServerUriOverride), UriKind.Absolute);
            // If the factory returns anything other than an HttpWebRequest, RequestError is raised
            // instead of sending a request.
            var request = ObtainLicenseRequest.Create(lastUri) as HttpWebRequest;
            if (request != null)
            {
                request.Method = "POST";
                request.ContentType = "text/xml";
                // Headers must be set here, because they cannot be changed once the request stream
                // has been obtained.
                request.Headers["msprdrm_server_redirect_compat"] = "false";
                request.Headers["msprdrm_server_exception_compat"] = "false";
                request.BeginGetRequestStream(WriteLicenseRequestBody, request);
            }
            else
            {
                if (RequestError != null)
                {
                    // Handlers run on the UI dispatcher, not on the thread that called
                    // OnAcquireLicense.
                    DispatchToUI(() => RequestError(this, new EventArgs()));
                }
            }
        }

        /// <summary>
        /// Second method to be called when the request is created.
        /// </summary>
        /// <param name="ar">IAsyncResult passed to the request initialization</param>
        private void WriteLicenseRequestBody(IAsyncResult ar)
        {
            // A missing request ends the chain without raising any event.
            var request = ar.AsyncState as HttpWebRequest;
            if (request == null)
            {
                return;
            }
            using (Stream newStream = request.EndGetRequestStream(ar))
            {
                using (StreamWriter sw = new StreamWriter(newStream, System.Text.Encoding.UTF8))
                {
                    // The challenge is written as UTF-8. Disposing the writer closes the request
                    // stream, which must happen before BeginGetResponse.
                    sw.Write(challengeString);
                }
            }

            request.BeginGetResponse(HandleLicenseServerResponse, request);
        }

        /// <summary>
        /// The last method called. Once the server returns a response we can use it to set it as the stream
        /// containing the license or send the user back if the license server didn't respond
        /// </summary>
        /// <param name="ar">IAsyncResult containing the http response from the server</param>
        private void HandleLicenseServerResponse(IAsyncResult ar)
        {
            HttpWebRequest webReq = ar.AsyncState as HttpWebRequest;
            if (webReq == null)
            {
                return;
            }

            WebResponse resp;

            try
            {
                // EndGetResponse throws WebException for error status codes too, so a server error
                // reply is handled by the catch below.
                resp = webReq.EndGetResponse(ar);
            }
            catch (WebException)
            {
                Logger.WriteToLogger(string.Format("Unable to fetch the license for {0} from {1}", challengeString,
                                                   LicenseServerUriOverride.ToString()));

                if (LicenseNotFound != null)
                {
                    DispatchToUI(() => LicenseNotFound(this, new EventArgs()));
                }

                return;
            }

            // Hands the response stream to the base class, which completes the acquisition.
            SetLicenseResponse(resp.GetResponseStream());
        }

        private void DispatchToUI(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
