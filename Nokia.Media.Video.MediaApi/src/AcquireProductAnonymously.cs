/*
 * Models a JSON product-acquisition reply made of a type, an id and a list of typed items, each
 * holding a URI string. ProductUrl and LicenseUrl each scan Items in order and turn the first
 * match of their item type that has a non-empty uri into a Uri. The Has properties only test those
 * getters for null, so every call repeats the scan.
 */
namespace Nokia.Media.Video.MediaApi
{
    using System;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;

    [JsonObject]
    public class AcquireProductAnonymously
    {
        /// <summary>
        /// The type of item for the video file
        /// </summary>
        private const string ProductTypeDescription = "videomedia";
        /// <summary>
        /// The type of item for the license blob
        /// </summary>
        private const string LicenseTypeDescription = "license";

        [JsonObject]
        public class AcquireProductAnonymouslyItem
        {
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("uri")]
            public string Uri { get; set; }
        }

        /// <summary>
        /// Items starts empty so the URL getters can iterate even when the JSON has no "items"
        /// member.
        /// </summary>
        public AcquireProductAnonymously()
        {
            Items = new ObservableCollection<AcquireProductAnonymouslyItem>();
        }

        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("items")]
        public ObservableCollection<AcquireProductAnonymouslyItem> Items { get; set; }

        /// <summary>
        /// Calls the ProductUrl getter, so it throws in the same cases that getter does.
        /// </summary>
        public bool HasProductUrl
        {
            get { return ProductUrl != null; }
        }
        public Uri ProductUrl
        {
            get
            {
                foreach (AcquireProductAnonymouslyItem item in Items)
                {
                    if (item.Type == ProductTypeDescription && !string.IsNullOrEmpty(item.Uri))
                    {
                        return new Uri(item.Uri, UriKind.Absolute);
                    }
                }
                return null;
            }
        }

        public bool HasLicenseUrl
        {
            get { return LicenseUrl != null; }
        }
        public Uri LicenseUrl
        {
            get
            {
                // Same first-match scan for "license" items, but the result below uses
                // RelativeOrAbsolute, so a relative string comes back as a relative Uri instead of
                // throwing.
                foreach (AcquireProductAnonymouslyItem item in Items)
                {
                    if (item.Type == LicenseTypeDescription)
                    {
                        if (!string.IsNullOrEmpty(item.Uri))
                        {
                            UriBuilder builder = new UriBuilder("http:/" + item.Uri);
                            return new Uri(item.Uri, UriKind.RelativeOrAbsolute);
                        }
                    }
                }
                return null;
            }
        }
    }
}
