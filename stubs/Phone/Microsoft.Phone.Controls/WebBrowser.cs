// Stand-in for the phone's WebBrowser control: Navigate raises Navigating (cancellable), fetches the
// page over HTTP (through WebRequest, so the Host's prefixes apply) following redirects (Navigating again for each), then raises Navigated and
// LoadCompleted, or NavigationFailed. A relative URI is a file in the app's isolated store.
// NavigateToString keeps the HTML. Nothing is shown; SaveToString gives the page's HTML.
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : CancelEventArgs
    {
        internal NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public sealed class NotifyEventArgs : EventArgs
    {
        internal NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public sealed class WebBrowser : Control
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(WebBrowser), new PropertyMetadata(OnSourceChanged));

        public static readonly DependencyProperty BaseProperty =
            DependencyProperty.Register("Base", typeof(string), typeof(WebBrowser), null);

        private CookieContainer cookies = new CookieContainer();
        private string html = string.Empty;
        private bool settingSource;

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Base is only stored; ReadStoreFile resolves a relative URI from the store's root, while
        /// the phone's browser resolves it inside the Base folder.
        /// </summary>
        public string Base
        {
            get { return (string)GetValue(BaseProperty); }
            set { SetValue(BaseProperty, value); }
        }

        /// <summary>
        /// IsScriptEnabled and IsGeolocationEnabled are only stored here and change nothing.
        /// </summary>
        public bool IsScriptEnabled { get; set; }

        public bool IsGeolocationEnabled { get; set; }

        public event EventHandler<NavigatingEventArgs> Navigating;

        public event EventHandler<NavigationEventArgs> Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        public event LoadCompletedEventHandler LoadCompleted;

        /// <summary>
        /// ScriptNotify is never raised here, since no page script runs; on the phone, a page
        /// raises it by calling window.external.notify.
        /// </summary>
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            Dispatcher.BeginInvoke(() => Start(uri));
        }

        public void NavigateToString(string html)
        {
            Dispatcher.BeginInvoke(() => Completed(null, html));
        }

        public string SaveToString()
        {
            return html;
        }

        /// <summary>
        /// This stub runs no script and always gives null, while the phone's browser calls the
        /// named function in the loaded page and throws when that call fails.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            return null;
        }

        public Task ClearCookiesAsync()
        {
            cookies = new CookieContainer();
            return Task.CompletedTask;
        }

        public Task ClearInternetCacheAsync()
        {
            // Nothing is cleared, since this stub keeps no cache.
            return Task.CompletedTask;
        }

        private bool AskNavigating(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            if (Navigating != null)
            {
                Navigating(this, args);
            }

            return !args.Cancel;
        }

        private void Start(Uri uri)
        {
            if (!AskNavigating(uri))
            {
                return;
            }

            if (!uri.IsAbsoluteUri)
            {
                try
                {
                    Completed(uri, ReadStoreFile(uri.OriginalString));
                }
                catch (Exception e)
                {
                    Failed(uri, e);
                }

                return;
            }

            CookieContainer jar = cookies;
            System.Windows.Threading.Dispatcher.BeginOutsideWork();
            Task.Run(() =>
            {
                Uri current = uri;
                try
                {
                    // Through WebRequest, as the phone's own stack: the Host's prefixes apply.
                    for (int hop = 0; hop < 20; hop++)
                    {
                        var request = (HttpWebRequest)WebRequest.Create(current);
                        request.AllowAutoRedirect = false;
                        request.CookieContainer = jar;
                        HttpWebResponse response;
                        try
                        {
                            response = (HttpWebResponse)request.GetResponse();
                        }
                        catch (WebException e) when (e.Response != null)
                        {
                            response = (HttpWebResponse)e.Response;
                        }

                        using (response)
                        {
                            int status = (int)response.StatusCode;
                            string location = response.Headers["Location"];
                            if (status >= 300 && status < 400 && location != null)
                            {
                                Uri next = new Uri(current, location);
                                if (!Dispatcher.Invoke(() => AskNavigating(next)))
                                {
                                    return;
                                }

                                current = next;
                                if (current.Scheme != "http" && current.Scheme != "https")
                                {
                                    throw new WebException("The browser cannot open " + current);
                                }

                                continue;
                            }

                            if (status >= 400)
                            {
                                throw new WebException("The page answered " + status);
                            }

                            string page;
                            using (var reader = new StreamReader(response.GetResponseStream()))
                            {
                                page = reader.ReadToEnd();
                            }

                            Uri done = current;
                            Dispatcher.BeginInvoke(() => Completed(done, page));
                            return;
                        }
                    }

                    throw new WebException("Too many redirects from " + uri);
                }
                catch (Exception e)
                {
                    Uri failed = current;
                    Dispatcher.BeginInvoke(() => Failed(failed, e));
                }
                finally
                {
                    System.Windows.Threading.Dispatcher.EndOutsideWork();
                }
            });
        }

        private static string ReadStoreFile(string path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(path, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(file))
            {
                return reader.ReadToEnd();
            }
        }

        private void Completed(Uri uri, string page)
        {
            html = page ?? string.Empty;
            if (uri != null)
            {
                // The page the browser shows now; a binding on Source stays, as on the phone.
                settingSource = true;
                SetValueCore(SourceProperty, uri);
                settingSource = false;
            }

            var args = new NavigationEventArgs(null, uri);
            if (Navigated != null)
            {
                Navigated(this, args);
            }

            if (LoadCompleted != null)
            {
                LoadCompleted(this, args);
            }
        }

        private void Failed(Uri uri, Exception exception)
        {
            if (NavigationFailed != null)
            {
                NavigationFailed(this, new NavigationFailedEventArgs(uri, exception));
            }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (WebBrowser)d;
            var uri = e.NewValue as Uri;
            if (!browser.settingSource && uri != null)
            {
                browser.Navigate(uri);
            }
        }
    }
}
