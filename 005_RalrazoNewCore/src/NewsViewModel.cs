/*
 * Loads the news page for the current user as HTML through the API model, parses it into feed
 * items and notifications, and stores the fetch time in local storage. RefreshFeed decides whether
 * to fetch: a change of user clears both HTML locations and reloads, and otherwise a reload
 * happens once RefreshInterval has passed or when forced. GetNews runs the request through
 * ExecuteModelAction with success and error callbacks. The hashtag and user name commands are
 * passed to the parser and navigate to the tag search and profile pages through UiOperations.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class NewsViewModel : ViewModelBase
    {
        private ObservableCollection<NewsFeedItem> newsFeedItems;
        private bool isNewsLoading;
        private readonly IRalrazoModel apiModel;
        /// <summary>
        /// Receives the "LastNotification" value after each successful parse.
        /// </summary>
        private readonly ILocalStorage localStorage;
        /// <summary>
        /// The user captured by the last GetNews; RefreshFeed compares it with the model's current
        /// user.
        /// </summary>
        private User currentUser;
        private Uri followingNewsHtmlLocation;
        /// <summary>
        /// Start time of the last fetch. Left at DateTime.MinValue until the first fetch, so Now
        /// minus RefreshInterval is later and the first RefreshFeed always loads.
        /// </summary>
        private DateTime gotNewsFeed;
        private Uri newsHtmlLocation;
        private Notifications userNotifications;
        private ICommand hashtagCommand;

        #region Constructors

        public NewsViewModel()
        {
        }

        /// <summary>
        /// Creates the two commands handed to the HTML parser; no news is fetched until
        /// RefreshFeed.
        /// </summary>
        public NewsViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, ILocalStorage localStorage)
        {
            this.apiModel = apiModel;
            InitialLoad = true;
            hashtagCommand = new DelegateCommand(HashTagAction);
            UserNameCommand = new DelegateCommand(UserNameAction);
            this.localStorage = localStorage;
        }

        #endregion

        public Uri NewsHtmlLocation
        {
            get { return newsHtmlLocation; }
            set { SetProperty(ref newsHtmlLocation, value, "NewsHtmlLocation", true); }
        }

        public Notifications UserNotifications
        {
            get { return userNotifications; }
            set { SetProperty(ref userNotifications, value, "UserNotifications", true); }
        }

        public ObservableCollection<NewsFeedItem> NewsFeedItems
        {
            get { return newsFeedItems; }
            set { SetProperty(ref newsFeedItems, value, "NewsFeedItems", true); }
        }

        /// <summary>
        /// True from the start of GetNews until the response is parsed or the error callback runs.
        /// </summary>
        public bool IsNewsLoading
        {
            get { return isNewsLoading; }
            private set { SetProperty(ref isNewsLoading, value); }
        }

        public Uri FollowingNewsHtmlLocation
        {
            get { return followingNewsHtmlLocation; }
            set { SetProperty(ref followingNewsHtmlLocation, value, "FollowingNewsHtmlLocation", true); }
        }

        public void RefreshFeed(bool forceRefresh = false)
        {
            // On the first call currentUser is null, so this branch is skipped and the time check
            // decides.
            if (currentUser != null && currentUser != apiModel.GetCurrentUserInfo())
            {
                // Cleared before reloading so the previous user's locations are not kept.
                NewsHtmlLocation = null;
                FollowingNewsHtmlLocation = null;
                GetNews();
            }
            else if (DateTime.Now - CoreConstants.RefreshInterval > gotNewsFeed || forceRefresh)
            {
                GetNews();
            }
        }

        #region Navigation

        public void NavigateToUser(string username)
        {
            var navArgs = "username={0}";
            string.Format(navArgs, username);
        }

        public void NavigateToPhoto(string mediaId)
        {
            var navArgs = "mediaId={0}";
            string.Format(navArgs, mediaId);
        }

        public void NavigateToHash(string tag)
        {
            var navArgs = "Tag={0}";
            string.Format(navArgs, tag);
        }

        #endregion

        #region Requests

        private void GetNews()
        {
            IsNewsLoading = true;
            currentUser = apiModel.GetCurrentUserInfo();
            // Time and user are recorded when the request starts, not when it finishes.
            gotNewsFeed = DateTime.Now;
            currentUser = apiModel.GetCurrentUserInfo();
            // The first lambda starts the request; the success lambda clears InitialLoad and
            // parses the HTML; the error lambda clears both flags, logs and shows the load-failed
            // message.
            ExecuteModelAction(
                response => apiModel.GetNews(response),
                response =>
                    {
                        InitialLoad = false;
                        ParseHtmlResponse(response);
                    },
                (response, exception) =>
                    {
                        InitialLoad = false;
                        IsNewsLoading = false;
                        Logger.Error("Server error not handled", "GetNews");
                        ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                        return true;
                    }, false);
        }

        /// <summary>
        /// The commands are passed to the parser so that links inside the parsed items run
        /// HashTagAction and UserNameAction.
        /// </summary>
        private void ParseHtmlResponse(string html)
        {
            // get feed items via the html parser
            NewsFeedItems = HtmlParser.ParseNewsFeed(html, HashTagCommand, UserNameCommand);

            // get pending requests
            var userNotifications = HtmlParser.ParseNotifications(html);
            UserNotifications = userNotifications;

            // Loading ends only after both collections have been replaced.
            IsNewsLoading = false;

            // Set time of latest notification.
            var lastUnixNotification = UnixDateTimeConverter.ToUnixTimeAsSeconds(DateTime.UtcNow);
            // Stores the current UTC time in seconds since the Unix epoch, not a time read from
            // the HTML.
            localStorage.SetValue("LastNotification", lastUnixNotification);
        }

        #endregion

        /// <summary>
        /// Replacing the command affects only items parsed afterwards.
        /// </summary>
        public ICommand HashTagCommand {
            get { return hashtagCommand; }
            set { SetProperty(ref hashtagCommand, value); }
        }

        public ICommand UserNameCommand { get; internal set; }

        private void HashTagAction(object obj)
        {
            // Navigates only when UiOperations is set. UiOperations must also implement
            // INavigationService or the cast throws, and a non-string parameter is passed on as
            // null.
            if (UiOperations != null) ((INavigationService)UiOperations).NavigateTo(NavigationUtility.GetNavigationUri("/views/tagsearchresultspage.xaml"), obj as string, null);
        }

        private void UserNameAction(object obj)
        {
            if (UiOperations != null) ((INavigationService)UiOperations).NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), obj as string, null);
        }
    }
}
