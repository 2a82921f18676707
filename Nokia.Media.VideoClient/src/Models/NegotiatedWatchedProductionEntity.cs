/*
 * Prepares a watched production for playback by resolving its media address and, for protected
 * media, a license address. For protected media with a client, the constructor asks the client for
 * the product anonymously and OnProductAvailable handles the reply. Otherwise ExtractMediaUri
 * parses the media's own URL. OnProductAvailable either stores the returned addresses or raises
 * NegotiationFailed, and in both cases announces NegotiatedMediaUrl through this class's own
 * PropertyChanged event.
 */
using System;
using System.ComponentModel;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.Utils;
using Nokia.Media.VideoClient.Models;
using Nokia.Media.VideoClient.Common;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// A production entity that has been negotiated (DRM license and media URLs).
    /// </summary>
    public class NegotiatedWatchedProductionEntity : WatchedProductionEntity, INotifyPropertyChanged
    {
        public const string NegotiatedMediaUrlName = "NegotiatedMediaUrl";
        public const string NegotiatedLicenseUrlName = "NegotiatedLicenseUrl";

        public event EventHandler NegotiationFailed;

        public NegotiatedWatchedProductionEntity(IApiClient client, WatchedProductionEntity production)
            : base(production)
        {
            // Protected media with a null client falls through to the plain URL parse below.
            if (this.ProductionMedia.IsProtected && client != null)
            {
                this.NegotiatedMediaUrl = null;
                this.NegotiatedLicenseUrl = null;
                // The URLs stay null until the response reaches OnProductAvailable.
                client.GetProductAnonymously(this.EntityId, OnProductAvailable);
            }
            else
            {
                // The return value is not used; if parsing fails, NegotiatedMediaUrl stays null
                // and no event is raised.
                this.ExtractMediaUri(this.ProductionMedia.Url);
            }
        }

        /// <summary>
        /// Tries to create a new Uri from the given Uri string. If successful, sets it as
        /// the negotiated media Uri, if not, makes a note of this in the log.
        /// </summary>
        /// <param name="mediaUriString">The Media Uri in string format.</param>
        /// <returns>True if we successfully extracted the Uri (it may still be invalid), false if it was not possible</returns>
        bool ExtractMediaUri(string mediaUriString)
        {
            bool ok = false;
            Uri oMediaUri;
            if (Uri.TryCreate(mediaUriString, UriKind.Absolute, out oMediaUri))
            {
                NegotiatedMediaUrl = oMediaUri;
                ok = true;
            }
            else if (!string.IsNullOrEmpty(mediaUriString))
            {
                Logger.WriteToLogger(
                    string.Format("Unable to extract media URI from: {0}", mediaUriString));
            }
            return ok;
        }

        public Uri NegotiatedMediaUrl { get; private set; }
        public Uri NegotiatedLicenseUrl { get; private set; }

        public new event PropertyChangedEventHandler PropertyChanged;

        public NegotiatedWatchedProductionEntity()
            : base()
        {
            this.NegotiatedMediaUrl = null;
            this.NegotiatedLicenseUrl = null;
        }

        public void OnProductAvailable(AcquireProductAnonymously response, Exception error = null)
        {
            var success = false;
            if (response != null && error == null)
            {
                // A license URL is required only when ContentProtection equals "playready"
                // exactly. Example: a reply with a product URL but no license URL fails for
                // playready media, but succeeds for any other protection value.
                bool hasLicense = this.ProductionMedia.ContentProtection == "playready" ? response.HasLicenseUrl : true;
                success = response.HasProductUrl && hasLicense;
            }
            if (success)
            {
                this.NegotiatedMediaUrl = response.ProductUrl;
                if (response.HasLicenseUrl)
                {
                    this.NegotiatedLicenseUrl = response.LicenseUrl;
                    this.NotifyPropertyChanged(NegotiatedLicenseUrlName);
                }
                else
                {
                    // With no license, the media is marked unprotected and its Url is replaced by
                    // the negotiated address, so later code treats it as plain media.
                    this.ProductionMedia.ContentProtection = "none";
                    this.ProductionMedia.Url = this.NegotiatedMediaUrl.ToString();
                }
            }
            else
            {
                if (this.NegotiationFailed != null)
                {
                    // Raised with null event arguments, before NegotiatedMediaUrl is cleared.
                    this.NegotiationFailed(this, null);
                }
                this.NegotiatedMediaUrl = null;
            }

            // Raised on success and on failure alike; listeners tell the two apart by whether
            // NegotiatedMediaUrl is null.
            this.NotifyPropertyChanged(NegotiatedMediaUrlName);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
