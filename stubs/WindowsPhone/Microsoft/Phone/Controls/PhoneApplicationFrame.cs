// Stand-in for the phone's Microsoft.Phone.Controls.PhoneApplicationFrame and the toolkit's
// TransitionFrame: the root frame that shows one page at a time. Navigating is not written yet.
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService();
        }

        // The sender of NavigationFailed, as on the phone.
        internal NavigationService NavigationService { get; private set; }

        public UriMapperBase UriMapper { get; set; }

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public event EventHandler Unobscured;

        public bool Navigate(Uri source)
        {
            throw new NotImplementedException("PhoneApplicationFrame.Navigate: frame navigation is not written yet.");
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
