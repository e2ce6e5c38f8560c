/*
 * Shows the current user's liked media as a paged feed, where each entry is a group holding one
 * FeedItemViewModel keyed by media id. Initialize, or the retry command, starts a full refresh
 * through UpdateMedia, which replaces the query and the feed and loads the first page;
 * LoadNextFeedPage appends further pages. Only one load runs at a time. A refresh requested during
 * a load is stored in actionAfterMediaRefresh and run when the current response arrives, and that
 * response is then discarded. IsFeedLoading stays true from the start of a load until its own
 * response is handled.
 */
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralrazo.NewCore.ViewModels
{
    public class UserLikedViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;

        /// <summary>
        /// Query for liked media; on each refresh it is deactivated and replaced.
        /// </summary>
        private IQuery<ItemListResponse> feedLoader;

        /// <summary>
        /// Taken from the last page's MoreAvailable; it stops further next-page loads.
        /// </summary>
        private bool allFeedItemsLoaded;
        private ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems;
        private bool photoQueryActive;
        /// <summary>
        /// A refresh waiting for the running load to finish; PhotosReturnedAction runs and clears
        /// it.
        /// </summary>
        private Action actionAfterMediaRefresh;
        private string mediaCount = "0";
        private bool noPosts;

        public event EventHandler<EventArgs> ScrollToFirstItem;

        public ObservableCollection<FeedItemGroup<FeedItemViewModel>> FeedItems
        {
            get { return feedItems; }
            internal set { SetProperty(ref feedItems, value); }
        }

        public bool IsFeedLoading
        {
            get { return photoQueryActive; }
            set
            {
                // Starting a load clears the previous failure.
                if (value)
                {
                    FeedLoadingFailed = false;
                }
                SetProperty(ref photoQueryActive, value);
            }
        }

        public string MediaCount
        {
            get { return mediaCount;}
            set { SetProperty(ref mediaCount, value);}
        }

        public bool NoPosts
        {
            get { return noPosts; }
            set { SetProperty(ref noPosts, value); }
        }

        /// <summary>
        /// First-page callback: the feed is cleared before mapping. The exception argument is not
        /// examined; the response alone decides the outcome.
        /// </summary>
        private void PhotosReturned(ItemListResponse response, Exception e)
        {
            PhotosReturnedAction(response, true);
        }

        private bool CheckForLoadNextFeedPage(bool force)
        {
            // && binds tighter than ||, so force returns true even while loading or after
            // everything is loaded. Without force, a previously failed load is only retried when
            // the network is available.
            if (!allFeedItemsLoaded
                && !IsFeedLoading
                && feedLoader != null
                && !IsLoading
                && (!FeedLoadingFailed || UiOperations.NetworkAvailable)
                || force)
            {
                return true;
            }
            return false;
        }

        public void LoadNextFeedPage(bool force = false)
        {
            if (CheckForLoadNextFeedPage(force))
            {
                // Marked as loading before Execute, so a second call cannot start an overlapping
                // page request.
                IsFeedLoading = true;
                UiOperations.FeedLoadingStarted(MainPageFeeds.None);
                feedLoader.Execute(this, PhotosReturnedNext, CacheAndCallbackBehaviour.CallWhenDifferent);
            }
        }

        private void PhotosReturnedNext(ItemListResponse response, Exception e)
        {
            PhotosReturnedAction(response, false);
        }

        private void PhotosReturnedAction(ItemListResponse response, bool clearFeed = false )
        {
            if (UiOperations == null)
            {
                return;
            }
            UiOperations.FeedLoadingFinished(MainPageFeeds.None);
            // Results are used only when no refresh is queued; otherwise this response belongs to
            // a feed that is about to be replaced.
            if (response != null && response.IsValid && actionAfterMediaRefresh == null)
            {
                FeedLoadingFailed = false;
                UiOperations.InvokeActionOnUiThread(
                    () =>
                    {
                        if (clearFeed)
                        {
                            FeedItems.Clear();
                        }
                        // An empty page ends loading here and sets NoPosts; for a first page, the
                        // feed cleared above stays empty.
                        if (response.Items.Count == 0)
                        {
                            IsFeedLoading = false;
                            NoPosts = true;
                        }
                        else
                        {
                            MapPhotos(response);
                            // Scroll to First Item
                            if (clearFeed && ScrollToFirstItem != null)
                            {
                                ScrollToFirstItem(this, EventArgs.Empty);
                            }
                        }
                    });
            }
            else if (actionAfterMediaRefresh == null)
            {
                FeedLoadingFailed = true;
            }

            bool refreshStarted = false;
            while (actionAfterMediaRefresh != null)
            {
                var actionForNextPage = actionAfterMediaRefresh;
                // The field is cleared before the action runs, so a refresh queued by that action
                // is picked up by the next loop pass.
                actionAfterMediaRefresh = null;
                actionForNextPage();
                refreshStarted = true;
            }
            
            // Left set when a refresh started above, so the feed stays loading until its own
            // response arrives.
            if (!refreshStarted)
            {
                IsFeedLoading = false;
            }
        }

        public UserLikedViewModel(IRalrazoModel apiModel)
            : base()
        {
            this.apiModel = apiModel;
            IsFeedLoading = false;
            ClearFeed();
            feedLoader = null;
            RetryCommand = new DelegateCommand(RetryAction);
        }

        private void RetryAction(object obj)
        {
            Initialize();
        }

        public void Initialize()
        {
            InitialLoad = true;
            Navigating = false;
            // This query is deactivated and replaced again inside UpdateMedia.
            feedLoader = apiModel.GetUserLiked(null);
            UpdateMedia();
        }

        private void UpdateMedia()
        {
            Action getMediaAction = () =>
                                        {
                                            ClearFeed();
                                            if (feedLoader != null)
                                            {
                                                feedLoader.Deactivate();
                                            }
                                            feedLoader = apiModel.GetUserLiked(null);
                                            UiOperations.FeedLoadingStarted(MainPageFeeds.None);
                                            feedLoader.Execute(this, PhotosReturned, CacheAndCallbackBehaviour.CallWhenDifferent);
                                        };
            // When not loading, the refresh runs now on the UI thread. When loading, only the
            // latest refresh is kept, and any earlier queued one is overwritten.
            if (!IsFeedLoading)
            {
                IsFeedLoading = true;
                UiOperations.InvokeActionOnUiThread(getMediaAction);
            }
            else
            {
                actionAfterMediaRefresh = getMediaAction;
            }
        }

        private void MapPhotos(ItemListResponse response)
        {
            if (response == null || !response.IsValid)
            {
                return;
            }

            // Locks the current collection instance; ClearFeed replaces that instance rather than
            // clearing it.
            lock (FeedItems)
            {
                foreach (var item in response.Items)
                {
                    FeedItemViewModel feedItemViewModel = new FeedItemViewModel(apiModel, item, false);
                    // An existing group whose first item has this media id is reused, so a media
                    // item returned twice replaces its entry instead of appearing twice.
                    FeedItemGroup<FeedItemViewModel> feedItemGroup = FeedItems.FirstOrDefault(i =>
                                                                   {
                                                                       var firstFeedItem = i.FirstOrDefault();
                                                                       return firstFeedItem != null &&
                                                                              String.CompareOrdinal(item.Id, firstFeedItem.MediaId) == 0;
                                                                   });
                    if (feedItemGroup != null)
                    {
                        feedItemGroup.Clear();
                        feedItemGroup.Add(feedItemViewModel);
                    }
                    else
                    {
                        feedItemGroup = new FeedItemGroup<FeedItemViewModel>(feedItemViewModel.MediaId);
                        feedItemGroup.Add(feedItemViewModel);
                        FeedItems.Add(feedItemGroup);
                    }
                }
                // False here stops CheckForLoadNextFeedPage from loading more unless forced.
                allFeedItemsLoaded = !response.MoreAvailable;
            }
        }

        private void ClearFeed()
        {
            UiOperations.InvokeActionOnUiThread(() =>
            {
                // A new collection is assigned through SetProperty, so bindings pick up the empty
                // feed.
                FeedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>();
            });
        }

        public bool AllFeedItemsLoaded
        {
            get { return allFeedItemsLoaded; }
        }
    }
}
