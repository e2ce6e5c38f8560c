/*
 * Shows the user's liked photos in PhotoGrid, with paging and loading indicators handled by a
 * FeedItemDisplayManager built in the constructor. A UserLikedViewModel is created and initialised
 * only when none exists, so a resumed page keeps its data. The page listens for the view model's
 * ScrollToFirstItem event while it is shown and stops listening when navigated away from.
 */
using System;
using System.Linq;
using System.Windows.Navigation;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Microsoft.Phone.Controls;
using Ralrazo.NewCore;

namespace Ralrazo.Views
{
    public partial class UserLikedPage : RalrazoPage
    {
        /// <summary>
        /// Set in the constructor, so it is never null when loading starts or finishes.
        /// </summary>
        private readonly FeedItemDisplayManager feedItemDisplayManager;

        public UserLikedPage()
            : base(true)
        {
            InitializeComponent();
            feedItemDisplayManager = new FeedItemDisplayManager(PhotoGrid);
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Initialize if viewmodel not already available (as from page resume)

            if (ViewModel == null)
            {
                ViewModel = new UserLikedViewModel(App.ApiModel);
                ((UserLikedViewModel)ViewModel).Initialize();
            }

            var vm = ViewModel as UserLikedViewModel;
            if (vm != null) 
                vm.ScrollToFirstItem += ScrollToFirstItem;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            var vm = ViewModel as UserLikedViewModel;
            if (vm != null) 
                vm.ScrollToFirstItem -= ScrollToFirstItem;
        }

        private void ScrollToFirstItem(object sender, EventArgs e)
        {
            var vm = ViewModel as UserLikedViewModel;
            // The Count check keeps First from throwing on an empty feed.
            if (vm != null && vm.FeedItems.Count > 0)
                PhotoGrid.ScrollTo(vm.FeedItems.First());
        }

        private void PhotoGrid_ItemRealized(object sender, ItemRealizationEventArgs e)
        {
            if (feedItemDisplayManager != null)
                feedItemDisplayManager.PaginationCheckAndLoad(PhotoGrid, ((UserLikedViewModel)ViewModel).AllFeedItemsLoaded, e, 5, ((UserLikedViewModel)ViewModel).LoadNextFeedPage);
        }

        protected override void RefreshPage()
        {
            var vm = ViewModel as UserLikedViewModel;
            if (vm != null)
                vm.RetryCommand.Execute(null);
        }

        public override void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.Me)
        {
            feedItemDisplayManager.FeedLoadingStarted();
        }

        public override void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.Me)
        {
            feedItemDisplayManager.FeedLoadingFinished();
        }

    }
}
