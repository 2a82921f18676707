// Stands in for the catalogue server: the catalogue data (read from catalogue.json) and the JSON shapes of its replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MediaApiServer
{
    public class NamedItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ProviderData : NamedItem
    {
        public string Description { get; set; }
        public List<NamedItem> Channels { get; set; } = new List<NamedItem>();
        public List<string> Featured { get; set; } = new List<string>();
    }

    public class SeriesData : NamedItem
    {
        public string Description { get; set; }
        public string Provider { get; set; }
        public string Channel { get; set; }
        public string Category { get; set; }
        public string Media { get; set; }
        public int Episodes { get; set; }
        public double Duration { get; set; }
        public DateTime FirstAired { get; set; }
        public int IntervalDays { get; set; } = 7;
    }

    /// <summary>
    /// One production. Media is "mp4" (clear progressive), "ism" (clear Smooth Streaming) or
    /// "playready" (protected Smooth Streaming). Partial ones appear in featured lists with an
    /// empty contentprotection and url, so the client fetches them again by id.
    /// </summary>
    public class ProductionData : NamedItem
    {
        public string Description { get; set; }
        public string Provider { get; set; }
        public string Channel { get; set; }
        public string Category { get; set; }
        public string Series { get; set; }
        public string Media { get; set; } = "mp4";
        public double Duration { get; set; }
        public int Sequence { get; set; }
        public DateTime Aired { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool Partial { get; set; }
    }

    public class ClientVersionData
    {
        public string Optional { get; set; }
        public string Mandatory { get; set; }
    }

    public class Catalogue
    {
        public List<ProviderData> Providers { get; set; } = new List<ProviderData>();
        public List<NamedItem> Categories { get; set; } = new List<NamedItem>();
        public List<SeriesData> Series { get; set; } = new List<SeriesData>();
        public List<ProductionData> Productions { get; set; } = new List<ProductionData>();
        public List<string> Featured { get; set; } = new List<string>();
        public DateTime ExpiryDate { get; set; } = new DateTime(2099, 12, 31, 23, 59, 0, DateTimeKind.Utc);
        public Dictionary<string, ClientVersionData> Clients { get; set; } = new Dictionary<string, ClientVersionData>();

        /// <summary>
        /// Reads the data file, adds the generated episodes of every series and checks that each
        /// reference names something in the file.
        /// </summary>
        public static Catalogue Load(string path)
        {
            var settings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
            var catalogue = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path), settings);
            foreach (SeriesData series in catalogue.Series)
            {
                for (int n = 1; n <= series.Episodes; n++)
                {
                    catalogue.Productions.Add(new ProductionData
                    {
                        Id = series.Id + "-ep" + n,
                        Name = series.Name + ", episode " + n,
                        Description = "Episode " + n + " of " + series.Name + ". " + series.Description,
                        Provider = series.Provider,
                        Channel = series.Channel,
                        Category = series.Category,
                        Series = series.Id,
                        Media = series.Media,
                        Duration = series.Duration,
                        Sequence = n,
                        Aired = series.FirstAired.AddDays((n - 1) * series.IntervalDays)
                    });
                }
            }
            catalogue.Clients = new Dictionary<string, ClientVersionData>(catalogue.Clients, StringComparer.OrdinalIgnoreCase);
            catalogue.Check();
            return catalogue;
        }

        private void Check()
        {
            var problems = new List<string>();
            foreach (SeriesData s in Series)
            {
                if (string.IsNullOrEmpty(s.Name) || Provider(s.Provider) == null || Category(s.Category) == null || (s.Channel != null && Channel(s.Channel) == null))
                {
                    problems.Add("series " + s.Id);
                }
            }
            foreach (ProductionData p in Productions)
            {
                bool mediaKnown = p.Media == "mp4" || p.Media == "ism" || p.Media == "playready";
                if (!mediaKnown || Provider(p.Provider) == null || Category(p.Category) == null || (p.Channel != null && Channel(p.Channel) == null) || (p.Series != null && SeriesById(p.Series) == null))
                {
                    problems.Add("production " + p.Id);
                }
            }
            foreach (string id in Featured.Concat(Providers.SelectMany(p => p.Featured)))
            {
                if (Production(id) == null)
                {
                    problems.Add("featured " + id);
                }
            }
            if (problems.Count > 0)
            {
                throw new InvalidDataException("The catalogue has bad references: " + string.Join(", ", problems));
            }
        }

        public ProviderData Provider(string id)
        {
            return Providers.FirstOrDefault(p => p.Id == id);
        }

        public NamedItem Channel(string id)
        {
            return Providers.SelectMany(p => p.Channels).FirstOrDefault(c => c.Id == id);
        }

        public ProviderData ChannelProvider(string id)
        {
            return Providers.FirstOrDefault(p => p.Channels.Any(c => c.Id == id));
        }

        public NamedItem Category(string id)
        {
            return Categories.FirstOrDefault(c => c.Id == id);
        }

        public SeriesData SeriesById(string id)
        {
            return Series.FirstOrDefault(s => s.Id == id);
        }

        public ProductionData Production(string id)
        {
            return Productions.FirstOrDefault(p => p.Id == id);
        }
    }

    /// <summary>
    /// Builds the JSON objects the client deserializes, with absolute URLs under one root such as
    /// http://127.0.0.1:8080.
    /// </summary>
    public class CatalogueJson
    {
        private readonly Catalogue catalogue;
        private readonly string root;

        public CatalogueJson(Catalogue catalogue, string root)
        {
            this.catalogue = catalogue;
            this.root = root;
        }

        public static string Date(DateTime date)
        {
            return date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        public string MediaUrl(ProductionData p)
        {
            return p.Media == "mp4" ? root + "/media/" + p.Id + ".mp4" : root + "/ss/" + p.Id + ".ism/Manifest";
        }

        public string LicenceUrl(ProductionData p)
        {
            return root + "/playready/rightsmanager.asmx?cid=" + p.Id;
        }

        public JObject Thumbnails(string id)
        {
            var thumbnails = new JObject();
            foreach (string size in new[] { "176x99", "240x135", "320x180", "480x270" })
            {
                thumbnails[size] = root + "/img/" + id + "-" + size + ".png";
            }
            return thumbnails;
        }

        private static JObject Ref(NamedItem item)
        {
            return new JObject { ["id"] = item == null ? "" : item.Id, ["name"] = item == null ? "" : item.Name };
        }

        public JObject Channel(NamedItem channel, ProviderData provider)
        {
            return new JObject
            {
                ["id"] = channel.Id, ["type"] = "videochannel", ["name"] = channel.Name,
                ["description"] = channel.Name + " from " + provider.Name, ["shortdescription"] = channel.Name,
                ["thumbnails"] = Thumbnails(channel.Id), ["videocontentpartner"] = Ref(provider)
            };
        }

        public JObject Provider(ProviderData provider)
        {
            return new JObject
            {
                ["id"] = provider.Id, ["type"] = "videocontentpartner", ["name"] = provider.Name,
                ["description"] = provider.Description ?? "", ["shortdescription"] = provider.Name,
                ["thumbnails"] = Thumbnails(provider.Id), ["websiteurl"] = root + "/web/" + provider.Id + ".html",
                ["videochannels"] = new JArray(provider.Channels.Select(c => Channel(c, provider)))
            };
        }

        public JObject Series(SeriesData series)
        {
            return new JObject
            {
                ["id"] = series.Id, ["type"] = "videoseries", ["name"] = series.Name,
                ["description"] = series.Description ?? "", ["shortdescription"] = series.Name,
                ["thumbnails"] = Thumbnails(series.Id), ["websiteurl"] = root + "/web/" + series.Id + ".html",
                ["videochannel"] = Ref(catalogue.Channel(series.Channel)), ["videocontentpartner"] = Ref(catalogue.Provider(series.Provider))
            };
        }

        /// <summary>
        /// A production; in featured lists a partial one has no protection and no url.
        /// </summary>
        public JObject Production(ProductionData p, bool inFeaturedList)
        {
            bool smooth = p.Media != "mp4";
            bool hidden = p.Partial && inFeaturedList;
            int bitrate = smooth ? 1400000 : 800000;
            // sizeinbytes is an int on the client, so it is capped.
            var media = new JObject
            {
                ["url"] = hidden || p.Media == "playready" ? "" : MediaUrl(p),
                ["streamtype"] = smooth ? "ism" : "mp4",
                ["contentprotection"] = hidden ? "" : (p.Media == "playready" ? "playready" : "none"),
                ["bitrate"] = bitrate, ["width"] = smooth ? 1280 : 640, ["height"] = smooth ? 720 : 360,
                ["sizeinbytes"] = smooth ? 0 : (int)Math.Min(int.MaxValue, bitrate / 8 * p.Duration), ["licenseurl"] = ""
            };
            SeriesData series = p.Series == null ? null : catalogue.SeriesById(p.Series);
            string description = p.Description ?? "";
            int sentence = description.IndexOf(". ");
            return new JObject
            {
                ["id"] = p.Id, ["type"] = "videoproduction", ["name"] = p.Name,
                ["description"] = description, ["shortdescription"] = sentence < 0 ? description : description.Substring(0, sentence + 1),
                ["duration"] = p.Duration % 1 == 0 ? new JValue((long)p.Duration) : new JValue(p.Duration), ["sequence"] = p.Sequence,
                ["aireddate"] = Date(p.Aired), ["expirydate"] = Date(p.ExpiryDate ?? catalogue.ExpiryDate),
                ["thumbnails"] = Thumbnails(p.Id),
                ["videocontentpartner"] = Ref(catalogue.Provider(p.Provider)), ["videochannel"] = Ref(catalogue.Channel(p.Channel)),
                ["videoseries"] = Ref(series),
                ["videoseason"] = series == null ? Ref(null) : new JObject { ["id"] = series.Id + "-season-1", ["name"] = "Season 1" },
                ["videomedia"] = new JArray(media)
            };
        }

        public JObject ProductionList(string id, ProviderData provider, IEnumerable<string> productionIds)
        {
            return new JObject
            {
                ["id"] = id, ["videoproductionlistid"] = id, ["name"] = provider == null ? "Featured" : "Featured on " + provider.Name,
                ["videocontentpartner"] = Ref(provider),
                ["videoproductionlist"] = new JArray(productionIds.Select(pid => Production(catalogue.Production(pid), true)))
            };
        }

        /// <summary>
        /// The videocategory facet: one value per category with the number of productions in it.
        /// </summary>
        public JArray CategoryFacet(IEnumerable<ProductionData> productions)
        {
            var values = productions.GroupBy(p => p.Category).OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select(g => new JObject { ["id"] = g.Key, ["name"] = catalogue.Category(g.Key).Name, ["count"] = g.Count() });
            return new JArray(new JObject { ["field"] = "videocategory", ["values"] = new JArray(values) });
        }
    }
}
