// Stand-in for the phone's Microsoft.Phone.Shell.PhoneApplicationService (made by App.xaml):
// the app's lifetime events, raised when the host says so (the Raise... methods, stand-in extras
// called on the UI thread), and the idle detection mode. As on the phone, deactivation first
// navigates the shown page away (OnNavigatedFrom) and activation navigates back to it
// (OnNavigatedTo, NavigationMode.Back); Closing is raised once.
using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public sealed class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        private bool closed;

        public void RaiseLaunching()
        {
            Raise(Launching, new LaunchingEventArgs());
        }

        public void RaiseActivated()
        {
            Raise(Activated, new ActivatedEventArgs());
            PhoneApplicationFrame frame = RootFrame();
            if (frame != null) frame.Activate();
        }

        public void RaiseDeactivated()
        {
            CheckUiThread();
            PhoneApplicationFrame frame = RootFrame();
            if (frame != null) frame.Deactivate();
            Raise(Deactivated, new DeactivatedEventArgs());
        }

        // Does nothing once Closing has been raised.
        public void RaiseClosing()
        {
            CheckUiThread();
            if (closed) return;
            closed = true;
            Raise(Closing, new ClosingEventArgs());
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            CheckUiThread();
            if (handler != null) handler(this, args);
        }

        private static void CheckUiThread()
        {
            if (!Deployment.Current.Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("The lifetime events are raised on the UI thread (Dispatcher.Invoke).");
            }
        }

        private static PhoneApplicationFrame RootFrame()
        {
            return Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame;
        }
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }
}
