// Stand-in for the phone's Microsoft.Phone.Shell.IApplicationBar, ApplicationBar and
// ApplicationBarIconButton: the page's app bar, as values (nothing is drawn). RaiseClick is the
// user's tap on a button.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        bool IsMenuEnabled { get; set; }

        double Opacity { get; set; }

        Color BackgroundColor { get; set; }

        Color ForegroundColor { get; set; }

        IList Buttons { get; }
    }

    public sealed class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1;
            Buttons = new List<object>();
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public double Opacity { get; set; }

        public Color BackgroundColor { get; set; }

        public Color ForegroundColor { get; set; }

        public IList Buttons { get; private set; }
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        internal Uri IconUri { get; private set; }

        public string Text { get; set; }

        public event EventHandler Click;

        // Stand-in extra: the user taps the button.
        public void RaiseClick()
        {
            EventHandler handler = Click;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
