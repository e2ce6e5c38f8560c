namespace Ralrazo.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.ViewModels;

    /// <summary>
    /// One post: its owner, photo or video, caption, likes and comments link.
    /// </summary>
    public partial class FeedItemPresenter : UserControl, IFeedItemPresenter
    {
        public FeedItemPresenter()
        {
            this.InitializeComponent();
        }

        public bool IsVideo
        {
            get { return this.FeedImage.IsVideo; }
        }

        public void HandleAutoPlay()
        {
            this.FeedImage.HandleAutoPlay();
        }

        public void RemoveMediaElement()
        {
            this.FeedImage.RemoveMediaElement();
        }

        public void UpdateTagUi()
        {
            this.FeedImage.HideUserTags();
        }

        private void FeedImage_OnDoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A double tap on the photo only likes; it never unlikes.
            FeedItemViewModel item = this.DataContext as FeedItemViewModel;
            if (item != null && !item.Liked)
            {
                item.LikeToggleCommand.Execute(new KeyValuePair<bool, bool>(true, true));
            }
        }

        private void LikeButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The command takes the new liked state and whether it came from a double tap.
            FeedItemViewModel item = this.DataContext as FeedItemViewModel;
            if (item != null)
            {
                item.LikeToggleCommand.Execute(new KeyValuePair<bool, bool>(!item.Liked, false));
            }
        }
    }
}
