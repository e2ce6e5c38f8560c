namespace Ralrazo.Controls
{
    using System;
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

        private FeedItemViewModel Item
        {
            get { return this.DataContext as FeedItemViewModel; }
        }

        /// <summary>
        /// A name in the likers or the comments: that user's profile (by user, else by name).
        /// </summary>
        private void Presenter_OnDisplayUserSelected(object sender, DisplayUserSelectedEventArgs e)
        {
            if (this.Item != null && (e.User != null || !string.IsNullOrEmpty(e.Username)))
            {
                this.Item.UserNameCommand.Execute(e.User != null ? (object)e.User : e.Username);
            }
        }

        /// <summary>
        /// The comments presenter sends the tag (without its #) as the sender.
        /// </summary>
        private void CommentsPresenter_OnHashtagSelected(object sender, EventArgs e)
        {
            if (this.Item != null)
            {
                this.Item.HashtagCommand.Execute(sender as string);
            }
        }

        private void CommentsPresenter_OnViewAllCommentsSelected(object sender, EventArgs e)
        {
            if (this.Item != null)
            {
                this.Item.CommentsCommand.Execute(null);
            }
        }

        private void LikersPresenter_OnLikersLinkSelected(object sender, EventArgs e)
        {
            if (this.Item != null)
            {
                this.Item.LikersLinkCommand.Execute(null);
            }
        }

        private void TagOptionsButton_OnClick(object sender, RoutedEventArgs e)
        {
            FeedItemViewModel item = this.DataContext as FeedItemViewModel;
            if (item != null)
            {
                item.PhotoOptionsCommand.Execute(this);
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
