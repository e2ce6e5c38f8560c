using System;
using Ralrazo.NewCore.Model;

namespace Ralrazo.NewCore.Utilities
{
    /// <summary>
    /// The counts found in a news page.
    /// </summary>
    public class NotificationsParsedEventArgs : EventArgs
    {
        public Notifications Notifications { get; set; }
    }
}
