/*
 * Page showing a profile feed that hands almost all of its work to ProfileFeedControl. The first
 * navigation to the page initializes the control with the page, the navigation parameter and a
 * loaded-event handler, while later navigations only ask it to check for a refresh. Leaving the
 * page releases the control's media elements, and back navigation also unsubscribes the handler.
 * Refresh and feed-loading callbacks go straight to the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Ralrazo.NewCore;
using Newtonsoft.Json;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using Ralrazo.Common;
using Ralrazo.NewCore.Interfaces;

using Ralrazo.Controls;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    public partial class ProfilePage : RalrazoPage
    {
        public ProfilePage() : base(true)
        {
            this.InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, Object param)
        {
            // IsInitialized keeps Initialize to a single call while the page instance lives, so
            // returning to the page reuses the loaded feed.
            if (!ProfileFeedControl.IsInitialized)
            {
                ProfileFeedControl.Initialize(this, param, ViewModel_ProfileLoadedEvent);
                // Opacity 0 hides the progress bar but it still takes its layout space.
                MainProgressBar.Opacity = 0;
            }
            else
            {
                ProfileFeedControl.CheckRefresh();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Only back navigation drops the subscription, since a page left forward can still be
            // returned to and needs its handler then.
            if (e.NavigationMode == NavigationMode.Back)
            {
                ProfileFeedControl.RemoveEvent(ViewModel_ProfileLoadedEvent);
            }

            // Release MediaElements
            ProfileFeedControl.RemoveAllMediaElements();
        }

        protected override void RefreshPage()
        {
            ProfileFeedControl.RefreshFeed();
        }

        /// <summary>
        /// A method-group delegate to this handler compares equal to the one given to Initialize,
        /// so RemoveEvent can match it.
        /// </summary>
        private void ViewModel_ProfileLoadedEvent(object sender, ProfileViewModel.ProfileLoadedEventArgs e)
        {
        }

        #region [FeedLoadingManager actions]

        public override void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.Profile)
        {
            // The feed argument is ignored here and in FeedLoadingFinished, so every feed notifies
            // this control's display manager.
            ProfileFeedControl.FeedItemDisplayManager.FeedLoadingStarted();
        }

        public override void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.Profile)
        {
            ProfileFeedControl.FeedItemDisplayManager.FeedLoadingFinished();
        }

        #endregion
    }
}
