// Stand-in for Silverlight's media playback: a MediaElement keeps its source and state (nothing plays);
// a VideoBrush shows nothing.
using System.Windows.Media;

namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Individualizing,
        AcquiringLicense
    }

    public sealed class VideoBrush : TileBrush
    {
        /// <summary>
        /// The source is ignored and the brush paints nothing; Silverlight paints that video.
        /// </summary>
        public void SetSource(object source)
        {
        }
    }
}

namespace System.Windows.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        private MediaElementState state = MediaElementState.Closed;

        public Uri Source { get; set; }

        public TimeSpan BufferingTime { get; set; }

        public bool IsMuted { get; set; }

        public double Volume { get; set; }

        public bool AutoPlay { get; set; }

        public Stretch Stretch { get; set; }

        public TimeSpan Position { get; set; }

        public MediaElementState CurrentState
        {
            get { return state; }
        }

        public event RoutedEventHandler MediaOpened;

        public event RoutedEventHandler MediaEnded;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler CurrentStateChanged;

        public void Play()
        {
            SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            SetState(MediaElementState.Stopped);
        }

        /// <summary>
        /// The state switches at once, skipping Opening and Buffering, and MediaOpened and
        /// MediaEnded never fire; Silverlight follows real loading and playback.
        /// </summary>
        private void SetState(MediaElementState now)
        {
            if (state == now)
            {
                return;
            }

            state = now;
            if (CurrentStateChanged != null)
            {
                CurrentStateChanged(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }
}
