// Stand-in for Silverlight's System.Windows.Media.LicenseAcquirer (PlayReady licences for
// protected Smooth Streaming media). Acquiring a licence is not written yet.
using System.IO;

namespace System.Windows.Media
{
    public class LicenseAcquirer
    {
        public Uri LicenseServerUriOverride { get; set; }

        protected virtual void OnAcquireLicense(Stream licenseChallenge, Uri licenseServerUri)
        {
            throw new NotImplementedException("LicenseAcquirer.OnAcquireLicense: licence acquisition is not written yet.");
        }

        protected void SetLicenseResponse(Stream licenseResponse)
        {
            throw new NotImplementedException("LicenseAcquirer.SetLicenseResponse: licence acquisition is not written yet.");
        }
    }
}
