/*
 * Shares one media element among feed image controls. Initialize detaches the previous control,
 * moves the element into the new control's video container, sets its source and counts source
 * switches. Once that count passes the limit, a fresh element replaces the old one. The element's
 * ended and state-change events update the attached control's image, video visibility and button.
 * Play applies the mute rule before playing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.Controls
{
    public class MediaElementWrapper
    {
        /// <summary>
        /// Starting at zero, six initializations bring the count to 6; the seventh sees 6 &gt; 5,
        /// builds a new element and restarts the count at 1.
        /// </summary>
        private const int MaxSourceSwitchCount = 5;

        /// <summary>
        /// Milliseconds; passed to the element's BufferingTime.
        /// </summary>
        private const int BufferingTime = 200;
        /// <summary>
        /// The control currently hosting the element; null when nothing is attached, which makes
        /// Play and the event handlers return early.
        /// </summary>
        public FeedImageControl FeedImageControl;

        private int sourceSwitchCount;
        public MediaElement MediaElement { get; set; }
        /// <summary>
        /// Allows sound even when it is disabled in settings; cleared when the previous control is
        /// cleaned up or a new element is made.
        /// </summary>
        public bool UserUnmuted { get; set; }

        public MediaElementWrapper()
        {
            CreateNewMediaElement();
        }

        public void Play()
        {
            if (MediaElement == null || FeedImageControl == null)
                return;

            CheckMute();

            // Keeps a source that is already set instead of replacing it.
            if (MediaElement.Source == null)
            {
                MediaElement.Source = new Uri(FeedImageControl.VideoUrl, UriKind.Absolute);
            }

            MediaElement.Play();
        }

        public void Mute()
        {
            if (MediaElement == null) return;
            MediaElement.IsMuted = true;
        }

        public void UnMute()
        {
            if (MediaElement == null) return;
            MediaElement.IsMuted = false;
        }

        public void Pause()
        {
            if (MediaElement == null) return;
            MediaElement.Pause();
        }

        public void Stop()
        {
            if (MediaElement != null)
                MediaElement.Stop();
        }


        /// <summary>
        /// Returns the control to its still image and lets it react to the end of playback.
        /// </summary>
        private void MediaElementInstance_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (FeedImageControl == null)
                return;

            FeedImageControl.VideoContainer.Visibility = Visibility.Collapsed;
            FeedImageControl.FeedItemImage.Visibility = Visibility.Visible;
            FeedImageControl.MediaEnded();
        }

        private void CleanupPreviousInstance()
        {
            UserUnmuted = false;

            if (FeedImageControl == null)
                return;

            // Halts playback before Remove clears the source and empties the old container.
            Stop();

            Remove(FeedImageControl);
        }

        public void Initialize(FeedImageControl control)
        {
            CleanupPreviousInstance();

            FeedImageControl = control;

            if (sourceSwitchCount > MaxSourceSwitchCount)
            {
                CreateNewMediaElement();
                sourceSwitchCount = 0;
            }

            // The previous container was emptied by Remove, so the shared element is not left in
            // two containers.
            FeedImageControl.VideoContainer.Content = MediaElement;

            MediaElement.Source = new Uri(FeedImageControl.VideoUrl, UriKind.Absolute);

            sourceSwitchCount++;

            FeedImageControl.VideoContainer.Visibility = Visibility.Visible;
        }

        private void CreateNewMediaElement()
        {
            UserUnmuted = false;

            // Unhooks the old element's handlers so it can no longer update the attached control.
            if (MediaElement != null)
            {
                MediaElement.Stop();
                MediaElement.MediaEnded -= MediaElementInstance_MediaEnded;
                MediaElement.CurrentStateChanged -= MediaElement_CurrentStateChanged;
                MediaElement = null;
            }

            MediaElement = new MediaElement
            {
                Opacity = 0.99,
                BufferingTime = TimeSpan.FromMilliseconds(BufferingTime)
            };

            MediaElement.MediaEnded += MediaElementInstance_MediaEnded;
            MediaElement.CurrentStateChanged += MediaElement_CurrentStateChanged;
        }

        private void CheckMute()
        {
            if (!SettingsModel.Instance.SoundEnabled && !UserUnmuted)
            {
                Mute();
            }
            else
            {
                UnMute();
            }
        }

        /// <summary>
        /// Ignores Opening. Every other state refreshes the video button, and only Playing hides
        /// loading and swaps the still image for the video.
        /// </summary>
        private void MediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            var media = sender as MediaElement;

            if (media == null)
                return;

            if (media.CurrentState == MediaElementState.Opening)
                return;

            if (FeedImageControl == null)
                return;

            FeedImageControl.UpdateVideoButton();

            if (media.CurrentState != MediaElementState.Playing)
                return;

            FeedImageControl.VideoContainer.Visibility = Visibility.Visible;
            FeedImageControl.HideLoading();

            FeedImageControl.FeedItemImage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Does nothing unless the given control is the one attached, so a stale control cannot
        /// detach the element from another.
        /// </summary>
        public void Remove(FeedImageControl control)
        {
            if (FeedImageControl != control)
                return;

            FeedImageControl.FeedItemImage.Visibility = Visibility.Visible;

            FeedImageControl.VideoContainer.Content = null;
            FeedImageControl.VideoContainer.Visibility = Visibility.Collapsed;

            FeedImageControl.FeedPlayerState = FeedImageControl.PlayerState.Initial;

            // Clearing the source makes the next Initialize or Play load its own URL.
            MediaElement.Source = null;

            FeedImageControl = null;
        }
    }
}
