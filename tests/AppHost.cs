using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.Media.VideoClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests that run the app share one replacement catalogue server, at the address that
    /// the app's ini names.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture>
    {
        /// <summary>
        /// The app's isolated store (settings, history, analytics) is this checkout's own, beside
        /// the tests, and not shared with test runs of other checkouts on the same machine.
        /// </summary>
        [ModuleInitializer]
        internal static void OwnIsolatedStore()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(AppContext.BaseDirectory, "isolated-store"));
        }
    }

    /// <summary>
    /// The app as the phone runs it, on the stand-in: a new App made on the UI thread with its
    /// root frame; a test drives it on that thread and waits for the queue, not for a time.
    /// </summary>
    internal sealed class AppHost : IDisposable
    {
        public static readonly Dispatcher Ui = Deployment.Current.Dispatcher;
        public readonly List<Exception> Ended = new List<Exception>();
        private readonly Action<Exception> onEnded;

        public AppHost()
        {
            onEnded = error => { lock (Ended) Ended.Add(error); };
            Dispatcher.AppEnded += onEnded;
            Ui.Invoke(() => App = new App());
        }

        public App App { get; private set; }

        public PhoneApplicationFrame Frame
        {
            get { return App.RootFrame; }
        }

        /// <summary>
        /// The newest bundle that the analytics engine wrote to the isolated store.
        /// </summary>
        public static string NewestAnalyticsBundle()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string newest = store.GetFileNames("InAppAnalytics/Bundle*").OrderBy(f => f).LastOrDefault();
                if (newest == null) return string.Empty;
                using (var reader = new StreamReader(store.OpenFile("InAppAnalytics/" + newest, FileMode.Open, FileAccess.Read)))
                    return reader.ReadToEnd();
            }
        }

        public void OnUi(Action action)
        {
            Ui.Invoke(action);
        }

        public void WaitFor(Func<bool> condition)
        {
            Assert.True(Ui.RunUntil(condition, TimeSpan.FromSeconds(30)), "The app did not get there in time.");
        }

        /// <summary>
        /// Navigates the frame and waits until the page is shown and loaded.
        /// </summary>
        public T Open<T>(string uri) where T : PhoneApplicationPage
        {
            OnUi(() => Frame.Navigate(new Uri(uri, UriKind.Relative)));
            return Shown<T>();
        }

        public T Shown<T>() where T : PhoneApplicationPage
        {
            WaitFor(() => Frame.Content is T || Ended.Count > 0);
            Assert.Empty(Ended);
            return (T)Frame.Content;
        }

        public void Dispose()
        {
            // What the test left queued (a navigation, a send) runs before the next test.
            Ui.Invoke(() => { });
            Ui.Invoke(() => { });
            Dispatcher.AppEnded -= onEnded;
        }
    }
}
