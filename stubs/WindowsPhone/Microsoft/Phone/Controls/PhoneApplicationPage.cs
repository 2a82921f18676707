// Stand-in for the phone's Microsoft.Phone.Controls.PhoneApplicationPage, PageOrientation,
// SupportedPageOrientation and OrientationChangedEventArgs: a page with its app bar, its state
// dictionary (kept across navigations) and the back key and orientation hooks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
        }

        public IApplicationBar ApplicationBar { get; set; }

        public IDictionary<string, object> State { get; private set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        public PageOrientation Orientation { get; set; }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        protected internal virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Fewer values than the phone's PageOrientation, which also has None, Landscape, PortraitUp
    /// and PortraitDown.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        LandscapeLeft,
        LandscapeRight
    }

    /// <summary>
    /// The phone's SupportedPageOrientation also has Landscape.
    /// </summary>
    public enum SupportedPageOrientation
    {
        Portrait,
        PortraitOrLandscape
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        internal OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }
}
