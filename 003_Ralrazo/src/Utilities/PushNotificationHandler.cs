/*
 * Manages one Windows Phone HTTP push channel for the app. Initialize finds or creates the named
 * channel, wires its events and registers its URI with the app's API model. A new channel
 * registers later, from ChannelUriUpdated, which also binds toasts; an existing channel registers
 * at once with its current URI. Incoming toasts are logged and passed on to subscribers through
 * RefreshNewsFeed, and Initialize does its work only while IsInitialized is false.
 */
using System;
using System.Text;
using System.Globalization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Logging;
using Microsoft.Phone.Notification;

namespace Ralrazo.Utilities
{
    public class PushNotificationHandler
    {
        /// <summary>
        /// Lazy builds the single instance on first access to Instance, and the private constructor
        /// keeps any other code from creating more.
        /// </summary>
        private static readonly Lazy<PushNotificationHandler> LazyInstance = new Lazy<PushNotificationHandler>(() => new PushNotificationHandler());

        public static PushNotificationHandler Instance { get { return LazyInstance.Value; } }

        /// <summary>
        /// Invoked after every toast that arrives while the app runs, with empty arguments, so
        /// subscribers never see the toast's content.
        /// </summary>
        public EventHandler<RefreshNewsFeedEventArgs> RefreshNewsFeed;

        public HttpNotificationChannel PushChannel;

        /// <summary>
        /// Initialize sets this to true before registration has finished, and Close never clears
        /// it.
        /// </summary>
        public bool IsInitialized { get; set; }
        
        private PushNotificationHandler()
        {
           
        }

        /// <summary>
        /// Only closes the channel; PushChannel and IsInitialized keep their values.
        /// </summary>
        public void Close()
        {
            if (PushChannel != null)
            {
                PushChannel.Close();
                Logger.Info("Closed push channel");
            }
        }

        public void Initialize() 
        {
            if (!IsInitialized)
            {
                // The name must match the one passed at creation below, so that a channel kept
                // from an earlier run is found again.
                PushChannel = HttpNotificationChannel.Find("RalrazoPushChannel");
                if (PushChannel == null)
                {
                    // Handlers are attached before Open so the first ChannelUriUpdated, which
                    // brings the channel's first URI and triggers registration, is handled.
                    PushChannel = new HttpNotificationChannel("RalrazoPushChannel");

                    PushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(pushChannel_ChannelUriUpdated);
                    PushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(pushChannel_ErrorOccurred);
                    PushChannel.ConnectionStatusChanged += PushChannelOnConnectionStatusChanged;
                    PushChannel.ShellToastNotificationReceived += new EventHandler<NotificationEventArgs>(pushChannel_ShellToastNotificationReceived);

                    PushChannel.Open();
                    Logger.Info("Channel does not exists");
                }
                else
                {
                    // A found channel gets the same handlers except ConnectionStatusChanged, which
                    // is logged only for channels created in this run.
                    PushChannel.ChannelUriUpdated += new EventHandler<NotificationChannelUriEventArgs>(pushChannel_ChannelUriUpdated);
                    PushChannel.ErrorOccurred += new EventHandler<NotificationChannelErrorEventArgs>(pushChannel_ErrorOccurred);
                    PushChannel.ShellToastNotificationReceived += new EventHandler<NotificationEventArgs>(pushChannel_ShellToastNotificationReceived);

                    // The found channel already has a URI, so registration is done here instead of
                    // waiting for a ChannelUriUpdated event.
                    App.ApiModel.RegisterForPushNotifications(RegisterForPushNotificationsCallback, PushChannel.ChannelUri);
                    Logger.Info(String.Format("Channel  Uri exists and is {0}", PushChannel.ChannelUri));
                }
                IsInitialized = true;
            }
            else
            {
                Logger.Info("push handler is already initialized");
            }
        }

        private void PushChannelOnConnectionStatusChanged(object sender, NotificationChannelConnectionEventArgs notificationChannelConnectionEventArgs)
        {
            Logger.Info(String.Format("Channel  connection status changed {0}", notificationChannelConnectionEventArgs.ConnectionStatus));
        }

        void pushChannel_ShellToastNotificationReceived(object sender, NotificationEventArgs e)
        {
            StringBuilder message = new StringBuilder();
            var param =  string.Empty;

            message.AppendFormat("Received Toast {0}:\n", DateTime.Now.ToShortTimeString());
            // Every key and value goes into the log text; a key equal to wp:Param in any letter
            // case sets param, the last match wins, and param stays empty if none match.
            foreach (string key in e.Collection.Keys)
            {
                message.AppendFormat("{0}: {1}\n", key, e.Collection[key]);
                if (string.Compare(key,
                    "wp:Param",
                    CultureInfo.InvariantCulture,
                    CompareOptions.IgnoreCase) == 0)
                {
                    param = e.Collection[key];
                }
            }
            Logger.Debug("Message: " + message.ToString() + " \n Param=" + param);

            if (RefreshNewsFeed != null )
            {
               RefreshNewsFeed(this, new RefreshNewsFeedEventArgs());  
            }
            
        }

        void pushChannel_ErrorOccurred(object sender, NotificationChannelErrorEventArgs e)
        {
            Logger.Error(String.Format(
           "A push notification {0} error occurred.  {1} ({2}) {3}",
            e.ErrorType, e.Message, e.ErrorCode, e.ErrorAdditionalData));
        }

        void pushChannel_ChannelUriUpdated(object sender, NotificationChannelUriEventArgs e)
        {
            try
            {
                // Binding is skipped for a channel already bound to shell toasts.
                if (!PushChannel.IsShellToastBound)
                    PushChannel.BindToShellToast();
                App.ApiModel.RegisterForPushNotifications(RegisterForPushNotificationsCallback, e.ChannelUri);
            }
            catch (Exception ex)
            {
                // A failure in binding or registration is only logged, and the URI is still logged
                // below.
                Logger.Error(ex.Message);
                
            }
           
            Logger.Debug(String.Format("Channel Uri updated and is {0}", e.ChannelUri));
        }

        void RegisterForPushNotificationsCallback(string response, Exception ex)
        {
            // The exception argument is ignored, so a failed registration is not retried here.
            Logger.Debug(response);
        }
    }
}
