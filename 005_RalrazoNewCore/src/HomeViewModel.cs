/*
 * Keeps the home feed as a list of groups of feed item view models, each group keyed by a media
 * id, and fills it from a feed query taken from the API model. Initialise, RefreshData and
 * LoadNextFeedPage start loads through feedLoader.Execute. InitialFeedLoaded then clears the list
 * and rebuilds it, while FeedLoaded merges new items in; both hand the response to MapFeedItems on
 * the UI thread. currentOperation records which kind of load was started last, so the retry
 * command and the network-change handler can repeat it after a failure. A logout swaps in a fresh
 * query and empties the list, and the upload view model can ask for a refresh through its
 * IsGetRequired property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class HomeViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Supplies the feed query through GetUserFeed, gives a fresh one after each refresh or
        /// logout, and raises UserLogout.
        /// </summary>
        private readonly IRalrazoModel apiModel;
        private readonly ICommand refreshCommand;
        private readonly IUploadViewModel uploadViewModel;
        /// <summary>
        /// Set from the last mapped response as the opposite of MoreAvailable; while true,
        /// LoadNextFeedPage does nothing unless forced.
        /// </summary>
        private bool allFeedItemsLoaded;
        /// <summary>
        /// The kind of load last started. Successful callbacks reset it to None, failures leave it,
        /// and RetryGetData repeats it.
        /// </summary>
        private Operation currentOperation;
        private ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems;
        /// <summary>
        /// LoadNextFeedPage executes this same instance again. RefreshData and HandleUserLogout
        /// deactivate it and replace it with a new query from GetUserFeed.
        /// </summary>
        private IQuery<ItemListResponse> feedLoader;
        /// <summary>
        /// When the feed was last requested. RefreshDataIfRequired compares the refresh timestamps
        /// and RefreshInterval against it.
        /// </summary>
        private DateTime gotFeed;
        /// <summary>
        /// True from construction and after a logout until a feed load succeeds; while true,
        /// Initialise(true) still does a full refresh instead of the light update.
        /// </summary>
        private bool hasLoggedOut;
        private bool welcomeMessageDisplayed;

        /// <summary>
        /// Set when an upload triggers the refresh and cleared again in InitialFeedLoaded.
        /// </summary>
        public bool UploadRefresh;
        #endregion

        /// <summary>
        /// The item whose comments changed most recently. Initialise(true) runs its RefreshCommand
        /// once and then nulls it.
        /// </summary>
        private FeedItemViewModel feedItemToUpdate = new FeedItemViewModel();
        #region Constructors

        /// <summary>
        /// Leaves apiModel, feedLoader and the commands unset, so the loading members need the
        /// other constructor.
        /// </summary>
        public HomeViewModel()
        {
        }

        public HomeViewModel(IRalrazoModel apiModel, IUploadViewModel uploadViewModel)
        {
            this.uploadViewModel = uploadViewModel;
            this.apiModel = apiModel;

            this.apiModel.UserLogout += HandleUserLogout;

            // Starts as logged out so the first Initialise(true) loads the whole feed rather than
            // only updating items.
            hasLoggedOut = true;

            FeedLoadingFailed = false;
            currentOperation = Operation.None;

            FeedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>();
            InitialLoad = true;
            gotFeed = DateTime.Now;
            // The query is created here but first executed by Initialise.
            feedLoader = this.apiModel.GetUserFeed();

            refreshCommand = new DelegateCommand(RefreshData);
            RetryCommand = new DelegateCommand(RetryGetData);
            ((ViewModelBase)this.UploadViewModel).PropertyChanged += (s, e) =>
                                                    {
                                                        // Only a change of IsGetRequired to true triggers a
                                                        // refresh; RefreshData itself skips the request if a
                                                        // load is already running.
                                                        if (e.PropertyName.Equals("IsGetRequired")
                                                            && this.uploadViewModel.IsGetRequired)
                                                        {
                                                            UploadRefresh = true;
                                                                RefreshData(null);
                                                        }
                                                    };
        }

        #endregion

        #region Initialisation & navigation

        /// <summary>
        /// Picks one of three paths. With checkBeforeRefresh after a successful load, it only
        /// refreshes the changed item and removes deleted photos. After a failed load with the
        /// network up, it retries. Otherwise it runs the current query as a refresh.
        /// </summary>
        public void Initialise(bool checkBeforeRefresh = false)
        {
            var shouldRefresh = true;
            if (InitialLoad)
            {
                // Subscribes only while InitialLoad is still true, that is, before
                // InitialFeedLoaded has run once.
                UiOperations.NetworkChanged += UiOperations_NetworkChanged;
            }

            if (checkBeforeRefresh && !hasLoggedOut)
            {
                // Attempt to update likes in one go... 
                if (feedItemToUpdate != null && feedItemToUpdate.RefreshCommand != null)
                {
                    feedItemToUpdate.RefreshCommand.Execute(null);
                    // Nulled so the same item is not refreshed again until another CommentsChanged
                    // sets it.
                    feedItemToUpdate = null;
                }

                shouldRefresh = false;
                RemoveDeletedPhotos();
            }
               
            if (FeedLoadingFailed && UiOperations.NetworkAvailable)
            {
                // Goes through the network handler, which checks IsLoading and FeedLoadingFailed
                // again under its lock before retrying.
                UiOperations_NetworkChanged(this, new EventArgs());
                shouldRefresh = false;
            }

            if (shouldRefresh)
            {
                // Marks the load as a refresh so a failure is retried through RefreshData.
                currentOperation = Operation.Refresh;

                UiOperations.FeedLoadingStarted(MainPageFeeds.Home);
                feedLoader.Execute(
                    this,
                    InitialFeedLoaded,
                    CacheAndCallbackBehaviour.CallWhenDifferent);
            }
        }

        /// <summary>
        /// Refreshes when a follow or unfollow, or a profile photo upload, is timestamped after
        /// gotFeed, or when gotFeed is older than RefreshInterval. Since &amp;&amp; binds tighter
        /// than ||, each key check pairs only with its own comparison. For example, with an
        /// interval of 5 minutes and a feed fetched 10 minutes ago, Now minus 5 minutes is later
        /// than gotFeed, so it refreshes.
        /// </summary>
        public void RefreshDataIfRequired()
        {
            if ((RefreshTimeStamps.ContainsKey("FollowUnFollow")
                && RefreshTimeStamps["FollowUnFollow"] > gotFeed)
                || RefreshTimeStamps.ContainsKey("UploadProfilePhoto")
                && RefreshTimeStamps["UploadProfilePhoto"] > gotFeed || DateTime.Now - CoreConstants.RefreshInterval > gotFeed)
            {
                RefreshData(null);
            }
            else
            {
                // Without a refresh, only the comments of each group's first item are updated.
                foreach (var group in FeedItems)
                {
                    group.FirstItem.SetComments();
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether all items have been loaded or not.
        /// </summary>
        public bool AllItemsLoaded
        {
            get { return allFeedItemsLoaded; }
            private set { SetProperty(ref allFeedItemsLoaded, value); }
        }

        /// <summary>
        /// True when the last page came back and the list is empty, or when deletions have emptied
        /// it; refreshes and logouts clear it.
        /// </summary>
        public bool WelcomeMessageDisplayed
        {
            get { return welcomeMessageDisplayed; }
            private set { SetProperty(ref welcomeMessageDisplayed, value); }
        }

        public ICommand RefreshCommand
        {
            get { return refreshCommand; }
        }

        /// <summary>
        /// Gets the collection of photos.
        /// </summary>
        public ObservableCollection<FeedItemGroup<FeedItemViewModel>> FeedItems
        {
            get { return feedItems; }
            set { SetProperty(ref feedItems, value); }
        }

        public IUploadViewModel UploadViewModel
        {
            get { return uploadViewModel; }
        }

        /// <summary>
        /// Removes the deleted photos.
        /// </summary>
        public void RemoveDeletedPhotos()
        {
            // Hands the list to the overload that takes a collection, then empties DeletedPhotos
            // so the same deletions are not applied on the next call.
            RemoveDeletedPhotos(FeedItems);
            DeletedPhotos.Clear();
        }

        // Endlessly Scrolling

        public void LoadNextFeedPage(bool force = false)
        {
            // A forced call, used by retry, skips every check. Otherwise it needs no load running,
            // more pages left, and either no earlier failure or an available network.
            if (force || (!IsLoading && !AllItemsLoaded && (!FeedLoadingFailed || UiOperations.NetworkAvailable)))
            {
                // Marks the load as a next page so a failure is retried with
                // LoadNextFeedPage(true).
                currentOperation = Operation.NextPage;

                UiOperations.FeedLoadingStarted(MainPageFeeds.Home);
                // Reuses the current query and reports to FeedLoaded, which merges rather than
                // clears.
                feedLoader.Execute(
                    this,
                    FeedLoaded,
                    CacheAndCallbackBehaviour.CallWhenDifferent);
            }
        }

        #region Command callbacks

        internal void RefreshData(object actionObject)
        {
            // Ignored while a load is running.
            if (!IsLoading)
            {
                // Resets the refresh clock so RefreshDataIfRequired measures the interval from
                // this request.
                gotFeed = DateTime.Now;
                currentOperation = Operation.Refresh;

                WelcomeMessageDisplayed = false;

                // The old query is deactivated and a new one is taken, so the refresh does not
                // continue with the instance LoadNextFeedPage has been executing.
                feedLoader.Deactivate();
                feedLoader = apiModel.GetUserFeed();
                UiOperations.FeedLoadingStarted(MainPageFeeds.Home);
                feedLoader.Execute(
                    this,
                    InitialFeedLoaded,
                    CacheAndCallbackBehaviour.CallWhenDifferent);
            }
        }

        /// <summary>
        /// Repeats the last started operation. With None, it only updates gotFeed.
        /// </summary>
        internal void RetryGetData(object actionObject)
        {
            gotFeed = DateTime.Now;
            switch (currentOperation)
            {
                case Operation.Refresh:
                    {
                        // RefreshData does not use its argument.
                        RefreshData(new object());
                        break;
                    }

                case Operation.NextPage:
                    {
                        // Forced so the retry runs even if AllItemsLoaded or FeedLoadingFailed
                        // would block it.
                        LoadNextFeedPage(true);
                        break;
                    }
            }
        }

        #endregion

        #region Feed Loaded handlers

        /// <summary>
        /// Marks the user as logged out, replaces the query and empties the list on the UI thread.
        /// hasLoggedOut stays true until a refresh succeeds.
        /// </summary>
        private void HandleUserLogout(object sender, EventArgs e)
        {
            hasLoggedOut = true;
            feedLoader.Deactivate();
            feedLoader = apiModel.GetUserFeed();
            WelcomeMessageDisplayed = false;
            UiOperations.InvokeActionOnUiThread(() => FeedItems.Clear());
        }

        private void InitialFeedLoaded(ItemListResponse response, Exception e)
        {
            // These three steps run on success and failure alike, so InitialLoad and UploadRefresh
            // are cleared and finished uploads removed even when loading fails.
            InitialLoad = false;
            UploadRefresh = false;
            UploadViewModel.RemoveCompletedItems();
            if (e != null)
            {
                // currentOperation is left as Refresh, so a retry repeats the refresh.
                FeedLoadingFailed = true;
                ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                return;
            }

            FeedLoadingFailed = false;
            // A successful load ends the logged-out state, enabling the light update path in
            // Initialise(true).
            hasLoggedOut = false;

            currentOperation = Operation.None;

            UiOperations.InvokeActionOnUiThread(
                () =>
                    {
                        // Clearing and mapping in one UI-thread action replaces the list in a
                        // single step.
                        FeedItems.Clear();
                        MapFeedItems(response);
                    });
        }

        private void FeedLoaded(ItemListResponse response, Exception e)
        {
            if (e != null)
            {
                Logger.Error("Server error not handled", "FeedLoaded");
                // currentOperation stays NextPage, so a retry forces the next page.
                FeedLoadingFailed = true;
                ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                return;
            }

            FeedLoadingFailed = false;
            currentOperation = Operation.None;

            UiOperations.InvokeActionOnUiThread(() => { MapFeedItems(response); });
        }

        /// <summary>
        /// Merges each response item into FeedItems. A group whose first view model has a MediaId
        /// equal to the item's Id gets its contents replaced; otherwise a new group keyed by the
        /// MediaId is appended. For example, with groups [A, B] and a response [B, C], B's group
        /// gets the new view model and C is added, giving [A, B, C].
        /// </summary>
        private void MapFeedItems(ItemListResponse response)
        {
            // Ignore for test project (which sets UiOperations to null)
            if (UiOperations == null)
            {
                return;
            }

            // A null or invalid response leaves the list and AllItemsLoaded as they were; the
            // loading still finishes, so the next scroll asks again.
            if (response == null || !response.IsValid)
            {
                UiOperations.FeedLoadingFinished(MainPageFeeds.Home);
                return;
            }

            foreach (var item in response.Items)
            {
                var feedItemVm = new FeedItemViewModel(apiModel, item);

                // Each new view model reports deletions and comment changes back to this class.
                feedItemVm.PhotoDeleted += PhotoDeleted;
                feedItemVm.CommentsChanged += FeedItemViewModel_CommentsChanged;
                var group = FeedItems.FirstOrDefault(i => string.Compare(item.Id, i.FirstOrDefault().MediaId) == 0);

                if (group != null)
                {
                    group.Clear();
                    group.Add(feedItemVm);
                }
                else
                {
                    var newGroup = new FeedItemGroup<FeedItemViewModel>(feedItemVm.MediaId) { feedItemVm };
                    group = newGroup;
                    FeedItems.Add(group);
                }
            }

            // For example, if MoreAvailable is false and no groups exist, both flags become true;
            // if MoreAvailable is true, the welcome message is hidden.
            AllItemsLoaded = !response.MoreAvailable;
            WelcomeMessageDisplayed = AllItemsLoaded && FeedItems.Count == 0;
            UiOperations.FeedLoadingFinished(MainPageFeeds.Home);
        }

        #endregion


        /// <summary>
        /// Removes every group holding an item with the deleted item's MediaId. The groups are
        /// collected first because removing from FeedItems inside its own foreach would throw
        /// InvalidOperationException.
        /// </summary>
        private void PhotoDeleted(object sender, EventArgs e)
        {
            var feedItemViewModel = sender as FeedItemViewModel;

            if (feedItemViewModel != null)
            {
                UiOperations.InvokeActionOnUiThread(
                    () =>
                        {
                            var toBeDeleted = new List<FeedItemGroup<FeedItemViewModel>>();
                            foreach (var group in FeedItems)
                            {
                                foreach (var item in group)
                                {
                                    if (item.MediaId == feedItemViewModel.MediaId)
                                    {
                                        toBeDeleted.Add(group);
                                    }
                                }
                            }

                            foreach (var delete in toBeDeleted)
                            {
                                FeedItems.Remove(delete);
                            }

                            // Once the last group is gone, the welcome message is shown.
                            if (FeedItems.Count == 0)
                            {
                                WelcomeMessageDisplayed = true;
                                FeedItems.Clear();
                            }
                        });
            }
        }

        /// <summary>
        /// Stores only the latest sender, so a later change replaces an earlier one; a sender that
        /// is not a FeedItemViewModel stores null.
        /// </summary>
        private void FeedItemViewModel_CommentsChanged(object sender, EventArgs e)
        {
            var fivm = sender as FeedItemViewModel;
            feedItemToUpdate = fivm;
        }

        private enum Operation
        {
            None,
            Refresh,
            NextPage
        }

        /// <summary>
        /// Retries only when the network is available, no load is running and the last load failed.
        /// The lock on apiModel keeps concurrent notifications from both starting a retry.
        /// </summary>
        private void UiOperations_NetworkChanged(object sender, EventArgs e)
        {
            lock (apiModel)
            {
                if (UiOperations.NetworkAvailable && !IsLoading && FeedLoadingFailed)
                {
                    RetryGetData(null);
                }
            }
        }
    }
}
