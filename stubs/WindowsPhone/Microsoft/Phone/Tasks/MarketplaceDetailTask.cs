// Stand-in for the phone's store launcher: Show() records and prints what it was asked to open.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications
    }

    public class MarketplaceDetailTask
    {
        public static readonly List<string> Shown = new List<string>();

        public string ContentIdentifier { get; set; }

        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            string shown = string.Format("{0} {1}", ContentType, ContentIdentifier ?? "(this app)");
            lock (Shown) Shown.Add(shown);
            Console.WriteLine("MarketplaceDetailTask: " + shown);
        }
    }
}
