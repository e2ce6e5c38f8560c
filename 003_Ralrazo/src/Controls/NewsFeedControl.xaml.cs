/*
 * Hosts an HTML news feed in a WebBrowser and turns taps on "ralrazo" links into app page
 * navigation. OnLoading sets up the NewsViewModel once and requests a refresh. It then builds a
 * fresh browser, points it at the last known feed URI and places it in NewsBorder. When a feed
 * update arrives, its HTML file URI is stored in feedSourceUri and loaded into the current
 * browser. The stored URI is what a later OnLoading reuses for its new browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Helpers;
using Newtonsoft.Json;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Views;


namespace Ralrazo.Controls
{
    public partial class NewsFeedControl : RalrazoFeedControl
    {
        /// <summary>
        /// Last HTML file URI reported by a feed update. It stays null until the first update
        /// arrives.
        /// </summary>
        private Uri feedSourceUri;

        public NewsFeedControl()
        {
            InitializeComponent();
        }

        private NewsViewModel ViewModel
        {
            // Yields null whenever DataContext is not a NewsViewModel.
            get { return DataContext as NewsViewModel; }
            set { DataContext = value; }
        }

        public void Initialize(IUiOperations operations, NewsFeedType feedType)
        {
            // A second call is ignored, so an already-created view model is never replaced.
            if (!IsInitialized)
            {
                LocalStorageHelper storageHelper = new LocalStorageHelper();

                ViewModel = new NewsViewModel(operations, App.ApiModel, storageHelper);

                IsInitialized = true;
            }
        }

        public void RestoreInput()
        {
            var browser = NewsWebBrowser;
            // Passing true registers these handlers even for events the browser has already marked
            // handled. Setting Handled back to false lets pan and zoom gestures keep routing to
            // the controls that contain the browser.
            browser.AddHandler(ManipulationStartedEvent, new EventHandler<ManipulationStartedEventArgs>((s, a) =>
            {
                a.Handled = false;
            }), true);
            browser.AddHandler(ManipulationDeltaEvent, new EventHandler<ManipulationDeltaEventArgs>((s, a) =>
            {
                a.Handled = false;
            }), true);
            browser.AddHandler(ManipulationCompletedEvent, new EventHandler<ManipulationCompletedEventArgs>((s, a) =>
            {
                a.Handled = false;
            }), true);
        }

        private void NewsFeedControl_NewFeedEvent(object sender, NewsFeedUpdatedEventArgs e)
        {
            // Kept so that OnLoading can load the same feed into a newly built browser.
            feedSourceUri = e.NewsFeedHtmlFileUri;

            if (NewsWebBrowser == null)
            {
                InitializeWebView();
            }

            // The Source assignment is queued on the UI thread's dispatcher rather than run
            // inline.
            Dispatcher.BeginInvoke(() =>
            {
                if (NewsWebBrowser != null)
                {
                    NewsWebBrowser.Source = e.NewsFeedHtmlFileUri;
                }
            });
        }

        private void InitializeWebView()
        {
            // Each call replaces the browser reference with a new instance that carries its own
            // handlers.
            NewsWebBrowser = new WebBrowser();

            NewsWebBrowser.LoadCompleted += NewsWebBrowser_LoadCompleted;
            NewsWebBrowser.Navigating += NewsWebBrowser_OnNavigating;
            
            NewsWebBrowser.IsScriptEnabled = true;
        }

        public void OnLoading(IUiOperations uiOperations, NewsFeedType newsFeedType)
        {
            // Initialize sets IsInitialized, so on a first load both this block and the one below
            // run.
            if (!IsInitialized)
            {
                Initialize(uiOperations, newsFeedType);
                RefreshFeed();
            }

            if (IsInitialized)
            {
                InitializeWebView();
                
                // Below adding the source is important. This triggers feedview to Navigate().
                NewsWebBrowser.Source = feedSourceUri;
                NewsBorder.Child = NewsWebBrowser;
            }
        }

        void NewsWebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (NewsWebBrowser != null)
            {

                // unregister load complete event
                NewsWebBrowser.LoadCompleted -= NewsWebBrowser_LoadCompleted;
                
                // Scroll to top
                string scriptText = 
                    "window.scrollTo(0,0);";

                // Evaluates the script inside the page to reset its scroll position.
                NewsWebBrowser.InvokeScript("eval", scriptText);
            }
        }


        void NewsWebBrowser_OnNavigating(object sender, NavigatingEventArgs e)
        {
            Logger.Info(e.Uri.ToString());

            // Relative URIs and schemes other than "ralrazo" are left to navigate normally.
            if (e.Uri.IsAbsoluteUri)
            {
                string schemeName = e.Uri.GetComponents(UriComponents.Scheme, UriFormat.Unescaped);

                if (schemeName.Equals("ralrazo"))
                {
                    string uriString = e.Uri.GetComponents(UriComponents.Host, UriFormat.Unescaped);

                    switch (uriString)
                    {
                        case "media":

                            HandleNewsNavigationAction(NewsNavigationAction.Media, e.Uri.Query, e);
                            break;

                        case "user":

                            HandleNewsNavigationAction(NewsNavigationAction.User, e.Uri.Query, e);
                            break;

                        case "toast":

                            // The navigation is blocked and nothing else is done.
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        public void RefreshFeed()
        {
            ViewModel.RefreshFeed(true);
        }

        void HandleNewsNavigationAction(NewsNavigationAction action, string queryString, NavigatingEventArgs e)
        {
            var queryParams = NavigationUtility.ParseQueryString(queryString);
            if (action == NewsNavigationAction.Media)
            {
                // Navigation is cancelled even when the expected parameter is missing, in which
                // case the tap does nothing.
                e.Cancel = true;
                if (queryParams.ContainsKey("id"))
                {
                    ViewModel.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/photopage.xaml"), queryParams["id"], null);
                }
            }
            else if (action == NewsNavigationAction.User)
            {
                e.Cancel = true;
                if (queryParams.ContainsKey("username"))
                {
                    // The username is passed as both of the last two NavigateTo arguments.
                    ViewModel.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), queryParams["username"], queryParams["username"]);
                }
            }
        }

        void NewsWebBrowser_OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }

        private void NewsWebBrowser_OnNavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
        }

        private void NewsFeedControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only refreshes once OnLoading has set up the view model. Before that, ViewModel is
            // null.
            if (IsInitialized)
            {
                RefreshFeed();
            }
        }        
    }
}
