/*
 * Hosts a four-tab pivot (home, explore, news, profile) and keeps a custom navigation bar in step
 * with it. Each tab's feed is loaded through the UI dispatcher when the tab is selected, and
 * incoming notifications appear as an animated popup. OnPageNavigated subscribes to
 * navigation-bar, parser and push events, and OnNavigatedFrom removes the same handlers. The first
 * arrival with no view model checks uploads, sends unauthenticated users to the welcome page,
 * starts push and background work, replays stored notifications and attaches the shared
 * App.MainPageViewModel. The loadPivotOnceLoaded flag connects LoadPivotItem and OnPageNavigated
 * when a tab is selected before that view model exists.
 */
using Ralrazo.Common;
using Ralrazo.Common.Phone;
using Ralrazo.Controls;
using Ralrazo.Helpers;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Utilities;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Utilities;
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;
using Ralrazo.NewCore.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Ralrazo.Views
{
    public partial class MainPage : RalrazoPage
    {
        /// <summary>
        /// Set to true by LoadPivotItem when neither this page nor App has a main view model yet.
        /// OnPageNavigated reads it after assigning ViewModel, and if it is set, queues the home
        /// tab load that was skipped.
        /// </summary>
        private bool loadPivotOnceLoaded;

        /// <summary>
        /// Each page instance takes a value from App.GetRandom in its constructor.
        /// </summary>
        public int Id { get; set; }

        public MainPage()
            : base(true)
        {
            InitializeComponent();
            Id = App.GetRandom();
        }

        /// <summary>
        /// Handler for PushNotificationHandler.RefreshNewsFeed, attached in OnPageNavigated. The
        /// work is posted to the page's Dispatcher so the controls are touched on the UI thread. A
        /// news control that is not initialized yet gets its first load with the activity feed
        /// instead of a refresh.
        /// </summary>
        private void RefreshNewsFeed(object sender, RefreshNewsFeedEventArgs refreshNewsFeedEventArgs)
        {
            //Let's use dispatcher to call methods on the main UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                if (UserNewsFeedControl.IsInitialized)
                {
                    UserNewsFeedControl.RefreshFeed();
                }
                else
                {
                    UserNewsFeedControl.OnLoading(this, NewsFeedType.Activity);
                }
            });
        }

        /// <summary>
        /// Called by HtmlParser's event and directly by CheckForPreviousNotifications. Starting
        /// storyboard 1 begins a chain that Timeline_OnCompleted continues through storyboards 2
        /// and 3 before collapsing the control again.
        /// </summary>
        private void NotificationsParsed(object sender, NotificationsParsedEventArgs notificationsParsedEventArgs)
        {
            //Let's use dispatcher to call methods on the main UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                NotificationsControl.Notifications = notificationsParsedEventArgs.Notifications;
                NotificationsControl.Visibility = Visibility.Visible;
                NotificationStoryboard1.Begin();

            });
        }

        /// <summary>
        /// Runs on every arrival at the page. Everything above the ViewModel null check happens on
        /// each visit, and the setup below it runs only while the page has no view model. The
        /// handlers added here are removed in OnNavigatedFrom, so adding one without removing it
        /// there would deliver its events more than once after repeated visits.
        /// </summary>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Clears pending navigation params and the back stack, so this page is left as the
            // root. Reaching it also marks the NUX flow as completed.
            NavigationExtension.ClearParams(true);
            ClearPhoneBackStack();
            App.SettingsModel.NuxFlowCompleted = true;

            MainNavigationBar.NavigationBarButtonClickHandler += NavigationBarButtonClickHandler;

            HtmlParser.HtmlParserInstance.NotificationsParsed += NotificationsParsed;
            PushNotificationHandler.Instance.RefreshNewsFeed += RefreshNewsFeed;
            LayoutUpdated += HomeFeedControl.FeedList_LayoutUpdated;

            // A visible profile tab is asked to check whether it needs refreshing.
            if (UserProfileFeedControl.Visibility == Visibility.Visible)
                UserProfileFeedControl.CheckRefresh();

            // The home view model lives on App and outlives this page instance, so a returning
            // page refreshes it and drops deleted photos before anything else.
            if (App.MainPageViewModel != null && App.MainPageViewModel.HomeViewModel != null)
            {
                App.MainPageViewModel.HomeViewModel.RefreshDataIfRequired();
                App.MainPageViewModel.HomeViewModel.RemoveDeletedPhotos();
            }

            // A page that already has its view model needs none of the one-time setup below.
            if (ViewModel != null)
                return;

            var uploadViewModel = App.GetUploadViewModel(this);
            uploadViewModel.ClearIncompleteUploads();
            uploadViewModel.CheckUploads();

            // An unauthenticated user is sent to the welcome page before push setup, notification
            // replay or view model attachment take place.
            if (!App.ApiModel.IsAuthenticated)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/welcomepage.xaml"));
                return;
            }

            PushNotificationHandler.Instance.Initialize();
            // The background agent login runs in a continuation two seconds later and is not
            // awaited, so navigation continues straight away.
            System.Threading.Tasks.Task.Delay(2000).ContinueWith(task => BackgroundAgentHelper.OnLogin());

            CheckForPreviousNotifications();

            // Back and forward navigations apply no tab index. A new page reached by Back, when the
            // app comes back after it was tombstoned, still gets its view model.
            var applyTabIndex = e.NavigationMode != NavigationMode.Back && e.NavigationMode != NavigationMode.Forward;

            // The main view model is created once and kept on App, so later instances of this page
            // reuse it.
            if (App.MainPageViewModel == null)
                App.MainPageViewModel = new MainPageViewModel(App.ApiModel);

            // If a pivot selection already tried to load while no view model existed, the home tab
            // is loaded here by hand, because LoadPivotItem is otherwise only reached from a
            // selection change.
            if (ViewModel == null)
            {
                ViewModel = App.MainPageViewModel;
                // We need to see if we return to this page after the pivot has loaded, we 
                // have to do it manually first time around (this is a first run issue)
                if (loadPivotOnceLoaded)
                {
                    //need to manually call this method, because we will only normally call it on selection change.
                    CurrentDispatcher.BeginInvoke(() => LoadPivotItem(MainPageFeeds.Home));
                }
            }

            // An int param selects the tab on a new navigation. For example, a param of 3 selects
            // Profile, and Pivot_OnSelectionChanged then loads that tab. Back and forward
            // navigations leave the current selection alone.
            if (param is int && applyTabIndex)
                MainPivot.SelectedIndex = (int)param;

            UserProfileFeedControl.CheckRefresh();
        }

        //Insert our error toast into the view
        protected override bool InsertErrorToast()
        {
            // Hands this page's error elements to the base class so it can show errors here.
            ErrorToast = ErrorNotification;
            ErrorToastTextBlock = ErrorMessage;
            return true;
        }

        /// <summary>
        /// Shows stored notifications only when there are some (TotalNotifications above zero). It
        /// clears them either way, so each stored set is shown at most once.
        /// </summary>
        private void CheckForPreviousNotifications()
        {
            var notificationToShow = NotificationStorageHelper.ReadNotifications();

            if (notificationToShow != null)
            {
                if (notificationToShow.TotalNotifications > 0)
                    NotificationsParsed(this, new NotificationsParsedEventArgs { Notifications = notificationToShow });
            }
            ClearPreviousNotifications();
        }

        private static void ClearPreviousNotifications()
        {
            //We are in the foreground, so clean out any settings from background agent.
            NotificationStorageHelper.ClearNotifications();
            // Resets the tile count to zero and sets a fixed background color. Only the first
            // entry of ShellTile.ActiveTiles is updated, and nothing is updated if there are no
            // tiles.
            var data = new IconicTileData
            {
                Count = 0,
                BackgroundColor = new Color { R = 43, G = 90, B = 131, A = 255 },
            };

            var tile = ShellTile.ActiveTiles.FirstOrDefault();
            if (tile != null)
                tile.Update(data);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Hides the NUX popup if its setting was turned off while the user was away from the
            // page.
            if (NuxPopUpControl.Visibility == Visibility.Visible && !App.SettingsModel.ShowNuxPhotoPopup)
                NuxPopUpControl.Visibility = Visibility.Collapsed;
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Each removal is guarded by a null check, so leaving the page does not fail when a
            // source or handler is missing.
            base.OnNavigatedFrom(e);

            if (MainNavigationBar.NavigationBarButtonClickHandler != null)
                MainNavigationBar.NavigationBarButtonClickHandler -= NavigationBarButtonClickHandler;

            if (HtmlParser.HtmlParserInstance != null)
                HtmlParser.HtmlParserInstance.NotificationsParsed -= NotificationsParsed;

            if (PushNotificationHandler.Instance != null && PushNotificationHandler.Instance.RefreshNewsFeed != null)
                PushNotificationHandler.Instance.RefreshNewsFeed -= RefreshNewsFeed;

            if (e.Uri.OriginalString != "app://external/")
                HomeFeedControl.ToggleCommentVisibility(false);
            LayoutUpdated -= HomeFeedControl.FeedList_LayoutUpdated;
            HomeFeedControl.RemoveAllMediaElements();
            UserProfileFeedControl.RemoveAllMediaElements();
        }

        /// <summary>
        /// Refreshes only the feed of the selected pivot item. GetPageFeed throws
        /// NotSupportedException if that item is none of the four known items.
        /// </summary>
        public void RefreshPageData()
        {
            switch (GetPageFeed())
            {
                case MainPageFeeds.Home:
                    HomeFeedControl.RefreshFeed();
                    break;
                case MainPageFeeds.News:
                    UserNewsFeedControl.RefreshFeed();
                    break;
                case MainPageFeeds.Profile:
                    UserProfileFeedControl.RefreshFeed();
                    break;
                case MainPageFeeds.Explore:
                    ExploreFeedControl.RefreshFeed();
                    break;
            }
        }

        /// <summary>
        /// Base-class refresh hook, routed to the selected tab's feed.
        /// </summary>
        protected override void RefreshPage()
        {
            RefreshPageData();
        }

        /// <summary>
        /// Reached when the navigation bar button of the tab already shown is tapped again.
        /// </summary>
        protected void ScrollToTop()
        {
            switch (GetPageFeed())
            {
                case MainPageFeeds.Home:
                    HomeFeedControl.ScrollToTop();
                    break;
                case MainPageFeeds.News:
                    UserNewsFeedControl.ScrollToTop();
                    break;
                case MainPageFeeds.Profile:
                    UserProfileFeedControl.ScrollToTop();
                    break;
                case MainPageFeeds.Explore:
                    ExploreFeedControl.ScrollToTop();
                    break;
            }
        }

        /// <summary>
        /// The camera starts a new post (the gallery is reached from it).
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            // The camera button navigates with an empty string param, which is not an int, so no
            // tab index is applied on that navigation.
            var camera = CreateApplicationBarIconButton(Localization.StringLibrary.AppBar_Camera, MultiResImageChooserUri.ToolbarCameraUri);
            camera.Click += (s, args) => NavigateTo(NavigationUtility.GetNavigationUri("/views/CameraPage.xaml"), string.Empty);
            ApplicationBar.Buttons.Add(camera);
        }

        protected override bool ShouldShowSearch()
        {
            return true;
        }

        /// <summary>
        /// The cast uses the enum's integer value as the pivot index, so it must agree with the
        /// mapping in GetNavigationBarItem. Tapping the current tab scrolls it to the top instead
        /// of changing the selection.
        /// </summary>
        private void NavigationBarButtonClickHandler(object sender, NavigationClickedEventArgs navigationClickedEventArgs)
        {
            var navigationPath = (int)navigationClickedEventArgs.SelectedNavigationBarItem;

            if (navigationPath != MainPivot.SelectedIndex)
                MainPivot.SelectedIndex = navigationPath;
            else
                ScrollToTop();
        }

        /// <summary>
        /// Maps a pivot index back to a navigation bar item: 0 Home, 1 Explore, 2 News, 3 Profile.
        /// Any other index falls back to Home.
        /// </summary>
        private static NavigationBarItem GetNavigationBarItem(int index)
        {
            switch (index)
            {
                case 0:
                    return NavigationBarItem.Home;
                case 1:
                    return NavigationBarItem.Explore;
                case 2:
                    return NavigationBarItem.News;
                case 3:
                    return NavigationBarItem.Profile;
                default:
                    return NavigationBarItem.Home;
            }
        }

        /// <summary>
        /// Keeps the navigation bar in step and shows only the selected feed control. It releases
        /// media in the home and profile controls as each case lists, and shows the NUX popup only
        /// on the News and Profile tabs when the setting allows it. The feed load is posted to the
        /// dispatcher, so it runs after this handler returns rather than inside it.
        /// </summary>
        private void Pivot_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pivot = sender as Pivot;
            if (pivot == null)
                return;

            var selectedIndex = pivot.SelectedIndex;
            MainNavigationBar.PivotSelectionChanged(GetNavigationBarItem(selectedIndex));
            var nuxShown = App.SettingsModel.ShowNuxPhotoPopup;
            switch (selectedIndex)
            {
                case 0:
                    UserProfileFeedControl.RemoveAllMediaElements();
                    NuxPopUpControl.Visibility = Visibility.Collapsed;
                    SetPivotVisibilities(Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed,
                                         Visibility.Collapsed);
                    CurrentDispatcher.BeginInvoke(() => LoadPivotItem(MainPageFeeds.Home));
                    break;
                case 1:
                    HomeFeedControl.RemoveAllMediaElements();
                    UserProfileFeedControl.RemoveAllMediaElements();
                    NuxPopUpControl.Visibility = Visibility.Collapsed;
                    SetPivotVisibilities(Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed,
                                         Visibility.Collapsed);
                    CurrentDispatcher.BeginInvoke(() => LoadPivotItem(MainPageFeeds.Explore));
                    break;
                case 2:
                    NuxPopUpControl.Visibility = nuxShown ? Visibility.Visible : Visibility.Collapsed;
                    HomeFeedControl.RemoveAllMediaElements();
                    UserProfileFeedControl.RemoveAllMediaElements();
                    SetPivotVisibilities(Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible,
                                         Visibility.Collapsed);
                    CurrentDispatcher.BeginInvoke(() => LoadPivotItem(MainPageFeeds.News));
                    break;
                case 3:
                    HomeFeedControl.RemoveAllMediaElements();
                    NuxPopUpControl.Visibility = nuxShown ? Visibility.Visible : Visibility.Collapsed;
                    SetPivotVisibilities(Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed,
                                         Visibility.Visible);
                    CurrentDispatcher.BeginInvoke(() => LoadPivotItem(MainPageFeeds.Profile));
                    break;
            }
            // Settings is a menu item of the Profile tab's app bar.
            if (ApplicationBar != null)
            {
                // The menu is rebuilt on every selection, so Settings appears only while Profile
                // (index 3) is selected and disappears on the other tabs.
                ApplicationBar.MenuItems.Clear();
                if (selectedIndex == 3)
                {
                    var settingsMenuItem = CreateApplicationBarMenuItem(Localization.StringLibrary.AppBar_Settings);
                    settingsMenuItem.Click += (s, args) => NavigateTo(NavigationUtility.GetNavigationUri(RalrazoBaseUris.SettingsPage));
                    ApplicationBar.MenuItems.Add(settingsMenuItem);
                }
            }
            // Stores the selected index through NavigationExtension. OnPageNavigated applies an
            // int param as the pivot index.
            NavigationExtension.UpdateParam(selectedIndex);
        }

        private void SetPivotVisibilities(Visibility homeVisibility, Visibility exploreVisibility, Visibility newsVisibility, Visibility profileVisibility)
        {
            HomeFeedControl.Visibility = homeVisibility;
            ExploreFeedControl.Visibility = exploreVisibility;
            UserNewsFeedControl.Visibility = newsVisibility;
            UserProfileFeedControl.Visibility = profileVisibility;
        }

        /// <summary>
        /// Uses the page's view model, or falls back to App.MainPageViewModel and sets
        /// observableCollection. If both are missing, it sets loadPivotOnceLoaded and returns. For
        /// Home, a missing HomeViewModel is created through HomeFeedControl.Initialize after a 160
        /// ms wait. An existing one is rebound and loaded, and it waits only on the fallback path.
        /// Home then hides the launch progress bar and shows the feed. Being async void, any
        /// exception is not observed by the caller.
        /// </summary>
        private async void LoadPivotItem(MainPageFeeds feed)
        {
            var observableCollection = false;
            var mainPageViewModel = ViewModel as MainPageViewModel;
            if (mainPageViewModel == null)
            {
                mainPageViewModel = App.MainPageViewModel;
                observableCollection = true;
                if (mainPageViewModel == null)
                {
                    loadPivotOnceLoaded = true;
                    return;
                }
            }

            switch (feed)
            {
                case MainPageFeeds.Explore:
                    ExploreFeedControl.OnLoading(this);
                    break;
                case MainPageFeeds.News:
                    UserNewsFeedControl.OnLoading(this, NewsFeedType.Activity);
                    break;
                case MainPageFeeds.Profile:
                    UserProfileFeedControl.OnLoading(this, App.ApiModel.GetCurrentUserInfo(false));
                    break;
                case MainPageFeeds.Home:
                    if (mainPageViewModel.HomeViewModel == null)
                    {
                        await System.Threading.Tasks.Task.Delay(160);
                        mainPageViewModel.HomeViewModel = HomeFeedControl.Initialize(this);
                    }
                    else
                    {
                        if (observableCollection)
                            await System.Threading.Tasks.Task.Delay(160);
                        HomeFeedControl.UpdateViewModel(mainPageViewModel.HomeViewModel);
                        HomeFeedControl.OnLoading(this);
                    }
                    LaunchProgressBar.Opacity = 0;
                    HomeFeedControl.Opacity = 1;
                    break;
            }
        }

        /// <summary>
        /// A showing popup or tab 0 defers to the base handling. Any other tab jumps back to Home
        /// and cancels the back press. For example, on Profile the first Back selects Home and the
        /// second leaves through the base handling.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            var selectedIndex = MainPivot.SelectedIndex;
            if (IsPopupShowing)
                base.OnBackKeyPress(e);
            else if (selectedIndex == 0)
                base.OnBackKeyPress(e);
            else
            {
                MainPivot.SelectedIndex = 0;
                e.Cancel = true;
            }
        }

        private MainPageFeeds GetPageFeed()
        {
            var selectedPivotItem = MainPivot.SelectedItem;
            return GetPageFeed(selectedPivotItem);
        }

        /// <summary>
        /// Compares the item by reference against the four pivot items. Any other object, including
        /// null, throws.
        /// </summary>
        private MainPageFeeds GetPageFeed(object pivotItem)
        {
            if (pivotItem == HomeFeedPivotItem)
                return MainPageFeeds.Home;

            if (pivotItem == ExplorePivotItem)
                return MainPageFeeds.Explore;

            if (pivotItem == UserNewsPivotItem)
                return MainPageFeeds.News;

            if (pivotItem == ProfilePivotItem)
                return MainPageFeeds.Profile;

            throw new NotSupportedException("The current selected feed item does not exist (this shouldn't happen)");
        }

        /// <summary>
        /// Completion chain for the notification popup. The end of DoubleAnimation1 starts
        /// storyboard 2, the end of DoubleAnimation2 starts storyboard 3, and any other sender
        /// collapses the control.
        /// </summary>
        private void Timeline_OnCompleted(object sender, EventArgs e)
        {
            if (sender == DoubleAnimation1)
                NotificationStoryboard2.Begin();
            else if (sender == DoubleAnimation2)
                NotificationStoryboard3.Begin();
            else
                NotificationsControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only the Home and Profile feeds have display managers to notify. Every other value,
        /// including the default None, does nothing.
        /// </summary>
        public override void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.None)
        {
            switch (feed)
            {
                case MainPageFeeds.Home:
                    HomeFeedControl.FeedItemDisplayManager.FeedLoadingStarted();
                    break;
                case MainPageFeeds.Profile:
                    UserProfileFeedControl.FeedItemDisplayManager.FeedLoadingStarted();
                    break;
            }
        }

        /// <summary>
        /// Mirrors FeedLoadingStarted: only Home and Profile are notified, and None does nothing.
        /// </summary>
        public override void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.None)
        {
            switch (feed)
            {
                case MainPageFeeds.Home:
                    HomeFeedControl.FeedItemDisplayManager.FeedLoadingFinished();
                    break;
                case MainPageFeeds.Profile:
                    UserProfileFeedControl.FeedItemDisplayManager.FeedLoadingFinished();
                    break;
            }
        }
    }
}
