/*
 * Hosts two feeds in one control: a news list bound to a NewsViewModel and a separate following
 * feed, with two tab buttons that swap which one is visible and recolour their text and
 * underlines. Initialize creates the view model once and stores it as the DataContext; OnLoading
 * runs Initialize and then RefreshFeed on the first call only. RefreshFeed and the tab handlers
 * treat the news list's visibility as the record of which feed is active. The tap handlers
 * navigate with the tapped element's Tag as the parameter through the view model's UiOperations,
 * so they depend on Initialize having already run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Ralrazo.Helpers;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;

using Ralrazo.NewCore.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using NewsViewModel = Ralrazo.NewCore.NewsViewModel;

namespace Ralrazo.Controls
{
    public partial class NewsNativeFeedControl : RalrazoFeedControl
    {
        
        
        /// <summary>
        /// Brush for the active tab's button text and underline, read from application resources in
        /// the constructor; it is null if the resource is missing or is not a SolidColorBrush.
        /// </summary>
        private Brush _ralrazoBlue;

        
        /// <summary>
        /// Brush for the inactive tab, loaded the same way as _ralrazoBlue.
        /// </summary>
        private Brush _ralrazoHintGrey;

        
        /// <summary>
        /// Backed by DataContext, so the getter returns null before Initialize or when DataContext
        /// holds another type.
        /// </summary>
        private NewsViewModel ViewModel
        {
            get { return DataContext as NewsViewModel; }
            set { DataContext = value; }
        }

       
        public NewsNativeFeedControl()
        {
            InitializeComponent();

            _ralrazoBlue = Application.Current.Resources["RalrazoBlueSolidColorBrush"] as SolidColorBrush;
            _ralrazoHintGrey = Application.Current.Resources["RalrazoHintGreyBrush"] as SolidColorBrush;
        }

        /// <summary>
        /// The IsInitialized guard keeps the first view model on repeated calls; feedType is not
        /// read in this body.
        /// </summary>
        public void Initialize(IUiOperations operations, NewsFeedType feedType)
        {
            if (!IsInitialized)
            {
                var localStorage = new LocalStorageHelper();
                ViewModel = new NewsViewModel(operations, App.ApiModel, localStorage);

                IsInitialized = true;
            }
        }
        
        
        /// <summary>
        /// Because Initialize sets IsInitialized, only the first call initializes and refreshes,
        /// and later calls do nothing.
        /// </summary>
        public void OnLoading(IUiOperations uiOperations, NewsFeedType newsFeedType)
        {
            if (!IsInitialized)
            {
                Initialize(uiOperations, newsFeedType);
                RefreshFeed();
            }
        }
        
        
        public void RefreshFeed()
        {
            // When the news list is collapsed the following tab is active, so its feed is
            // refreshed instead.
            if (NewsFeedList.Visibility == Visibility.Visible)
            {
                if (ViewModel != null)
                {
                    ViewModel.RefreshFeed(true);
                }
            }
            else
            {
                FollowingFeed.Refresh();
            }
        }

        public void ScrollToTop()
        {
            if (IsInitialized && ViewModel != null)
            {
                if (ViewModel.NewsFeedItems != null && ViewModel.NewsFeedItems.Count > 0)
                {
                    // ItemsSource is checked separately because it may not hold the same items as
                    // ViewModel.NewsFeedItems, and ScrollTo is given only an item that is in the
                    // list.
                    var newsFeedListSource = NewsFeedList.ItemsSource;
                    var firstIndex = ViewModel.NewsFeedItems.FirstOrDefault();
                    if (newsFeedListSource != null && firstIndex != null && newsFeedListSource.Contains(firstIndex))
                    {
                        NewsFeedList.ScrollTo(firstIndex);
                    }
                    else
                    {
                        Logger.Info("the newFeedListSource was null, or the first item was null, or the item was not in the source list. CRASH PREVENTED");
                    }
                }
            }
        }

        private void ProfileImage_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source != null)
            {
                // The Tag string becomes the navigation parameter and is null when Tag is not a
                // string.
                var code = source.Tag as string;
                var navUri = NavigationUtility.GetNavigationUri("/views/profilepage.xaml");
                ViewModel.UiOperations.NavigateTo(navUri, code);
            }
        }

        private void MediaImage_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source != null)
            {
                var code = source.Tag as string;
                var navUri = NavigationUtility.GetNavigationUri("/views/photopage.xaml");
                ViewModel.UiOperations.NavigateTo(navUri, code);
            }
        }

        private void YouButton_Click(object sender, RoutedEventArgs e)
        {
            // Tapping the tab that is already active returns early, leaving visibility and colours
            // as they are.
            if (NewsFeedList.Visibility == Visibility.Visible)
            {
                return;
            }
            NewsFeedList.Visibility = Visibility.Visible;
            FollowingFeed.Visibility = Visibility.Collapsed;
            SetYouButtonColor(true);
            SetFollowingButtonColor(false);
        }

        private void FollowingButton_Click(object sender, RoutedEventArgs e)
        {
            if (FollowingFeed.Visibility == Visibility.Visible)
            {
                return;
            }
            FollowingFeed.Visibility = Visibility.Visible;
            // The following feed is initialized lazily on the first switch to it, sharing the news
            // view model's UiOperations.
            if (!FollowingFeed.IsInitialized)
            {
                FollowingFeed.Initialize(ViewModel.UiOperations);
            }
            NewsFeedList.Visibility = Visibility.Collapsed;
            SetFollowingButtonColor(true);
            SetYouButtonColor(false);
        }

        /// <summary>
        /// true paints this tab's text and underline blue, false paints them grey; callers always
        /// set the other tab to the opposite state.
        /// </summary>
        private void SetFollowingButtonColor(bool focused)
        {
            if (focused)
            {
                FollowingButton.Foreground = _ralrazoBlue;
                FollowingUnderline.BorderBrush = _ralrazoBlue;
            }
            else
            {
                FollowingButton.Foreground = _ralrazoHintGrey;
                FollowingUnderline.BorderBrush = _ralrazoHintGrey;

            }
        }        
        private void SetYouButtonColor(bool focused)
        {
            if (focused)
            {
                YouButton.Foreground = _ralrazoBlue;
                NewsUnderline.BorderBrush = _ralrazoBlue;
            }
            else
            {
                YouButton.Foreground = _ralrazoHintGrey;
                NewsUnderline.BorderBrush = _ralrazoHintGrey;
            }
        }
    }
}
