// Stand-in for Silverlight's navigation (System.Windows.Navigation, Page, Frame): Navigate runs the
// UriMapper, creates the page whose embedded XAML path matches the URI's path (case-insensitive; the
// page types are found by reading the x:Class of each "<Assembly>;component/<path>.xaml" resource of
// the loaded assemblies), raises OnNavigatingFrom/From/To with the NavigationMode, and keeps the back
// stack. Navigations run in order on the UI thread, after the code that asked for them.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Xml;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode, bool isNavigationInitiator)
            : this(content, uri)
        {
            NavigationMode = mode;
            IsNavigationInitiator = isNavigationInitiator;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }
    }

    public sealed class NavigatingCancelEventArgs : CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode, bool isNavigationInitiator)
        {
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = isNavigationInitiator;
            IsCancelable = true;
        }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }

        public bool IsNavigationInitiator { get; private set; }

        public bool IsCancelable { get; private set; }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source)
        {
            Source = source;
        }

        public Uri Source { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Frame frame;

        internal NavigationService(Frame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool CanGoForward
        {
            get { return false; }
        }

        public Uri CurrentSource
        {
            get { return frame.CurrentSource; }
        }

        public Uri Source
        {
            get { return frame.CurrentSource; }
            set { frame.Navigate(value); }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return frame.BackStackEntries; }
        }

        public event NavigatedEventHandler Navigated
        {
            add { frame.Navigated += value; }
            remove { frame.Navigated -= value; }
        }

        public event NavigatingCancelEventHandler Navigating
        {
            add { frame.Navigating += value; }
            remove { frame.Navigating -= value; }
        }

        public event NavigationFailedEventHandler NavigationFailed
        {
            add { frame.NavigationFailed += value; }
            remove { frame.NavigationFailed -= value; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }

        public void GoForward()
        {
            frame.GoForward();
        }

        /// <summary>
        /// Does nothing, so navigations already queued by Navigate still run; Silverlight's
        /// StopLoading cancels navigations that have not yet been processed.
        /// </summary>
        public void StopLoading()
        {
        }

        public JournalEntry RemoveBackEntry()
        {
            return frame.RemoveBackEntryCore();
        }
    }

    /// <summary>Finds the page type of a XAML path from the x:Class of the embedded XAML resources.</summary>
    internal static class PageRegistry
    {
        private static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

        internal static Type Find(string path)
        {
            if (!path.StartsWith("/", StringComparison.Ordinal))
            {
                path = "/" + path;
            }

            lock (Pages)
            {
                Type type;
                if (Pages.TryGetValue(path, out type))
                {
                    return type;
                }

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic || !Scanned.Add(assembly))
                    {
                        continue;
                    }

                    Scan(assembly);
                }

                return Pages.TryGetValue(path, out type) ? type : null;
            }
        }

        private static void Scan(Assembly assembly)
        {
            string[] names;
            try
            {
                names = assembly.GetManifestResourceNames();
            }
            catch (Exception)
            {
                return;
            }

            foreach (string name in names)
            {
                int marker = name.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
                if (marker < 0 || !name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string className = ReadClass(assembly, name);
                Type type = className != null ? assembly.GetType(className) : null;
                if (type != null)
                {
                    Pages["/" + name.Substring(marker + ";component/".Length)] = type;
                }
            }
        }

        private static string ReadClass(Assembly assembly, string resource)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                try
                {
                    reader.MoveToContent();
                    return reader.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2006/xaml");
                }
                catch (XmlException)
                {
                    return null;
                }
            }
        }
    }
}

namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Navigation;

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        public string Title { get; set; }

        public NavigationCacheMode NavigationCacheMode { get; set; }

        internal override Size NaturalSize
        {
            get { return new Size(480, 800); }
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e)
        {
            OnNavigatingFrom(e);
        }
    }

    public enum NavigationCacheMode
    {
        Disabled,
        Required,
        Enabled
    }

    public class Frame : ContentControl
    {
        private readonly List<KeyValuePair<JournalEntry, Page>> backStack = new List<KeyValuePair<JournalEntry, Page>>();
        private readonly NavigationService service;

        public Frame()
        {
            service = new NavigationService(this);
            SetLive(true);
        }

        public UriMapperBase UriMapper { get; set; }

        public Uri CurrentSource { get; private set; }

        public Uri Source
        {
            get { return CurrentSource; }
            set { Navigate(value); }
        }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool CanGoForward
        {
            get { return false; }
        }

        internal IEnumerable<JournalEntry> BackStackEntries
        {
            get
            {
                for (int i = backStack.Count - 1; i >= 0; i--)
                {
                    yield return backStack[i].Key;
                }
            }
        }

        internal override Size NaturalSize
        {
            get { return new Size(480, 800); }
        }

        public event NavigatedEventHandler Navigated;

        public event NavigatingCancelEventHandler Navigating;

        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateCore(source));
            return true;
        }

        /// <summary>Stand-in hook for the Host: the phone opens the app at this URI from outside it.</summary>
        public void NavigateFromOutside(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                fromOutside = true;
                NavigateCore(source);
                fromOutside = false;
            });
        }

        /// <summary>
        /// With an empty back stack, GoBackCore returns early and nothing happens; Silverlight's
        /// GoBack throws InvalidOperationException when there is no entry to go back to.
        /// </summary>
        public void GoBack()
        {
            Dispatcher.BeginInvoke(GoBackCore);
        }

        public void GoForward()
        {
            throw new InvalidOperationException("No entries in the forward stack.");
        }

        /// <summary>
        /// Empty here as well, so queued navigations are not cancelled, unlike in Silverlight.
        /// </summary>
        public void StopLoading()
        {
        }

        internal JournalEntry RemoveBackEntryCore()
        {
            if (backStack.Count == 0)
            {
                return null;
            }

            JournalEntry entry = backStack[backStack.Count - 1].Key;
            backStack.RemoveAt(backStack.Count - 1);
            return entry;
        }

        /// <summary>The hardware back key left the app: the page is told it is left for outside.</summary>
        internal void LeaveApp(NavigationMode mode)
        {
            var page = Content as Page;
            if (page == null)
            {
                return;
            }

            var outside = new Uri("app://external/");
            page.RaiseNavigatingFrom(new NavigatingCancelEventArgs(outside, mode, false));
            page.RaiseNavigatedFrom(new NavigationEventArgs(null, outside, mode, false));
        }

        /// <summary>The app comes back to the page it showed.</summary>
        internal void ReturnToApp()
        {
            var page = Content as Page;
            if (page != null)
            {
                page.RaiseNavigatedTo(new NavigationEventArgs(page, CurrentSource, NavigationMode.Back, false));
            }
        }

        private bool fromOutside;

        private void NavigateCore(Uri uri)
        {
            Uri mapped = UriMapper != null ? UriMapper.MapUri(uri) ?? uri : uri;
            if (!AskToLeave(uri, NavigationMode.New))
            {
                return;
            }

            Page page;
            try
            {
                page = CreatePage(mapped);
            }
            catch (Exception e)
            {
                Fail(uri, e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return;
            }

            var current = Content as Page;
            if (current != null)
            {
                backStack.Add(new KeyValuePair<JournalEntry, Page>(new JournalEntry(CurrentSource), current));
            }

            Show(page, mapped, NavigationMode.New);
        }

        private void GoBackCore()
        {
            if (backStack.Count == 0)
            {
                return;
            }

            KeyValuePair<JournalEntry, Page> entry = backStack[backStack.Count - 1];
            if (!AskToLeave(entry.Key.Source, NavigationMode.Back))
            {
                return;
            }

            backStack.RemoveAt(backStack.Count - 1);
            Show(entry.Value, entry.Key.Source, NavigationMode.Back);
        }

        private bool AskToLeave(Uri uri, NavigationMode mode)
        {
            var args = new NavigatingCancelEventArgs(uri, mode, true);
            var current = Content as Page;
            if (current != null)
            {
                current.RaiseNavigatingFrom(args);
            }

            if (!args.Cancel && Navigating != null)
            {
                Navigating(this, args);
            }

            return !args.Cancel;
        }

        private void Show(Page page, Uri uri, NavigationMode mode)
        {
            var current = Content as Page;
            page.NavigationService = service;
            page.NavigationContext = new NavigationContext(ParseQuery(uri));
            if (current != null)
            {
                current.RaiseNavigatedFrom(new NavigationEventArgs(page, uri, mode, true));
            }

            CurrentSource = uri;
            Content = page;
            var args = new NavigationEventArgs(page, uri, mode, !fromOutside);
            if (Navigated != null)
            {
                Navigated(this, args);
            }

            page.RaiseNavigatedTo(args);
        }

        private Page CreatePage(Uri uri)
        {
            string path = uri.OriginalString;
            int query = path.IndexOf('?');
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }

            int fragment = path.IndexOf('#');
            if (fragment >= 0)
            {
                path = path.Substring(0, fragment);
            }

            Type type = PageRegistry.Find(path);
            if (type == null)
            {
                throw new InvalidOperationException("No XAML was found at the location '" + path + "'.");
            }

            var page = Activator.CreateInstance(type) as Page;
            if (page == null)
            {
                throw new InvalidOperationException("'" + path + "' is not a page.");
            }

            return page;
        }

        private void Fail(Uri uri, Exception exception)
        {
            var args = new NavigationFailedEventArgs(uri, exception);
            if (NavigationFailed != null)
            {
                NavigationFailed(this, args);
            }

            if (!args.Handled)
            {
                Application.ReportUnhandledException(exception);
            }
        }

        private static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            string text = uri.OriginalString;
            int start = text.IndexOf('?');
            if (start < 0)
            {
                return query;
            }

            foreach (string pair in text.Substring(start + 1).Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(equals >= 0 ? pair.Substring(0, equals) : pair);
                string value = equals >= 0 ? Uri.UnescapeDataString(pair.Substring(equals + 1)) : string.Empty;
                query[key] = value;
            }

            return query;
        }
    }
}
