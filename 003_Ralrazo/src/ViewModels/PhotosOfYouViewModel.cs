/*
 * Shows the photos for a user id, picks the no-posts text depending on whether that user is the
 * signed-in user, and pages through the results. Initialize stores the user and calls UpdateMedia.
 * UpdateMedia either starts a fresh query on the UI thread or, if a load is already running,
 * queues that refresh in actionAfterMediaRefresh. Every response passes through
 * PhotosReturnedAction: a first-page response replaces the list and asks the view to scroll to the
 * top, a next-page response appends, and a queued refresh discards the response and starts in its
 * place. IsFeedLoading stops loads from overlapping and stays true while a queued refresh runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    public class PhotosOfYouViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised after a first-page response with at least one item has replaced the list.
        /// </summary>
        public event EventHandler<EventArgs> ScrollToFirstItem;

        public ObservableCollection<FeedItemGroup<FeedItemViewModel>> FeedItems
        {
            get
            {
                return this.feedItems;
            }

            internal set
            {
                this.SetProperty<ObservableCollection<FeedItemGroup<FeedItemViewModel>>>(ref this.feedItems, value, "FeedItems");
            }
        }

        private readonly IRalrazoModel apiModel;
        private ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems;
        private IQuery<ItemListResponse> feedLoader;
        /// <summary>
        /// Backing field for IsFeedLoading. It is true from the start of a query until its response
        /// has been handled with no queued refresh pending.
        /// </summary>
        private bool photoQueryActive = false;
        /// <summary>
        /// Holds at most one pending refresh. A later UpdateMedia call during a load overwrites it,
        /// so only the latest request runs.
        /// </summary>
        private Action actionAfterMediaRefresh;
        private long userId;

        public bool IsFeedLoading
        {
            get
            {
                return this.photoQueryActive;
            }

            set
            {
                // Starting a load clears the previous failure, so CheckForLoadNextFeedPage no
                // longer depends on the network state.
                if (value)
                {
                    this.FeedLoadingFailed = false;
                }

                this.SetProperty<bool>(ref this.photoQueryActive, value, "IsFeedLoading");
            }
        }

        private string mediaCount = "0";

        public string MediaCount
        {
            get
            {
                return this.mediaCount;
            }

            set
            {
                this.SetProperty<string>(ref this.mediaCount, value, "MediaCount");
            }
        }

        private bool noPosts;
        public bool NoPosts
        {
            get
            {
                return this.noPosts;
            }
            set
            {
                this.SetProperty<bool>(ref this.noPosts, value, "NoPosts");
            }
        }

        private string noPostsText;
        public string NoPostsText
        {
            get
            {
                return this.noPostsText;
            }
            set
            {
                this.SetProperty<string>(ref this.noPostsText, value, "NoPostsText");
            }
        }

        public PhotosOfYouViewModel(IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
            this.IsFeedLoading = false;
            this.ClearFeed();
            this.feedLoader = null;
            this.RetryCommand = new DelegateCommand(RetryAction);
        }

        private void PhotosReturned(ItemListResponse response, Exception e)
        {
            // The first page of a new query replaces the list. The exception argument isn't
            // consulted; a failure shows up as a null or invalid response.
            PhotosReturnedAction(response, true);
        }

        private bool CheckForLoadNextFeedPage(bool force)
        {
            // Forcing bypasses every check. Otherwise all conditions must hold, and a previous
            // failure blocks paging only while the network is unavailable.
            if ((!this.AllFeedItemsLoaded && !this.IsFeedLoading && this.feedLoader != null
                && !this.IsLoading && (!this.FeedLoadingFailed || this.UiOperations.NetworkAvailable)) || force)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the next page of feed items from the web service, if there are more items to display
        /// </summary>
        public void LoadNextFeedPage(bool force = false)
        {
            if (CheckForLoadNextFeedPage(force))
            {
                this.IsFeedLoading = true;
                this.UiOperations.FeedLoadingStarted(MainPageFeeds.Photos);
                // The same query object runs again for the next page, and PhotosReturnedNext
                // appends its results.
                feedLoader.Execute(this, this.PhotosReturnedNext, CacheAndCallbackBehaviour.RefreshIfNeededAndIgnoreCallbackIfExpired);
            }
        }

        private void PhotosReturnedNext(ItemListResponse response, Exception e)
        {
            PhotosReturnedAction(response);
        }

        private void PhotosReturnedAction(ItemListResponse response, bool clearFeed = false)
        {
            if (this.UiOperations == null)
            {
                return;
            }

            this.UiOperations.FeedLoadingFinished(MainPageFeeds.Photos);

            // While a refresh is queued, the response is dropped without touching the list or the
            // failure flag, because the queued refresh replaces the list anyway.
            if (response != null && response.IsValid && this.actionAfterMediaRefresh == null)
            {
                this.FeedLoadingFailed = false;
                this.UiOperations.InvokeActionOnUiThread(() =>
                {
                    if (clearFeed)
                    {
                        this.FeedItems.Clear();
                    }

                    if (response.Items.Count != 0)
                    {
                        MapPhotos(response);

                        if (clearFeed && ScrollToFirstItem != null)
                        {
                            ScrollToFirstItem(this, EventArgs.Empty);
                        }

                        this.NoPosts = false;
                    }
                    else
                    {
                        this.NoPosts = true;
                    }
                });
            }
            else if (this.actionAfterMediaRefresh == null)
            {
                this.FeedLoadingFailed = true;
            }

            bool refreshStarted = false;
            // Each pending action is cleared before it runs, so a queued refresh starts only once.
            while (this.actionAfterMediaRefresh != null)
            {
                Action actionToRun = this.actionAfterMediaRefresh;
                this.actionAfterMediaRefresh = null;
                refreshStarted = true;
                actionToRun();
            }

            // Cleared only when no queued refresh has started, so the flag still reflects a
            // load in progress.
            if (!refreshStarted)
            {
                this.IsFeedLoading = false;
            }
        }

        public void RemoveDeletedPhotos()
        {
            base.RemoveDeletedPhotos(this.FeedItems);
        }

        private void RetryAction(object obj)
        {
            this.Initialize(this.userId);
        }

        public void Initialize(long newUserId)
        {
            this.InitialLoad = true;
            this.Navigating = false;
            this.userId = newUserId;
            
            // Compares the user id with the current user's key: the own-photos text is used when
            // they match, and the profile text otherwise.
            this.NoPostsText = userId == App.ApiModel.GetCurrentUserInfo(false).Key
                ? StringLibrary.PhotosOfYou_NoPosts : StringLibrary.Profile_NoPhotos;

            // UpdateMedia deactivates and replaces this query when its refresh runs.
            this.feedLoader = this.apiModel.GetPhotosOfYou(this.userId, null);
            this.UpdateMedia();
        }

        public bool IsOwnPhotos()
        {
            return this.userId == Ralrazo.App.ApiModel.GetCurrentUserInfo(false).Key;
        }

        public bool AllFeedItemsLoaded { get; private set; }

        public void RemoveUntaggedPhotos()
        {
            ObservableCollection<FeedItemGroup<FeedItemViewModel>> untaggedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>();

            foreach(FeedItemGroup<FeedItemViewModel> item in this.FeedItems)
            {
                // A group is removed when its photo is not self-tagged or is not flagged as a
                // photo of the user. Only photos with both flags stay.
                if (!item.FirstItem.IsSelfTagged || !item.FirstItem.Item.PhotoOfYou)
                {
                    untaggedItems.Add(item);
                }
            }

            // Removal happens on the UI thread once the candidates are collected, and NoPosts is
            // recalculated from the groups that remain.
            this.UiOperations.InvokeActionOnUiThread(() =>
            {
                foreach (FeedItemGroup<FeedItemViewModel> item in untaggedItems)
                {
                    this.FeedItems.Remove(item);
                }

                this.NoPosts = this.FeedItems.Count == 0;
            });
            
        }

        private void UpdateMedia()
        {
            Action updateItems = new Action(() =>
            {
                this.ClearFeed();
                if (this.feedLoader != null)
                {
                    this.feedLoader.Deactivate();
                }

                this.feedLoader = this.apiModel.GetPhotosOfYou(this.userId, null);
                this.UiOperations.FeedLoadingStarted(MainPageFeeds.Photos);
                this.feedLoader.Execute(this, this.PhotosReturned, CacheAndCallbackBehaviour.RefreshIfNeededAndIgnoreCallbackIfExpired);
            });

            // When no load is running, the flag is set before dispatching, so a second call made
            // before the query starts is queued instead of starting a parallel load.
            if (!this.IsFeedLoading)
            {
                this.IsFeedLoading = true;
                this.UiOperations.InvokeActionOnUiThread(updateItems);
            }
            else
            {
                // A refresh requested during a load waits; PhotosReturnedAction runs it when the
                // current response arrives.
                this.actionAfterMediaRefresh = updateItems;
            }
        }

        private void MapPhotos(ItemListResponse response)
        {
            if (response == null || !response.IsValid)
            {
                return;
            }

            lock (this.FeedItems) 
            {
                foreach (FeedItem item in response.Items)
                {
                    FeedItemViewModel photo = new FeedItemViewModel(this.apiModel, item);
                    // Matches by an ordinal comparison of the new item's Id with the MediaId of
                    // each group's first photo.
                    FeedItemGroup<FeedItemViewModel> existingGroup = this.FeedItems.Where((FeedItemGroup<FeedItemViewModel> i) =>
                    {
                        FeedItemViewModel existingItem = i.FirstOrDefault();
                        if (existingItem != null && string.CompareOrdinal(item.Id, existingItem.MediaId) == 0)
                        {
                            return true;
                        }
                        
                        return false;
                    }).FirstOrDefault();
                    // An existing group keeps its position in FeedItems and only has its photo
                    // swapped for the new view model, so refreshed data doesn't reorder the list.
                    if (existingGroup != null)
                    {
                        ((List<FeedItemViewModel>)existingGroup).Clear();
                        ((List<FeedItemViewModel>)existingGroup).Add(photo);
                    }
                    else
                    {
                        FeedItemGroup<FeedItemViewModel> newGroup = new FeedItemGroup<FeedItemViewModel>(photo.MediaId) { photo };
                        this.FeedItems.Add(newGroup);
                    }
                }

                // Set from the latest response; once it is true, CheckForLoadNextFeedPage stops
                // paging.
                this.AllFeedItemsLoaded = !response.MoreAvailable;
            }
        }        

        private void ClearFeed()
        {
            this.UiOperations.InvokeActionOnUiThread(() => this.FeedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>());
        }

        public void UpdateVisiblePhotos()
        {
            // The base class removes deleted photos first, and then groups that no longer pass the
            // tag checks are dropped.
            RemoveDeletedPhotos();
            RemoveUntaggedPhotos();
        }
    }
}
