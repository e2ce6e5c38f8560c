// Stand-in for Microsoft.Phone.Notification: a push channel opens with a channel URI of its own on a
// small HTTP listener the phone runs on loopback (http://127.0.0.1:PORT/channel/ID): that listener is
// the push service. A server, in this process or another, POSTs a toast to the channel URI in the push
// service's form (<wp:Notification><wp:Toast><wp:Text1>..</wp:Text1><wp:Text2>..</wp:Text2>
// <wp:Param>..</wp:Param></wp:Toast></wp:Notification>); the channel raises
// ShellToastNotificationReceived with wp:Text1, wp:Text2 and wp:Param. RaiseShellToast does the same
// from code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;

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

        /// <summary>
        /// Never raised in this stub; on the phone it reports channel failures such as a failed
        /// open or too high a notification rate.
        /// </summary>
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
                ChannelUri = new Uri(PushService.Address + "channel/" + Guid.NewGuid().ToString("N"));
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

        /// <summary>
        /// The open channel whose URI this is, or null.
        /// </summary>
        internal static HttpNotificationChannel WithUri(string uri)
        {
            lock (Channels)
            {
                return Channels.Values.FirstOrDefault(c => c.ChannelUri != null && c.ChannelUri.AbsoluteUri == uri);
            }
        }
    }

    /// <summary>
    /// The push service: one loopback listener for the phone's channels, started with the first one.
    /// </summary>
    internal static class PushService
    {
        private static readonly Lazy<string> Listening = new Lazy<string>(Start);

        internal static string Address
        {
            get { return Listening.Value; }
        }

        private static string Start()
        {
            // A free port, taken at once by the listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string address = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Deliver(context));
                }
            });
            return address;
        }

        /// <summary>
        /// Answers 200 Received for a toast to an open channel and raises it there; 404 Dropped for a
        /// channel that is closed.
        /// </summary>
        private static void Deliver(HttpListenerContext context)
        {
            // Neither the method nor the headers are read here; the push service takes only POSTs
            // and needs X-WindowsPhone-Target: toast to treat a body as a toast.
            HttpNotificationChannel channel = HttpNotificationChannel.WithUri(context.Request.Url.AbsoluteUri);
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                body = reader.ReadToEnd();
            }

            context.Response.StatusCode = channel == null ? 404 : 200;
            // Only this header is set here; the push service also answers with
            // X-SubscriptionStatus and X-DeviceConnectionStatus.
            context.Response.Headers["X-NotificationStatus"] = channel == null ? "Dropped" : "Received";
            context.Response.Close();
            if (channel == null)
            {
                return;
            }

            // The status goes out before the body is parsed, so a body that is not well-formed XML
            // has already got 200 here, where the push service answers 400.
            XElement toast = XDocument.Parse(body).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Toast");
            if (toast != null)
            {
                channel.RaiseShellToast(toast.Elements().ToDictionary(e => "wp:" + e.Name.LocalName, e => e.Value));
            }
        }
    }
}
