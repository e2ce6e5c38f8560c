using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralrazo.NewCore;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.Controls
{
    /// <summary>
    /// The picture of one feed item (its FeedItemViewModel is the DataContext), with the people
    /// tagged in it and, for a video, a place where the shared player shows it.
    /// </summary>
    public partial class FeedImageControl : UserControl
    {
        public enum PlayerState
        {
            Initial,
            Playing
        }

        /// <summary>
        /// The app's one video player: a control borrows it to play (MediaElementWrapper.Initialize
        /// takes it from the control that had it) and gives it back with RemoveMediaElement.
        /// </summary>
        private static MediaElementWrapper player;

        public FeedImageControl()
        {
            InitializeComponent();
        }

        public PlayerState FeedPlayerState { get; set; }

        /// <summary>
        /// A video item with a video address to play.
        /// </summary>
        public bool IsVideo
        {
            get
            {
                return this.Item != null && this.Item.Item.GetFeedItemType() == FeedItemType.Video && !string.IsNullOrEmpty(this.VideoUrl);
            }
        }

        /// <summary>
        /// The large video when there is one, else the small one.
        /// </summary>
        public string VideoUrl
        {
            get
            {
                if (this.Item == null)
                {
                    return null;
                }

                return !string.IsNullOrEmpty(this.Item.LargeVideo) ? this.Item.LargeVideo : this.Item.SmallVideo;
            }
        }

        private FeedItemViewModel Item
        {
            get { return this.DataContext as FeedItemViewModel; }
        }

        private static MediaElementWrapper Player
        {
            get { return player ?? (player = new MediaElementWrapper()); }
        }

        /// <summary>
        /// Plays this item's video in the shared player, taking the player from whichever item had
        /// it. The picture stays until frames play (MediaElementWrapper swaps them).
        /// </summary>
        public void HandleAutoPlay()
        {
            if (!this.IsVideo)
            {
                return;
            }

            if (Player.FeedImageControl != this)
            {
                Player.Initialize(this);
            }

            this.LoadingIndicator.Visibility = Visibility.Visible;
            this.FeedPlayerState = PlayerState.Playing;
            Player.Play();
        }

        /// <summary>
        /// Gives the shared player back if this control has it; the picture shows again.
        /// </summary>
        public void RemoveMediaElement()
        {
            if (player != null)
            {
                player.Remove(this);
            }

            this.UpdateVideoButton();
        }

        public void HideUserTags()
        {
            this.UserTagsContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The video is over; the next autoplay check plays it again.
        /// </summary>
        public void MediaEnded()
        {
            this.FeedPlayerState = PlayerState.Initial;
            this.UpdateVideoButton();
        }

        /// <summary>
        /// The video mark shows on a video item whenever its video is not playing.
        /// </summary>
        public void UpdateVideoButton()
        {
            bool playing = player != null && player.FeedImageControl == this
                && player.MediaElement.CurrentState == MediaElementState.Playing;
            this.VideoIcon.Visibility = this.IsVideo && !playing ? Visibility.Visible : Visibility.Collapsed;
        }

        public void HideLoading()
        {
            this.LoadingIndicator.Visibility = Visibility.Collapsed;
        }

        private void FeedImageControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateVideoButton();
        }

        private void FeedItemImage_OnImageDone(object sender, RoutedEventArgs e)
        {
            this.HideLoading();
        }

        /// <summary>
        /// A tap on a picture shows or hides the people tagged in it. A tap on a video turns the
        /// sound on or off while it plays, and plays it otherwise.
        /// </summary>
        private void FeedImageControl_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (!this.IsVideo)
            {
                this.UserTagsContainer.Visibility = this.UserTagsContainer.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                return;
            }

            if (this.FeedPlayerState != PlayerState.Playing || Player.FeedImageControl != this)
            {
                this.HandleAutoPlay();
                return;
            }

            if (Player.MediaElement.IsMuted)
            {
                Player.UserUnmuted = true;
                Player.UnMute();
            }
            else
            {
                Player.UserUnmuted = false;
                Player.Mute();
            }
        }

        /// <summary>
        /// The tag's button carries the tagged user's name; the item opens that profile.
        /// </summary>
        private void UserTag_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && this.Item != null)
            {
                this.Item.TaggedUserPressedCommand.Execute(button.Tag as string);
            }
        }
    }
}
