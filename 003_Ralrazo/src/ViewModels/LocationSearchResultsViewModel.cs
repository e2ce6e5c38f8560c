/*
 * Shows the media feed for one location code as a list of single-photo groups, and tracks whether
 * the location has real coordinates. Initialise or RefreshFeed clears the list, deactivates any
 * previous query, creates a new location-feed query and runs it on a worker task. Each response
 * comes back to MapPhotos, which appends unseen items on the UI thread and records whether more
 * pages exist. LoadNextFeedPage runs the same query again for the next page, and the PhotoDeleted
 * event of each created item removes the matching groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ralrazo.NewCore;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    internal class LocationSearchResultsViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        /// <summary>
        /// The active feed query. Every refresh replaces it and paging reuses it, so
        /// LoadNextFeedPage does nothing until a refresh has created one.
        /// </summary>
        private IQuery<ItemListResponse> locationMediaLoader;

        private bool allFeedItemsLoaded;
        public bool HasLocation
        {
            get
            {
                return this.hasLocation;
            }
            set
            {
                this.SetProperty<bool>(ref this.hasLocation, value, "HasLocation");
            }
        }
        
        private string locationCode;

        private bool hasLocation;
        public bool AllFeedItemsLoaded
        {
            get
            {
                return this.allFeedItemsLoaded;
            }

            set
            {
                this.SetProperty<bool>(ref this.allFeedItemsLoaded, value, "AllFeedItemsLoaded");
            }
        }

        private ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems;


        public ObservableCollection<FeedItemGroup<FeedItemViewModel>> FeedItems
        {
            get
            {
                return feedItems;
            }

            internal set
            {
                this.SetProperty<ObservableCollection<FeedItemGroup<FeedItemViewModel>>>(ref this.feedItems, value, "FeedItems");
            }
        }

        private bool isGridViewShowing = true;
        public bool IsGridViewShowing
        {
            get
            {
                return this.isGridViewShowing;
            }

            set
            {
                this.SetProperty<bool>(ref this.isGridViewShowing, value, "IsGridViewShowing");
            }
        }

        public LocationSearchResultsViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, string locationCode)
        {
            this.apiModel = apiModel;
            this.locationCode = locationCode;
            this.RetryCommand = new DelegateCommand(RetryAction);
        }

        public void Initialise(Location location)
        {
            this.RefreshFeed();
            // A coordinate counts as set when its magnitude exceeds 0.00001, so (0, 0) gives false
            // while latitude 51.5 with longitude 0 gives true.
            this.HasLocation = Math.Abs(location.Latitude) > 0.00001 || Math.Abs(location.Longitude) > 0.00001;
        }

        private void RetryAction(object obj)
        {
            this.RefreshFeed();
        }

        public void RefreshFeed()
        {            
            // Without UI operations nothing can be dispatched or reported, so the refresh is
            // skipped entirely.
            if (this.UiOperations == null)
            {
                return;
            }

            this.ClearFeed();
            // The previous query is deactivated before a new one replaces it.
            if (locationMediaLoader != null)
            {
                this.locationMediaLoader.Deactivate();
            }

            this.locationMediaLoader = this.apiModel.GetLocationFeed(this.locationCode);
            this.UiOperations.FeedLoadingStarted(MainPageFeeds.Photos);
            // Execute runs off the UI thread, and its callback MapPhotos moves list changes back
            // onto the UI thread itself.
            Task.Run(() => this.locationMediaLoader.Execute(this, this.MapPhotos, CacheAndCallbackBehaviour.RefreshIfNeededAndIgnoreCallbackIfExpired));            
        }

        private void ClearFeed()
        {
            this.UiOperations.InvokeActionOnUiThread(() => this.FeedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>());
        }
        public void LoadNextFeedPage(bool force = false)
        {
            if (this.UiOperations == null)
            {
                return;
            }

            // Unless forced, paging stops when the last page has been reached, a load is running,
            // no query exists yet, or the previous load failed while the network is down.
            if (!force && (this.AllFeedItemsLoaded || this.IsLoading || this.locationMediaLoader == null || (this.FeedLoadingFailed && !this.UiOperations.NetworkAvailable)))
            {
                return;
            }

            this.UiOperations.FeedLoadingStarted(MainPageFeeds.Photos);

            Task.Run(() => this.locationMediaLoader.Execute(this, this.MapPhotos, CacheAndCallbackBehaviour.RefreshIfNeededAndIgnoreCallbackIfExpired));
        }

        public void RemoveDeletedPhotos()
        {
            base.RemoveDeletedPhotos(this.FeedItems);
        }

        private void MapPhotos(ItemListResponse response, Exception e)
        {
            if (this.UiOperations == null)
            {
                return;
            }

            // Loading is marked finished before the response is checked, so the indicator also
            // clears on failure.
            this.UiOperations.FeedLoadingFinished(MainPageFeeds.Photos);
            if (e != null || response == null || !response.IsValid)
            {
                Ralrazo.NewCore.Logging.Logger.Error("Server error not handled");
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ServerErrorMessage);
            }
            else
            {
                this.UiOperations.InvokeActionOnUiThread(() =>
                {
                    foreach (FeedItem item in response.Items)
                    {
                        // Items already in the list are skipped, matched by the Id of each group's
                        // first item, so a repeated page adds nothing twice.
                        if (this.feedItems.Any(i => i.FirstItem.Item.Id.Equals(item.Id)))
                        {
                            continue;
                        }

                        FeedItemViewModel photo = new FeedItemViewModel(this.apiModel, item);
                        // This subscription lets a deletion raised by any photo remove its group
                        // from this list.
                        photo.PhotoDeleted += this.PhotoDeleted;
                        FeedItemGroup<FeedItemViewModel> newGroup = new FeedItemGroup<FeedItemViewModel>(photo.MediaId) { photo };
                        this.feedItems.Add(newGroup);
                    }

                    // When the latest page reports MoreAvailable as false, the feed is marked
                    // complete and further paging stops.
                    this.AllFeedItemsLoaded = !response.MoreAvailable;
                });
            }
        }

        private void PhotoDeleted(object sender, EventArgs e)
        {
            if (sender is FeedItemViewModel)
            {
                // Matching groups are gathered first and removed afterwards, because removing from
                // FeedItems while enumerating it would throw.
                List<FeedItemGroup<FeedItemViewModel>> deletedItems = new List<FeedItemGroup<FeedItemViewModel>>();
                foreach (FeedItemGroup<FeedItemViewModel> group in this.FeedItems)
                {
                    foreach (FeedItemViewModel photo in group)
                    {
                        if (photo.MediaId == ((FeedItemViewModel)sender).MediaId)
                        {
                            deletedItems.Add(group);
                        }
                    }
                }

                foreach (FeedItemGroup<FeedItemViewModel> item in deletedItems)
                {
                    this.UiOperations.InvokeActionOnUiThread(() => this.FeedItems.Remove(item));
                }
            }
        }
        public void UpdateComments()
        {
            // Only the first item of each group is refreshed; the groups built here hold one photo
            // each.
            foreach (FeedItemGroup<FeedItemViewModel> group in this.feedItems)
            {
                group.FirstItem.SetComments();
            }
        }
    }
}
