// Stand-in for the phone's Microsoft.Phone.Controls.PhoneApplicationFrame and the toolkit's
// TransitionFrame: the root frame that shows one page at a time. Navigation is asynchronous as on
// the phone: Navigate and GoBack queue the work on the UI thread. A navigation maps the URI
// (UriMapper), creates the page whose .xaml the URI names (the x:Class of that embedded .xaml,
// "/Pages/X.xaml" in the app's assembly, "/Asm;component/X.xaml" in assembly Asm), keeps the page
// left behind in the back stack, calls OnNavigatedFrom and OnNavigatedTo, raises Navigated, then
// Loaded, and later ends the page's navigation-in transition. PressBack is the Back key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Where the app goes when it is left (Back on the first page, deactivation).
        private static readonly Uri External = new Uri("app://external/");

        // Navigation requests so far; tells PressBack whether the page navigated by itself.
        private int requests;

        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
        }

        // The sender of NavigationFailed, as on the phone.
        internal NavigationService NavigationService { get; private set; }

        public UriMapperBase UriMapper { get; set; }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return NavigationService.BackStack; }
        }

        public bool CanGoBack
        {
            get { return NavigationService.CanGoBack; }
        }

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public event EventHandler Unobscured;

        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException("source");
            Interlocked.Increment(ref requests);
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        public void GoBack()
        {
            NavigationService.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return NavigationService.RemoveBackEntry();
        }

        // Stand-in extra: the user presses the Back key (queued on the UI thread like any input).
        // The page's OnBackKeyPress may cancel it; otherwise the frame goes back or, with an empty
        // back stack, the app closes. When OnBackKeyPress ends the app or navigates by itself,
        // that is what the key press does.
        public void PressBack()
        {
            Dispatcher.BeginInvoke(BackKeyPressed);
        }

        internal void RequestGoBack()
        {
            Interlocked.Increment(ref requests);
            Dispatcher.BeginInvoke(GoBackNow);
        }

        // The app leaves the foreground: the page is navigated from, to outside the app.
        internal void Deactivate()
        {
            Page page = Content as Page;
            if (page != null) page.OnNavigatedFrom(new NavigationEventArgs(null, External, NavigationMode.New, false));
        }

        // The app is back in the foreground with its page instance kept.
        internal void Activate()
        {
            Page page = Content as Page;
            if (page != null) page.OnNavigatedTo(new NavigationEventArgs(page, NavigationService.CurrentSource, NavigationMode.Back, false));
        }

        private void NavigateNow(Uri source)
        {
            Uri mapped = UriMapper != null ? UriMapper.MapUri(source) : source;
            Exception error;
            ConstructorInfo constructor = FindPage(mapped, out error);
            if (constructor == null)
            {
                var failed = new NavigationFailedEventArgs(source, error);
                NavigationFailedEventHandler handler = NavigationFailed;
                if (handler != null) handler(NavigationService, failed);
                if (!failed.Handled) throw error;
                return;
            }
            // An exception in the page's constructor is the app's own: it escapes.
            Page page = (Page)constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, null, null);
            page.NavigationService = NavigationService;
            page.NavigationContext = new NavigationContext(ParseQuery(mapped));
            Page old = Content as Page;
            if (old != null) NavigationService.Push(new JournalEntry(NavigationService.CurrentSource, old));
            Show(page, source, NavigationMode.New, old);
        }

        private void GoBackNow()
        {
            JournalEntry entry = NavigationService.Pop();
            if (entry != null) Show(entry.Page, entry.Source, NavigationMode.Back, Content as Page);
        }

        // The back stack is already updated when the old page hears it is left, as on the phone.
        private void Show(Page page, Uri source, NavigationMode mode, Page old)
        {
            if (old != null) old.OnNavigatedFrom(new NavigationEventArgs(page, source, mode, true));
            Content = page;
            NavigationService.CurrentSource = source;
            var args = new NavigationEventArgs(page, source, mode, true);
            page.OnNavigatedTo(args);
            NavigatedEventHandler navigated = Navigated;
            if (navigated != null) navigated(this, args);
            FrameworkElement.RaiseLoaded(page);
            Dispatcher.BeginInvoke(() =>
            {
                if (Content == page) TransitionService.GetNavigationInTransition(page).RaiseEndTransition();
            });
        }

        private void BackKeyPressed()
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null)
            {
                var args = new CancelEventArgs();
                int before = requests;
                bool ended = false;
                Action<Exception> onEnded = error => ended = true;
                System.Windows.Threading.Dispatcher.AppEnded += onEnded;
                try
                {
                    page.OnBackKeyPress(args);
                }
                finally
                {
                    System.Windows.Threading.Dispatcher.AppEnded -= onEnded;
                }
                if (args.Cancel || ended || requests != before) return;
            }
            if (CanGoBack)
            {
                GoBackNow();
                return;
            }
            // Back on the first page closes the app.
            if (page != null) page.OnNavigatedFrom(new NavigationEventArgs(null, External, NavigationMode.Back, false));
            if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseClosing();
            if (Application.Current != null) Application.Current.Terminate();
            else System.Windows.Threading.Dispatcher.EndApp(null);
        }

        // The public parameterless constructor of the page the URI names; null (and why) when
        // there is no such page.
        private static ConstructorInfo FindPage(Uri uri, out Exception error)
        {
            error = null;
            string path = uri.OriginalString;
            int end = path.IndexOfAny(new[] { '?', '#' });
            if (end >= 0) path = path.Substring(0, end);
            try
            {
                Assembly assembly = XamlLoader.ComponentAssembly(path, Application.Current == null ? null : Application.Current.GetType().Assembly, out path);
                if (assembly == null) throw new InvalidOperationException("There is no application.");
                string className;
                using (Stream stream = assembly.GetManifestResourceStream(path))
                {
                    if (stream == null) throw new InvalidOperationException("No page " + path + " in " + assembly.GetName().Name + ".");
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.MoveToContent();
                        className = reader.GetAttribute("Class", XamlNamespace);
                    }
                }
                Type type = className == null ? null : assembly.GetType(className);
                ConstructorInfo constructor = type == null || type.IsAbstract ? null : type.GetConstructor(Type.EmptyTypes);
                if (constructor == null || !typeof(Page).IsAssignableFrom(type))
                {
                    throw new InvalidOperationException(path + " names no page class that can be created (x:Class " + (className ?? "missing") + ").");
                }
                return constructor;
            }
            catch (Exception e)
            {
                error = new InvalidOperationException("Cannot navigate to " + uri.OriginalString + ": " + e.Message, e);
                return null;
            }
        }

        // "?a=1&b=x%20y" -> a: "1", b: "x y". A value keeps any further '?' or '='.
        private static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            string text = uri.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0) return query;
            foreach (string pair in text.Substring(start + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int equals = pair.IndexOf('=');
                string key = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                query[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
            return query;
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
