// Stand-in for Silverlight's System.Windows.Navigation types: NavigationService (the root frame's
// back stack of JournalEntry and its current source; Navigate and GoBack are the frame's),
// NavigationContext, UriMapperBase, NavigationMode, and the navigation events' arguments and
// delegates.
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public Uri CurrentSource { get; internal set; }

        // Most recent entry first.
        public IEnumerable<JournalEntry> BackStack
        {
            get { return backStack.AsReadOnly(); }
        }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            if (backStack.Count == 0) throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            frame.RequestGoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0) throw new InvalidOperationException("The back stack is empty.");
            JournalEntry entry = backStack[0];
            backStack.RemoveAt(0);
            return entry;
        }

        internal void Push(JournalEntry entry)
        {
            backStack.Insert(0, entry);
        }

        // The most recent entry, taken off the stack; null when there is none.
        internal JournalEntry Pop()
        {
            return backStack.Count == 0 ? null : RemoveBackEntry();
        }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }

        // The page instance, shown again when the frame goes back to this entry.
        internal Page Page { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    /// <summary>
    /// Only New and Back here; Silverlight's NavigationMode also has Forward and Refresh.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri, NavigationMode navigationMode, bool isNavigationInitiator)
        {
            Content = content;
            Uri = uri;
            NavigationMode = navigationMode;
            IsNavigationInitiator = isNavigationInitiator;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        /// <summary>
        /// Internal here but public in Silverlight, so app handlers cannot read why the navigation
        /// failed.
        /// </summary>
        internal Exception Exception { get; private set; }

        public Uri Uri { get; private set; }

        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
