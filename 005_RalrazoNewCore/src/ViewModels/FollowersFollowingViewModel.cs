/*
 * Loads two user lists for one account: the followers list from GetListOfUsersFollowedBy and the
 * following list from GetListOfUsersFollows. Each list loads in two stages. First the list itself
 * is fetched, then the current user's relationship to every listed user is fetched in one call,
 * and item view models are added on the UI thread. Per-list loading flags feed the combined
 * InitialLoading flag through CheckInitialLoadComplete, and the refresh flags do the same through
 * CheckRefreshComplete. Refresh reuses the stored list responses to re-query relationships only,
 * updating existing items in place by index, when the shared FollowUnFollow timestamp is newer
 * than the last page access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Utilities;

namespace Ralrazo.NewCore.ViewModels
{
    public class FollowersFollowingViewModel : ViewModelBase
    {
        #region Constants and Fields

        public const string Followers = "followers";

        public const string Following = "following";

        private readonly IRalrazoModel apiModel;

        private readonly IJsonHelper jsonHelper;

        /// <summary>
        /// Account whose lists are shown; fixed for the instance and passed to both list requests.
        /// </summary>
        private readonly long userId;

        /// <summary>
        /// Set at construction and on every Refresh call; Refresh only reloads relationships when
        /// the FollowUnFollow stamp is later than this.
        /// </summary>
        private DateTime lastPageAccess;

        /// <summary>
        /// The NotFound flags are set true by the list-fetch error handlers and false by their
        /// success handlers.
        /// </summary>
        private bool followingNotFound;

        private bool followersNotFound;

        /// <summary>
        /// Per-list first-load flags start true and are cleared when a list's relationships are
        /// mapped or either of its requests fails; InitialLoading clears only after both are false.
        /// </summary>
        private bool initialLoadingFollowers;

        private bool initialLoadingFollowing;

        /// <summary>
        /// Refresh counterparts of the flags above; they are written directly to the fields, so
        /// only RefreshLoading raises change notifications.
        /// </summary>
        private bool refreshLoadingFollowers;

        private bool refreshLoadingFollowing;

        private bool initialLoading;

        private bool refreshLoading;

        /// <summary>
        /// Stored by MapFollowers on the first load; Refresh walks these same responses, so their
        /// user order matches the order of items in the collections.
        /// </summary>
        private Contracts.Responses.FollowListResponse followersResponse;

        private Contracts.Responses.FollowListResponse followingResponse;

        #endregion

        #region Constructors and Destructors

        public FollowersFollowingViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, long userId, string username, IJsonHelper jsonHelper)
        {
            this.apiModel = apiModel;

            this.InitialLoading = true;
            this.RefreshLoading = false;

            this.InitialLoadingFollowers = true;
            this.InitialLoadingFollowing = true;

            // Refresh flags are assigned to the fields rather than through properties, so no
            // notification fires for them here.
            this.refreshLoadingFollowers = false;
            this.refreshLoadingFollowing = false;

            this.userId = userId;
            this.Username = username;

            this.FollowersFeedItems = new ObservableCollection<UserItemViewModel>();
            this.FollowingFeedItems = new ObservableCollection<UserItemViewModel>();

            this.jsonHelper = jsonHelper;

            this.lastPageAccess = System.DateTime.Now;
        }
        #endregion

        #region Public Properties

        public ObservableCollection<UserItemViewModel> FollowersFeedItems { get; set; }

        public ObservableCollection<UserItemViewModel> FollowingFeedItems { get; set; }

        public bool FollowersNotFound
        {
            get { return this.followersNotFound; }
            set
            {
                this.SetProperty(ref this.followersNotFound, value);
            }
        }

        public bool FollowingNotFound 
        { 
            get
            {
                return this.followingNotFound;
            } 
            set 
            {
                this.SetProperty(ref this.followingNotFound, value);     
            }
        }

        public bool InitialLoadingFollowers
        {
            get
            {
                return this.initialLoadingFollowers;
            }
            set
            {
                this.SetProperty(ref this.initialLoadingFollowers, value);
            }
        }

        public bool InitialLoadingFollowing
        {
            get
            {
                return this.initialLoadingFollowing;
            }
            set
            {
                this.SetProperty(ref this.initialLoadingFollowing, value);
            }
        }

        public bool InitialLoading
        {
            get
            {
                return this.initialLoading;
            }
            set
            {
                this.SetProperty(ref this.initialLoading, value);
            }
        }

        public bool RefreshLoading
        {
            get
            {
                return this.refreshLoading;
            }
            set
            {
                this.SetProperty(ref this.refreshLoading, value);
            }
        }

        public string Username { get; set; }

        #endregion

        #region Public Methods and Operators

        public void Initialise()
        {
            this.GetFollowersFollowing();
        }

        /// <summary>
        /// Starts both list requests back to back without waiting; they can complete in either
        /// order, and the two stages of each run independently.
        /// </summary>
        public void GetFollowersFollowing()
        {
            this.InitialLoading = true;
            this.GetFollowers();
            this.GetFollowing();
        }

        private void GetFollowers()
        {
            // On success the list moves on to its relationship stage via MapFollowers with
            // isFollowing false.
            this.ExecuteModelAction<Contracts.Responses.FollowListResponse>(response => apiModel.GetListOfUsersFollowedBy(userId, this, response), response => 
            {
                this.FollowersNotFound = false;
                this.MapFollowers(response, false);
            },
            (response, exception) =>
                {
                    // Clearing this list's loading flag on failure lets the combined
                    // InitialLoading flag still clear once the other list finishes.
                    Ralrazo.NewCore.Logging.Logger.Error("Server error not handled");
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FollowingLoadUsersFailed);  
                    this.FollowersNotFound = true;  
                    this.InitialLoadingFollowers = false;
                    this.CheckInitialLoadComplete();
                    return true;
                }, 
            true);
        }

        private void GetFollowing()
        {
            this.ExecuteModelAction<Contracts.Responses.FollowListResponse>(response => apiModel.GetListOfUsersFollows(userId, this, response), response =>
            {
                this.FollowingNotFound = false;
                this.MapFollowers(response, true);
            }, (response, exception) =>
            {
                Ralrazo.NewCore.Logging.Logger.Error("Server error not handled");
                ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FollowingLoadUsersFailed);
                this.FollowingNotFound = true;                   
                this.InitialLoadingFollowing = false;
                this.CheckInitialLoadComplete();
                return true;
            }, true);
        }

        /// <summary>
        /// Keeps the list response for later refreshes, then asks for relationships to every listed
        /// user in one call; for a list with keys 5 and 9 it sends the array [5, 9].
        /// </summary>
        private void MapFollowers(Contracts.Responses.FollowListResponse followListResponse, bool isFollowing)
        {
            if (isFollowing)
            {
                this.followingResponse = followListResponse;
            }
            else
            {
                this.followersResponse = followListResponse;
            }
            ExecuteModelAction(response => apiModel.GetRelationshipToUserMany(followListResponse.Users.Select(item => item.Key).ToArray(), this, response),
            response => 
            {
                this.GetRelationshipToManySuccess(followListResponse, response, isFollowing);                   
            },
            (response, exception) =>
                {
                    // On failure the collection is left as it was, but the loading flag is still
                    // cleared so completion can be reached.
                    Ralrazo.NewCore.Logging.Logger.Error("Server error not handled");
                    if (isFollowing)
                    {
                        this.InitialLoadingFollowing = false;
                    }
                    else
                    {
                        this.InitialLoadingFollowers = false;
                    }

                    this.CheckInitialLoadComplete();
                    return true;
                }, 
                false);
        }

        /// <summary>
        /// Rebuilds one collection from the list plus the relationship JSON: it queues a clear on
        /// the UI thread, then queues one add per listed user in list order.
        /// </summary>
        private void GetRelationshipToManySuccess(Contracts.Responses.FollowListResponse followListResponse, string relationshipResponse, bool isFollowing)
        {
            var feedList = isFollowing ? this.FollowingFeedItems : this.FollowersFeedItems;
            this.UiOperations.InvokeActionOnUiThread(feedList.Clear);
            var jsonResponse = this.jsonHelper.GetFriendships(relationshipResponse);
            foreach (var item in followListResponse.Users)
            {
                var current = false;
                var following = false;
                var requested = false;
                var currKey = item.Key.ToString();
                // Statuses are matched by comparing each status UserId with the key's string form;
                // with no match both flags stay false, and with several matches the last one wins.
                foreach (var i in jsonResponse.FriendshipStatuses.Where(status => status.UserId.Equals(currKey)))
                {
                    following = i.FriendshipStatus.Following;
                    requested = i.FriendshipStatus.OutgoingRequest;
                }

                // Marks the entry for the signed-in user by comparing keys; GetCurrentUserInfo is
                // called once per listed user.
                if (item.Key == this.apiModel.GetCurrentUserInfo(false).Key)
                {
                    current = true;
                };
                // These locals give each queued add the values of its own iteration.
                var currUserItem = item;
                var currFollowing = following;
                var currReq = requested;
                // Adding in list order keeps index x of the collection aligned with index x of
                // list.Users, which RefreshRelationshipsCallback relies on.
                this.UiOperations.InvokeActionOnUiThread(() => { feedList.Add(new UserItemViewModel(currUserItem, currFollowing, currReq, current, apiModel)); });
            }

            if (isFollowing)
            {
                this.InitialLoadingFollowing = false;
            }
            else
            {
                this.InitialLoadingFollowers = false;
            }

            this.CheckInitialLoadComplete(); 
        }

        private void CheckInitialLoadComplete()
        {
            if (!this.initialLoadingFollowers && !this.initialLoadingFollowing)
            {
                this.InitialLoading = false;
                // Raises a change notification under the name "CheckInitialLoadComplete", which
                // PropertyChanged listeners can watch as the signal that both lists have finished.
                this.OnPropertyChanged("CheckInitialLoadComplete");
            }
        }

        /// <summary>
        /// lastPageAccess is updated whether or not a refresh ran. For example, with a stamp of
        /// 10:05 and a last access of 10:00 the page refreshes and the access time becomes the
        /// current time, so a second call with the same stamp does nothing.
        /// </summary>
        public void Refresh()
        {
            if (this.CheckRefresh())
            {
                this.RefreshLoading = true;
                this.UpdateRelationships();
            }

            this.lastPageAccess = System.DateTime.Now; 
        }

        private bool CheckRefresh()
        {            
            // The ContainsKey check comes first so the indexer is never read for a missing key.
            return ViewModelBase.RefreshTimeStamps.ContainsKey("FollowUnFollow") && ViewModelBase.RefreshTimeStamps["FollowUnFollow"] > this.lastPageAccess;
        }

        /// <summary>
        /// Only lists whose first load reached MapFollowers have a stored response; a list that
        /// never got that far is skipped and its refresh flag stays false.
        /// </summary>
        private void UpdateRelationships()
        {
            if(this.followingResponse != null)
            {
                this.RefreshRelationships(this.followingResponse, true);
                this.refreshLoadingFollowing = true;
            }

            if(this.followersResponse != null)
            {
                this.RefreshRelationships(this.followersResponse, false);
                this.refreshLoadingFollowers = true;
            }
        }

        private void RefreshRelationships(Contracts.Responses.FollowListResponse list, bool isFollowing)
        {
            this.ExecuteModelAction(response => apiModel.GetRelationshipToUserMany(list.Users.Select(item => item.Key).ToArray(), this, response), response => this.RefreshRelationshipsCallback(list, response, isFollowing), (response, exception) => 
                {
                    Ralrazo.NewCore.Logging.Logger.Error("Server error not handled");
                    if (isFollowing)
                    {
                        this.refreshLoadingFollowing = false;
                    }
                    else
                    {
                        this.refreshLoadingFollowers = false;
                    }

                    this.CheckRefreshComplete();
                    return true;
                },
                false);
        }
        
        /// <summary>
        /// Works out the pairs off the UI thread, then applies them by index on the UI thread
        /// without rebuilding the collection.
        /// </summary>
        private void RefreshRelationshipsCallback(Contracts.Responses.FollowListResponse list, string response, bool isFollowing)
        {
            var jsonResponse = this.jsonHelper.GetFriendships(response);
            var feedList = isFollowing ? this.FollowingFeedItems : this.FollowersFeedItems;
            var tempList = new List<List<bool>>();
            foreach(var item in list.Users)
            {
                var following = false;
                var requested = false;
                var currKey = item.Key.ToString();
                foreach(var u in jsonResponse.FriendshipStatuses.Where(status => status.UserId.Equals(currKey)))
                {
                    following = u.FriendshipStatus.Following;
                    requested = u.FriendshipStatus.OutgoingRequest;
                }
                
                // Each entry holds following at index 0 and requested at index 1.
                tempList.Add(new List<bool> {following, requested});
            }

            this.UiOperations.InvokeActionOnUiThread(() =>
                {
                    for (var x = 0; x < tempList.Count; x++)
                    {
                        // Indices beyond the collection are skipped. If the list has 3 users but
                        // the collection holds 2 items, only the first two are updated.
                        if (feedList.Count > x)
                        {
                            feedList[x].SetFollowingStatus(tempList[x][0], tempList[x][1]);
                        }
                    }
                });

            if (isFollowing)
            {
                this.refreshLoadingFollowing = false;
            }
            else
            {
                this.refreshLoadingFollowers = false;
            }

            this.CheckRefreshComplete();
        }

        private void CheckRefreshComplete()
        {
            // RefreshLoading clears only after both lists have reported back, whether they
            // succeeded or failed.
            if (!this.refreshLoadingFollowers && !this.refreshLoadingFollowing)
            {
                this.RefreshLoading = false;
            }
        }
        #endregion
    }
}
