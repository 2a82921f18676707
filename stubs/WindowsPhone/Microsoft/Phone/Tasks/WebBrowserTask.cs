// Stand-in for the phone's web browser launcher: Show() records and prints the address it was
// asked to open.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class WebBrowserTask
    {
        public static readonly List<Uri> Shown = new List<Uri>();

        public Uri Uri { get; set; }

        public void Show()
        {
            lock (Shown) Shown.Add(Uri);
            Console.WriteLine("WebBrowserTask: " + Uri);
        }
    }
}
