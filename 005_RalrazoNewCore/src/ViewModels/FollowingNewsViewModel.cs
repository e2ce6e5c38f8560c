/*
 * Loads the signed-in user's following news feed as HTML and turns it into a list of
 * FollowingNewsFeedItem for binding. RefreshFeed reloads when the model reports a different user
 * than at construction, when the FollowUnFollow stamp is newer than the last fetch, when the
 * refresh interval has passed, or when forced. RefreshCommand reloads every time. Separate
 * commands navigate to the profile, tag-search and photo pages and pass the command parameter as a
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.Model;

namespace Ralrazo.NewCore.ViewModels
{
    /// <summary>
    /// Carries a feed kind and the URI of an HTML file for a news-feed update notification.
    /// </summary>
    public class NewsFeedUpdatedEventArgs : EventArgs
    {
        public NewsFeedType FeedType { get; set; }

        public Uri NewsFeedHtmlFileUri { get; set; }
    }

    public class FollowingNewsViewModel : ViewModelBase
    {
        #region Fields

        private bool isNewsLoading;

        readonly IRalrazoModel apiModel;

        readonly ICommand refreshCommand;

        /// <summary>
        /// Captured once in the constructor; RefreshFeed compares it with what the model reports
        /// now.
        /// </summary>
        private readonly User currentUser;

        private Uri followingNewsHtmlLocation;

        /// <summary>
        /// Set when a request starts, not when it succeeds, so a failed fetch also resets the
        /// interval check.
        /// </summary>
        private DateTime gotFollowingFeed;

        private List<FollowingNewsFeedItem> followingNewsItems;
        #endregion
        #region Public Commands
        public ICommand UserNameCommand { get; internal set; }

        public ICommand HashTagCommand { get; internal set; }
        /// <summary>
        /// A parameter that is not a string becomes null through the as cast, and navigation still
        /// happens with that null argument.
        /// </summary>
        private void UserNameAction(object obj)
        {
            if (UiOperations != null)
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), obj as string);
        }

        private void HashTagAction(object obj)
        {
            if (UiOperations != null)
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/tagsearchresultspage.xaml"), obj as string);
        }

        public ICommand MediaCommand { get; internal set; }

        private void MediaAction(object obj)
        {
            if (UiOperations != null)
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/photopage.xaml"), obj as string);
        }
        #endregion

        #region Ctors

        /// <summary>
        /// Leaves the model, current user and commands unset.
        /// </summary>
        public FollowingNewsViewModel()
        {
        }

        public List<FollowingNewsFeedItem> FollowingNewsItems
        {
            get { return followingNewsItems; }
            set { SetProperty(ref followingNewsItems, value, "FollowingNewsItems"); }
        }
        public FollowingNewsViewModel(IUiOperations uiOperations, IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
            InitialLoad = true;
            refreshCommand = new DelegateCommand(RefreshData);
            currentUser = apiModel.GetCurrentUserInfo(false);
            UserNameCommand = new DelegateCommand(UserNameAction);
            HashTagCommand = new DelegateCommand(HashTagAction);
            MediaCommand = new DelegateCommand(MediaAction);
        }
        #endregion
        #region Public Properties
        public Boolean IsNewsLoading
        {
            get
            {
                return isNewsLoading;
            }
            private set
            {
                SetProperty(ref isNewsLoading, value);
            }
        }

        public Uri FollowingNewsHtmlLocation
        {
            get
            {
                return followingNewsHtmlLocation;
            }
            set
            {
                SetProperty(ref followingNewsHtmlLocation, value, "FollowingNewsHtmlLocation");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand;
            }
        }
        #endregion
        #region Public Methods

        public void RefreshFeed(Boolean forceRefresh = false)
        {
            // A user change clears the HTML location before reloading.
            if (currentUser != null && (currentUser != apiModel.GetCurrentUserInfo(false)))
            {
                FollowingNewsHtmlLocation = null;
                GetFollowing();
            }
            else if ((RefreshTimeStamps.ContainsKey("FollowUnFollow") && RefreshTimeStamps["FollowUnFollow"] > gotFollowingFeed) || (DateTime.Now - CoreConstants.RefreshInterval > gotFollowingFeed || forceRefresh))
            {
                GetFollowing();
            }
        }
        #endregion
        #region Private Methods
        internal void RefreshData(object actionObject)
        {
            GetFollowing();
        }

        private void GetFollowing()
        {
            // Recorded before the request so that RefreshFeed calls made while a request is in
            // flight see a fresh fetch time.
            gotFollowingFeed = DateTime.Now;
            IsNewsLoading = true;
            ExecuteModelAction(
                response => apiModel.GetNewsFollowing(response),
                response =>
                {
                    ParseHtmlResponse(response);
                    IsNewsLoading = false;
                },
                (response, exception) =>
                {
                    // The error path clears InitialLoad and the loading flag but keeps the
                    // previously parsed items.
                    InitialLoad = false;
                    IsNewsLoading = false;
                    Logging.Logger.Error("Server error not handled");
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                    return true;
                },
                false);
        }

        private void ParseHtmlResponse(String html)
        {
            // Only the user-name and hashtag commands are handed to the parser; ToList
            // materialises the result into a new list that replaces the bound property.
            FollowingNewsItems = HtmlParser.ParseFollowingNewsFeed(html, UserNameCommand, HashTagCommand).ToList();
        }
        #endregion
    }
}
