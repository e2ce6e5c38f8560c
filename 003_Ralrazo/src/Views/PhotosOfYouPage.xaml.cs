/*
 * Shows a paged grid of photos a given user is tagged in. The first navigation builds the view
 * model for the User passed as the parameter and sets the header. For the current user, it also
 * adds an options menu entry and refreshes the visible photos on later returns. ScrollToFirstItem
 * is subscribed on each arrival and removed on departure, so it is attached once per visit.
 * FeedItemDisplayManager handles paging and the loading indicators.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Ralrazo.Common;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.ViewModels;
using Ralrazo.Utilities;

namespace Ralrazo.Views
{
    public partial class PhotosOfYouPage : RalrazoPage
    {
        /// <summary>
        /// Wraps PhotoGrid, so it is created after InitializeComponent has built the grid.
        /// </summary>
        private readonly FeedItemDisplayManager feedItemDisplayManager;

        public PhotosOfYouPage() : base(hasPhotoHeader: true)
        {
            InitializeComponent();

            this.feedItemDisplayManager = new FeedItemDisplayManager(this.PhotoGrid);
        }

        /// <summary>
        /// Refreshes the feed items or sets up the feed page context.
        /// </summary>
        /// <param name="e">The navigation event args.</param>
        /// <param name="param">The user whose photos are shown.</param>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel == null)
            {
                // A parameter that isn't a User leaves the page without a view model.
                User user = param as User;

                if (user != null)
                {
                    ViewModel = new PhotosOfYouViewModel(App.ApiModel);
                    (ViewModel as PhotosOfYouViewModel).Initialize(user.Key);

                    (ViewModel as PhotosOfYouViewModel).ScrollToFirstItem += ScrollToFirstItem;

                    User currentUser = App.ApiModel.GetCurrentUserInfo(false);
                    // Users are compared by Key to decide whether this is the current user's own
                    // page.
                    if (user.Key == currentUser.Key)
                    {
                        this.PageHeaderControl.Title = StringLibrary.Profile_Photos_Of_You;

                        ApplicationBarMenuItem optionsMenu = CreateApplicationBarMenuItem(StringLibrary.Photos_Of_You_Options);
                        optionsMenu.Click += this.options_Click;
                        // Inserting at index 0 puts the options entry first in the menu.
                        this.ApplicationBar.MenuItems.Insert(0, optionsMenu);
                    }
                    else
                    {
                        this.PageHeaderControl.Title = String.Format(StringLibrary.Profile_Photos_Of_User, user.Username);
                    }
                }
            }
            else
            {
                // in case pins have now been removed, we should update our UI to not show those photos anymore
                if (ViewModel is PhotosOfYouViewModel)
                {
                    (ViewModel as PhotosOfYouViewModel).ScrollToFirstItem += ScrollToFirstItem;

                    // check if we're in an optimistic pinned state from the photo page (and we haven't allowed pictures to be shown yet)
                    if ((ViewModel as PhotosOfYouViewModel).IsOwnPhotos())
                    {
                        (ViewModel as PhotosOfYouViewModel).UpdateVisiblePhotos();
                    }
                }
            }
        }

        private void options_Click(object sender, EventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/PhotosOfYouOptionsPage.xaml"), null);
        }

        /// <summary>
        /// Unregisters event handler at time of navigating away from page
        /// </summary>
        /// <param name="e">The navigation event args.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (ViewModel is PhotosOfYouViewModel)
            {
                (ViewModel as PhotosOfYouViewModel).ScrollToFirstItem -= ScrollToFirstItem;
            }
        }

        /// <summary>
        /// Scrolls to item if first one not fully visible.
        /// </summary>
        private void ScrollToFirstItem(object sender, EventArgs e)
        {
            // Guards against an empty feed before scrolling to the first item.
            if((ViewModel is PhotosOfYouViewModel) && (ViewModel as PhotosOfYouViewModel).FeedItems.Count > 0)
                PhotoGrid.ScrollTo((ViewModel as PhotosOfYouViewModel).FeedItems.First());
        }

        private void PhotoGrid_ItemRealized(object sender, ItemRealizationEventArgs e)
        {
            if (this.feedItemDisplayManager != null)
            {
                // Delegates paging: the manager receives the all-loaded flag, the realized item, a
                // threshold of 5 and LoadNextFeedPage as the loader.
                this.feedItemDisplayManager.PaginationCheckAndLoad(
                    this.PhotoGrid,
                    (ViewModel as PhotosOfYouViewModel).AllFeedItemsLoaded,
                    e,
                    5,
                    (ViewModel as PhotosOfYouViewModel).LoadNextFeedPage
                    );
            }
        }

        protected override void RefreshPage()
        {
            PhotosOfYouViewModel viewModel = ViewModel as PhotosOfYouViewModel;
            if (viewModel != null)
                viewModel.RetryCommand.Execute(null);
        }

        public override void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.All)
        {
            // The feed argument is ignored; loading state is forwarded to the display manager.
            this.feedItemDisplayManager.FeedLoadingStarted();
        }

        public override void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.All)
        {
            this.feedItemDisplayManager.FeedLoadingFinished();
        }
    }
}
