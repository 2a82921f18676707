// Stand-in for Silverlight's System.Windows.Media.LicenseAcquirer (PlayReady licences for
// protected Smooth Streaming media). The media element asks it for a licence with a challenge and
// the licence server's address (LicenseServerUriOverride when set); OnAcquireLicense, unless a
// subclass does it itself, posts the challenge there and hands the reply to SetLicenseResponse.
// This stand-in cannot decrypt protected media, so no licence makes them play: a reply given to
// SetLicenseResponse, like a failed request, fails the media (MediaFailed).
using System.IO;
using System.Net.Http;
using System.Text;

namespace System.Windows.Media
{
    public class LicenseAcquirer
    {
        private Action<Exception> failed;

        public Uri LicenseServerUriOverride { get; set; }

        // Called by the media element; failed is told (on any thread) why no licence came.
        internal void Acquire(Stream licenseChallenge, Uri licenseServerUri, Action<Exception> failed)
        {
            this.failed = failed;
            OnAcquireLicense(licenseChallenge, licenseServerUri);
        }

        protected virtual void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            byte[] challenge;
            using (var copy = new MemoryStream())
            {
                licenseChallenge.CopyTo(copy);
                challenge = copy.ToArray();
            }
            var request = new HttpRequestMessage(HttpMethod.Post, licenseServerUri);
            request.Content = new ByteArrayContent(challenge);
            request.Content.Headers.TryAddWithoutValidation("Content-Type", "text/xml; charset=utf-8");
            MediaClock.Http.SendAsync(request).ContinueWith(reply =>
            {
                if (reply.Exception != null)
                {
                    Fail(reply.Exception.GetBaseException());
                }
                else if (!reply.Result.IsSuccessStatusCode)
                {
                    Fail(new HttpRequestException("The licence server answered " + (int)reply.Result.StatusCode + "."));
                }
                else
                {
                    SetLicenseResponse(reply.Result.Content.ReadAsStreamAsync().Result);
                }
            });
        }

        protected void SetLicenseResponse(Stream licenseResponse)
        {
            string text;
            using (var reader = new StreamReader(licenseResponse, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            Fail(new InvalidOperationException(text.Contains("Fault>")
                ? "The licence server refused the licence."
                : "No PlayReady licence can be used here: protected media do not play on the stand-in."));
        }

        private void Fail(Exception error)
        {
            Action<Exception> told = failed;
            if (told != null) told(error);
        }
    }
}
