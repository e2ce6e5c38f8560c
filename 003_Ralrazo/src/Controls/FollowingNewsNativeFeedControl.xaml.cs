/*
 * Hosts a following-news feed whose DataContext becomes a FollowingNewsViewModel on the first
 * Initialize call, which then loads the feed with RefreshFeed(false). Later Refresh calls reload
 * it with RefreshFeed(true), and tapping a photo passes that image's string Tag to the view
 * model's MediaCommand.
 */
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralrazo.Controls
{
    public partial class FollowingNewsNativeFeedControl : RalrazoFeedControl
    {
        public FollowingNewsNativeFeedControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Yields null when DataContext holds anything other than a FollowingNewsViewModel, so
        /// Refresh and Photo_Tap need Initialize to have run first.
        /// </summary>
        public FollowingNewsViewModel ViewModel
        {
            get
            {
                return DataContext as FollowingNewsViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        private void Photo_Tap(object sender, GestureEventArgs e)
        {
            var image = sender as Image;
            if (image == null)
              return;

            var item = (string)image.Tag;
            ViewModel.MediaCommand.Execute(item);
        }

        public void Initialize(IUiOperations operations)
        {
            if (ViewModel != null)
            {
                return;
            }

            IsInitialized = true;
            ViewModel = new Ralrazo.NewCore.ViewModels.FollowingNewsViewModel(operations, App.ApiModel);
            ViewModel.RefreshFeed(false);
        }

        public void Refresh()
        {
            ViewModel.RefreshFeed(true);
        }
    }
}
