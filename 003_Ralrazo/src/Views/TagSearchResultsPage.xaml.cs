/*
 * Shows the photos for one hashtag in PhotoGrid and lets the user switch it between a grid of
 * cells and a grouped list. On navigation the page either keeps an existing TagPhotosViewModel and
 * only resets its comments, or reads the tag and count from a dictionary or string parameter and
 * builds a new view model. A single FeedItemDisplayManager receives the grid's realization, layout
 * and scrolling events and triggers paging through the view model. Each layout switch raises the
 * view model's running-operation count, and the grid's next SizeChanged lowers it again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Controls;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Controls;

namespace Ralrazo.Views
{
    public partial class TagSearchResultsPage : RalrazoPage, IFeedItemDisplayManager
    {
        private string hashtag;
        private int hashTagCount;
        /// <summary>
        /// Starts true, so SetupGridView returns at once until SetupListView has run.
        /// </summary>
        private bool isGridViewShowing = true;
        private FeedItemDisplayManager feedItemDisplayManager;

        public TagSearchResultsPage()
            : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Returning to a page that already has a TagPhotosViewModel ignores the parameter, so
            // the tag cannot change here.
            var tagPhotosViewModel = ViewModel as TagPhotosViewModel;
            if (tagPhotosViewModel != null)
            {
                ((TagPhotosViewModel)ViewModel).ResetComments();
            }
            else
            {
                // A string parameter leaves count at "-1", giving a tag count of -1.
                var count = "-1";
                var tag = string.Empty;

                var paramsDict = param as Dictionary<string, string>;
                if (paramsDict != null)
                {
                    // TryGetValue writes null when the key is absent, so a dictionary without
                    // TagCount gives Convert.ToInt32(null) = 0, and one without Tag leaves tag
                    // null.
                    paramsDict.TryGetValue("TagCount", out count);
                    paramsDict.TryGetValue("Tag", out tag);
                }
                else
                {
                    var paramString = param as string;

                    if (paramString != null)
                        tag = paramString;
                }

                // A count that is not an integer string throws FormatException here.
                hashTagCount = Convert.ToInt32(count);
                hashtag = tag;
                // A null tag leaves the title as it was, but the null tag is still passed to the
                // view model below.
                if (hashtag != null)
                    PageTitleTextBlock.Title = "#" + hashtag.ToUpper();

                // Created once per page instance and reused on later navigations.
                if (feedItemDisplayManager == null)
                    feedItemDisplayManager = new FeedItemDisplayManager(PhotoGrid);

                ViewModel = new TagPhotosViewModel(this, App.ApiModel, tag, hashTagCount);

                ((TagPhotosViewModel)ViewModel).Initialise();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Removes media elements on leaving so the feed's media does not outlive the page.
            if (feedItemDisplayManager != null)
                feedItemDisplayManager.RemoveAllMediaElements();
        }

        private void SetupGridView()
        {
            if (isGridViewShowing)
                return;

            isGridViewShowing = true;

            // Paired with the decrement in HideProgressBar.
            ViewModel.IncrementRunningOperationCount();
            // Subscribed before the layout changes are queued through BeginInvoke, so a resize
            // they cause is caught.
            PhotoGrid.SizeChanged += HideProgressBar;

            this.Dispatcher.BeginInvoke(() =>
            {
                PhotoGrid.LayoutMode = LongListSelectorLayoutMode.Grid;
                PhotoGrid.GridCellSize = new Size(160, 160);
                PhotoGrid.ItemTemplate = Application.Current.Resources["FeedItemGridTemplateOuterBox"] as DataTemplate;
                PhotoGrid.IsGroupingEnabled = false;
                PhotoGrid.GroupHeaderTemplate = null;
                // HideProgressBar sets this margin back to 0 when SizeChanged fires.
                PhotoGrid.Margin = new Thickness(0, 0, 0, 1);
            });
        }

        private void SetupListView()
        {
            if (!isGridViewShowing)
                return;

            isGridViewShowing = false;

            ViewModel.IncrementRunningOperationCount();
            PhotoGrid.SizeChanged += HideProgressBar;

            this.Dispatcher.BeginInvoke(() =>
            {
                PhotoGrid.LayoutMode = LongListSelectorLayoutMode.List;
                // Size.Empty clears the 160x160 cell size that grid mode set.
                PhotoGrid.GridCellSize = Size.Empty;
                PhotoGrid.IsGroupingEnabled = true;
                PhotoGrid.GroupHeaderTemplate = Application.Current.Resources["FeedItemLongListSelectorHeaderTemplate"] as DataTemplate;
                PhotoGrid.ItemTemplate = Application.Current.Resources["FeedItemLongListSelectorItemTemplate"] as DataTemplate;
                PhotoGrid.Margin = new Thickness(0, 0, 0, 1);
            });
        }

        /// <summary>
        /// Unsubscribes itself so each layout switch decrements the count once.
        /// </summary>
        private void HideProgressBar(object sender, EventArgs e)
        {
            PhotoGrid.SizeChanged -= HideProgressBar;
            PhotoGrid.Margin = new Thickness(0);
            ViewModel.DecrementRunningOperationCount();
        }

        private void Gridview_OnChecked(object sender, EventArgs eventArgs)
        {
            SetupGridView();
        }

        private void Listview_OnChecked(object sender, EventArgs eventArgs)
        {
            SetupListView();
        }

        protected override void RefreshPage()
        {
            var tagSearchVm = ViewModel as TagPhotosViewModel;
            if (tagSearchVm != null)
                tagSearchVm.RetryCommand.Execute(null);
        }

        public void FeedList_LayoutUpdated(object sender, EventArgs e)
        {
            if (feedItemDisplayManager != null)
                feedItemDisplayManager.FeedList_LayoutUpdated(PhotoGrid, e);
        }

        public void FeedList_ItemRealized(object sender, ItemRealizationEventArgs e)
        {
            if (feedItemDisplayManager == null)
                return;

            // Passes a threshold of 5 with the view model's load-finished flag and next-page
            // loader, so the manager decides from the realized item when to fetch more.
            feedItemDisplayManager.PaginationCheckAndLoad(PhotoGrid, ((TagPhotosViewModel) ViewModel).AllFeedItemsLoaded, e, 5, ((TagPhotosViewModel) ViewModel).LoadNextFeedPage);
            feedItemDisplayManager.FeedList_ItemRealized(sender, e);
        }

        public override void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.Me)
        {
            // Has no null check: the manager must already exist, which OnPageNavigated ensures on
            // the path that creates the view model.
            feedItemDisplayManager.FeedLoadingStarted();
        }

        public override void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.Me) 
        {
            feedItemDisplayManager.FeedLoadingFinished();
        }

        public void FeedList_ItemUnrealized(object sender, ItemRealizationEventArgs e)
        {
            if (feedItemDisplayManager != null)
                feedItemDisplayManager.FeedList_ItemUnrealized(sender, e);
        }

        public void RemoveAllMediaElements()
        {
            if (feedItemDisplayManager != null)
                feedItemDisplayManager.RemoveAllMediaElements();
        }

        private void FeedList_ManipulationStateChanged(object sender, EventArgs e)
        {
            // Forwards only once scrolling has come to rest.
            if ((sender as LongListSelector).ManipulationState == System.Windows.Controls.Primitives.ManipulationState.Idle)
                feedItemDisplayManager.FeedList_ManipulationStateChanged(PhotoGrid, e);
        }
    }
}
