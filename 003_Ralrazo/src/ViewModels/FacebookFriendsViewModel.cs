/*
 * Loads the user's Facebook friends through App.ApiModel and sorts them into lists that a page
 * binds to. The mode is fixed at construction. The new-user flow fills SuggestedFriends from one
 * call. The normal flow looks up the relationship to every friend and splits them into to-follow,
 * following and requested lists. Callbacks set the bound properties and notify the host page,
 * found by casting UiOperations to NuxFindFriendsPage or FacebookFriendsPage. FollowAll gathers
 * every not-yet-followed user into usersToFollow, marks them followed at once and sends one bulk
 * request, and FollowAllReturned undoes those marks if the request fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;

namespace Ralrazo.ViewModels
{
    public class FacebookFriendsViewModel : ViewModelBase
    {
        private string title;
        private bool noFriends;
        private bool showPivot;
        private bool statusUpdating;
        private string followFriendsCount;
        private List<UserItemViewModel> followFriends;
        private List<UserItemViewModel> followingFriends;
        private List<UserItemViewModel> requestedFriends;
        private List<UserItemViewModel> suggestedFriends;
        /// <summary>
        /// True when constructed with doInit false. It never changes afterwards and selects the
        /// new-user API call, its callback and the page-specific UI hooks.
        /// </summary>
        private readonly bool isNux;

        /// <summary>
        /// Users changed by the latest FollowAll, kept so FollowAllReturned can undo their state if
        /// the request fails. It is set to null after a failure.
        /// </summary>
        private List<UserItemViewModel> usersToFollow;

        /// <summary>
        /// Set at the end of Initialize, once the request has been started, not when results
        /// arrive.
        /// </summary>
        public bool IsInitalized { get; set; }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value, "Title"); }
        }

        public bool NoFriends
        {
            get { return noFriends; }
            set { SetProperty(ref noFriends, value, "NoFriends"); }
        }

        public bool ShowPivot
        {
            get { return showPivot; }
            set { SetProperty(ref showPivot, value, "ShowPivot"); }
        }

        public bool StatusUpdating
        {
            get { return statusUpdating; }
            set { SetProperty(ref statusUpdating, value, "StatusUpdating"); }
        }

        public List<UserItemViewModel> FollowingFriends
        {
            get { return followingFriends; }
            set { SetProperty(ref followingFriends, value, "FollowingFriends"); }
        }

        public List<UserItemViewModel> FollowFriends
        {
            get { return followFriends; }
            set { SetProperty(ref followFriends, value, "FollowFriends"); }
        }

        public List<UserItemViewModel> RequestedFriends
        {
            get { return requestedFriends; }
            set { SetProperty(ref requestedFriends, value, "RequestedFriends"); }
        }

        public List<UserItemViewModel> SuggestedFriends
        {
            get { return suggestedFriends; }
            set { SetProperty(ref suggestedFriends, value, "SuggestedFriends"); }
        }
        /// <summary>
        /// Display text built from the FriendsOnRalrazo format string and the suggested count. Only
        /// the new-user callback sets it.
        /// </summary>
        public string FollowFriendsCount
        {
            get { return followFriendsCount; }
            set { SetProperty(ref followFriendsCount, value, "FollowFriendsCount"); }
        }


        /// <summary>
        /// Passing doInit false selects the new-user mode and skips loading, so the caller must
        /// call Initialize itself. SuggestedFriends starts empty, so FollowAll's null checks never
        /// stop it from running.
        /// </summary>
        public FacebookFriendsViewModel(bool doInit = true)
        {
            this.SuggestedFriends = new List<UserItemViewModel>();
            this.isNux = !doInit;
            if (doInit)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Starts the fetch for the current mode with the stored Facebook access token. IsLoading
        /// stays true until the matching callback clears it. Calling this again starts another
        /// request.
        /// </summary>
        public void Initialize()
        {
            this.Title = StringLibrary.FacebookFriends_PageTitle;
            this.IsLoading = true;

            if (this.isNux)
            {
                App.ApiModel.NuxGetFacebookFriends(this.NuxFacebookFriendsReceived, App.SettingsModel.FacebookAccessToken);
            }
            else
            {
                App.ApiModel.GetFacebookFriends(this.FacebookFriendsReceived, App.SettingsModel.FacebookAccessToken);
            }

            this.IsInitalized = true;
        }

        /// <summary>
        /// Callback for the new-user fetch. It clears IsLoading first, so every exit path below
        /// leaves loading off. It then reports either an error, an empty result or the found users
        /// to the NuxFindFriendsPage host.
        /// </summary>
        private void NuxFacebookFriendsReceived(NuxFollowListResponse response, Exception error)
        {
            this.IsLoading = false;
            if (error != null)
            {
                UiOperations.ShowMessage(error.Message, NewCore.Interfaces.MessageType.Error);
                var page = this.UiOperations as NuxFindFriendsPage;
                if (page != null)
                {
                    // Page hooks are only run when the host really is a NuxFindFriendsPage, and
                    // they are marshalled onto the UI thread.
                    page.InvokeActionOnUiThread((Action)page.OnError);
                }
                return;
            }

            // An empty item list is a normal outcome, not an error: it sets NoFriends and tells
            // the page there are no contacts.
            if (!response.Items.Any())
            {
                this.NoFriends = true;
                var page = this.UiOperations as NuxFindFriendsPage;
                if (page != null)
                {
                    page.InvokeActionOnUiThread((Action)page.OnNoContacts);
                }
                return;
            }
            // Each item becomes a view model that is neither following nor requested and carries
            // its thumbnail URLs. For example, 3 items give SuggestedFriends.Count of 3, which is
            // formatted into FollowFriendsCount.
            SuggestedFriends = response.Items.Select(suggestedFriendItem => new UserItemViewModel(suggestedFriendItem.User, false, false, false, App.ApiModel, suggestedFriendItem.ThumbnailUrls)).ToList();
            FollowFriendsCount = string.Format(StringLibrary.FriendsOnRalrazo, SuggestedFriends.Count);
            var page1 = this.UiOperations as NuxFindFriendsPage;
            if (page1 != null)
            {
                this.UiOperations.InvokeActionOnUiThread((Action)page1.FoundUsers);                
            }
        }


        /// <summary>
        /// Callback for the normal fetch. It does not build lists directly but starts a second
        /// request for the relationship to every returned user, and the split into lists happens in
        /// GetRelationshipToManySuccess.
        /// </summary>
        private void FacebookFriendsReceived(FollowListResponse followListResponse, Exception error)
        {
            // A null response or user list ends loading. An error message is shown only when an
            // exception was passed, so a null result with no error ends silently.
            if ((followListResponse == null) || (followListResponse.Users == null))
            {
                if (null != error)
                {
                    this.UiOperations.ShowErrorMessage(error.Message);
                }
                this.IsLoading = false;
                return;
            }
            if (!followListResponse.Users.Any())
            {
                this.NoFriends = true;
                // With no friends at all there is nothing to follow, so the app bar is turned off
                // along with loading.
                this.UiOperations.DisableAppBar();
                this.IsLoading = false;
                return;
            }
            // Sends all user keys in one relationship request. The failure handler returns true
            // without doing anything else here.
            this.ExecuteModelAction(
                response =>
                App.ApiModel.GetRelationshipToUserMany(followListResponse.Users.Select(item => item.Key).ToArray(), this, response),
                response => this.GetRelationshipToManySuccess(followListResponse, response),
                (response, exception) => true,
                false);
        }

        /// <summary>
        /// Follows every listed user who is not yet followed, after the user confirms. The dialog
        /// and all the list work run inside one UI-thread action.
        /// </summary>
        public void FollowAll()
        {
            // Returns only when all four lists are null. Because the constructor sets
            // SuggestedFriends, this return is not reached through normal construction.
            if (this.FollowFriends == null && this.FollowingFriends == null && this.RequestedFriends == null && this.SuggestedFriends == null)
            {
                return;
            }
            this.UiOperations.InvokeActionOnUiThread((Action)
                      delegate
                      {
                          var result = this.UiOperations.ShowMessageWithButtons(StringLibrary.MessageTitle_AreYouSure,
                                                                                StringLibrary.Follow_FollowAll,
                                                                                MessageBoxButton.OKCancel);
                          // On cancel, the new-user page gets its Follow All button back. The code
                          // here does not disable that button, so the page is expected to have
                          // done so before calling.
                          if (!result)
                          {
                              if (this.isNux)
                              {
                                  var page = this.UiOperations as NuxFindFriendsPage;
                                  if (page != null)
                                  {
                                      page.FollowAllButton.IsEnabled = true;
                                  }
                              }
                              return;
                          }
                          if (!this.isNux)
                          {
                              UiOperations.DisableAppBar();
                          }
                          this.StatusUpdating = true;
                          // A fresh list each time, so a failure only undoes users from this run.
                          this.usersToFollow = new List<UserItemViewModel>();

                          // FollowFriends and SuggestedFriends are taken whole, while the
                          // following and requested lists are filtered by NotFollowing. Each user
                          // is marked as following before the server replies.
                          if (this.FollowFriends != null)
                          {
                              foreach (UserItemViewModel item in this.FollowFriends)
                              {
                                  UserItemViewModel user = item;
                                  user.SetFollowing();
                                  this.usersToFollow.Add(user);
                              }
                          }

                          if (this.FollowingFriends != null)
                          {
                              foreach (UserItemViewModel item in this.FollowingFriends.Where(user => user.NotFollowing))
                              {
                                  UserItemViewModel user = item;
                                  user.SetFollowing();
                                  this.usersToFollow.Add(user);
                              }
                          }

                          if (this.RequestedFriends != null)
                          {
                              foreach (UserItemViewModel item in this.RequestedFriends.Where(user => user.NotFollowing))
                              {
                                  UserItemViewModel user = item;
                                  user.SetFollowing();
                                  this.usersToFollow.Add(user);
                              }
                          }

                          if (this.SuggestedFriends != null)
                          {
                              foreach (UserItemViewModel item in this.SuggestedFriends)
                              {
                                  UserItemViewModel user = item;
                                  user.SetFollowing();
                                  this.usersToFollow.Add(user);
                              }
                          }
                          // One bulk request for the current user and all gathered users. The
                          // result arrives in FollowAllReturned.
                          App.ApiModel.SetRelationshipToManyUsers(App.ApiModel.GetCurrentUserInfo(false), this.usersToFollow, this.FollowAllReturned);

                      });
        }

        /// <summary>
        /// On error, shows the message, sets every gathered user back to not following and drops
        /// the list. Both modes re-enable the app bar, and the new-user page also gets its Follow
        /// All button back. StatusUpdating is cleared in every case, but on success usersToFollow
        /// is kept as it is.
        /// </summary>
        private void FollowAllReturned(string relationshipResponse, Exception error)
        {
            if (error != null)
            {
                this.UiOperations.InvokeActionOnUiThread((Action)(() => this.UiOperations.ShowErrorMessage(error.Message)));
                foreach (var user in this.usersToFollow)
                {
                    user.SetNotFollowing();
                }
                this.usersToFollow.Clear();
                this.usersToFollow = null;
                this.UiOperations.EnableAppBar();
                if (this.isNux)
                {
                    var page = this.UiOperations as NuxFindFriendsPage;
                    if (page != null)
                    {
                        page.InvokeActionOnUiThread((Action)page.EnableFollowAll);
                    }
                }
            }
            this.StatusUpdating = false;
        }

        /// <summary>
        /// Parses the relationship JSON and puts each friend into exactly one list, following,
        /// requested or to follow, skipping the current user. The lists are then published to a
        /// FacebookFriendsPage host.
        /// </summary>
        private void GetRelationshipToManySuccess(FollowListResponse followListResponse, string relationshipResponse)
        {
            var jsonHelper = new JsonHelper();
            FriendshipManyResponse friendInfo = jsonHelper.GetFriendships(relationshipResponse);
            var friendsToFollow = new List<UserItemViewModel>();
            var friendsFollowing = new List<UserItemViewModel>();
            var friendsRequested = new List<UserItemViewModel>();
            foreach (User friend in followListResponse.Users)
            {
                bool following = false;
                bool requested = false;
                string currKey = friend.Key.ToString(CultureInfo.InvariantCulture);
                // The friend's numeric key is compared as an invariant-culture string with UserId.
                // If several statuses match, the last one wins. With no match, the friend stays in
                // the to-follow list.
                foreach (FriendshipMany status in friendInfo.FriendshipStatuses.Where(status => status.UserId.Equals(currKey)))
                {
                    following = status.FriendshipStatus.Following;
                    requested = status.FriendshipStatus.OutgoingRequest;
                }
                // The current user can show up among the returned friends and is left out of every
                // list.
                if (friend.Key == App.ApiModel.GetCurrentUserInfo(false).Key)
                {
                    continue;
                }
                // Following is checked before requested, so a friend with both flags set is listed
                // only as following.
                if (following)
                {
                    friendsFollowing.Add(new UserItemViewModel(friend, true, false, false, App.ApiModel, null));
                    continue;
                }
                if (requested)
                {
                    friendsRequested.Add(new UserItemViewModel(friend, false, true, false, App.ApiModel, null));
                    continue;
                }
                friendsToFollow.Add(new UserItemViewModel(friend, false, false, false, App.ApiModel, null));
            }
            // Without a FacebookFriendsPage host nothing is published, and the method returns
            // before ShowPivot and the count decrement below.
            var page = this.UiOperations as FacebookFriendsPage;
            if (page == null)
            {
                return;
            }
            // Empty lists are not assigned. Instead their pivot is hidden: index 2 for requested,
            // 1 for following and 0 for to follow.
            if (friendsRequested.Any())
            {
                this.RequestedFriends = friendsRequested;
            }
            else
            {
                page.HidePivot(2);
            }
            if (friendsFollowing.Any())
            {
                this.FollowingFriends = friendsFollowing;
            }
            else
            {
                page.HidePivot(1);
            }
            if (friendsToFollow.Any())
            {
                this.FollowFriends = friendsToFollow;
            }
            else
            {
                page.HidePivot(0);
            }
            // The pivot is only revealed after the empty sections have been hidden, so empty
            // sections do not appear.
            this.ShowPivot = true;
            // Reduces the base class's running-operation count once the results have been applied.
            base.DecrementRunningOperationCount("GetRelationshipToManySuccess", 376, "c:\\Open\\norrovio\\ralrazo\\Ralrazo\\ViewModels\\FacebookFriendsViewModel.cs");
        }
    }
}
