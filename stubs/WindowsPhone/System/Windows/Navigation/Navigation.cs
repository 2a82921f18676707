// Stand-in for Silverlight's System.Windows.Navigation types: NavigationService (with its back
// stack of JournalEntry), NavigationContext, UriMapperBase, NavigationMode, and the navigation
// events' arguments and delegates. Navigating itself (Navigate, GoBack) is not written yet.
using System.Collections.Generic;

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();

        internal NavigationService()
        {
        }

        public Uri CurrentSource { get; internal set; }

        // Most recent entry first.
        public IEnumerable<JournalEntry> BackStack
        {
            get { return backStack.AsReadOnly(); }
        }

        public bool Navigate(Uri source)
        {
            throw new NotImplementedException("NavigationService.Navigate: frame navigation is not written yet.");
        }

        public void GoBack()
        {
            throw new NotImplementedException("NavigationService.GoBack: frame navigation is not written yet.");
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0) throw new InvalidOperationException("The back stack is empty.");
            JournalEntry entry = backStack[0];
            backStack.RemoveAt(0);
            return entry;
        }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source)
        {
            Source = source;
        }

        internal Uri Source { get; private set; }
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
        internal NavigationFailedEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }

        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
