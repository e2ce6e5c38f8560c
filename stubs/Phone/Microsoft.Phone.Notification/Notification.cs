// Stand-in for Microsoft.Phone.Notification: a push channel opens with a made-up channel URI; the
// Host delivers a toast with RaiseShellToast.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Phone.Notification
{
    public enum ChannelErrorType
    {
        ChannelOpenFailed,
        PayloadFormatError,
        MessageBadContent,
        NotificationRateTooHigh,
        PowerLevelChanged,
        Unknown
    }

    public enum ChannelPowerLevel
    {
        NormalPowerLevel,
        LowPowerLevel,
        CriticalLowPowerLevel
    }

    public enum ChannelConnectionStatus
    {
        Disconnected,
        Connected
    }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        internal NotificationChannelUriEventArgs(Uri channelUri)
        {
            ChannelUri = channelUri;
        }

        public Uri ChannelUri { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public ChannelErrorType ErrorType { get; internal set; }

        public string Message { get; internal set; }

        public int ErrorCode { get; internal set; }

        public int ErrorAdditionalData { get; internal set; }
    }

    public class NotificationChannelConnectionEventArgs : EventArgs
    {
        internal NotificationChannelConnectionEventArgs(ChannelConnectionStatus status)
        {
            ConnectionStatus = status;
        }

        public ChannelConnectionStatus ConnectionStatus { get; private set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(IDictionary<string, string> collection)
        {
            Collection = collection;
        }

        public IDictionary<string, string> Collection { get; private set; }
    }

    public class HttpNotificationChannel : IDisposable
    {
        private static readonly Dictionary<string, HttpNotificationChannel> Channels = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName)
        {
            ChannelName = channelName;
        }

        public string ChannelName { get; private set; }

        public Uri ChannelUri { get; private set; }

        public bool IsShellToastBound { get; private set; }

        public bool IsShellTileBound { get; private set; }

        public ChannelConnectionStatus ConnectionStatus { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;

        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;

        public event EventHandler<NotificationChannelConnectionEventArgs> ConnectionStatusChanged;

        public event EventHandler<NotificationEventArgs> ShellToastNotificationReceived;

        public static HttpNotificationChannel Find(string channelName)
        {
            lock (Channels)
            {
                HttpNotificationChannel channel;
                return Channels.TryGetValue(channelName, out channel) ? channel : null;
            }
        }

        public void Open()
        {
            lock (Channels)
            {
                Channels[ChannelName] = this;
            }

            Task.Run(() =>
            {
                ChannelUri = new Uri("http://push.stand-in.invalid/channel/" + Guid.NewGuid().ToString("N"));
                ConnectionStatus = ChannelConnectionStatus.Connected;
                if (ConnectionStatusChanged != null)
                {
                    ConnectionStatusChanged(this, new NotificationChannelConnectionEventArgs(ConnectionStatus));
                }

                if (ChannelUriUpdated != null)
                {
                    ChannelUriUpdated(this, new NotificationChannelUriEventArgs(ChannelUri));
                }
            });
        }

        public void Close()
        {
            lock (Channels)
            {
                Channels.Remove(ChannelName);
            }

            ConnectionStatus = ChannelConnectionStatus.Disconnected;
        }

        public void BindToShellToast()
        {
            IsShellToastBound = true;
        }

        public void BindToShellTile()
        {
            IsShellTileBound = true;
        }

        public void UnbindToShellToast()
        {
            IsShellToastBound = false;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Stand-in hook for the Host: a toast arrives while the app runs (wp:Text1, wp:Param...).</summary>
        public void RaiseShellToast(IDictionary<string, string> collection)
        {
            if (ShellToastNotificationReceived != null)
            {
                ShellToastNotificationReceived(this, new NotificationEventArgs(collection));
            }
        }
    }
}
