using Windows.Phone.Apps.Core;
using System.Windows;

namespace Windows.Phone.Apps
{
    /// <summary>
    /// Carries the service response to event handlers; for errors the response holds only a
    /// message.
    /// </summary>
    public class UpdateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="response">UpdateResponse object</param>
        public UpdateEventArgs(UpdateResponse response)
        {
            // Response is stored as given; it may be a stub built only to carry an error message.
            Response = response;
        }

        /// <summary>
        /// The UpdateResponse object returned by the UpdateServiceClient.
        /// </summary>
        public UpdateResponse Response { get; set; }

        /// <summary>
        /// If the UpdateCheckCompleted event is fired when using the default alert
        /// this property will reveal whether the alert was accepted or not.
        /// </summary>
        public MessageBoxResult DefaultAlertActionResult{ get; set; }
    }
}
