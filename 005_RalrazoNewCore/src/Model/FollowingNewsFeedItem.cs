/*
 * Abstract bindable base for following-feed entries: avatar URI, user name, description, a raw
 * timestamp and its display string, and command slots for user names, hashtags and media.
 */
using Ralrazo.NewCore.ViewModels;
using System;
using System.Windows.Input;

namespace Ralrazo.NewCore.Model
{
    public abstract class FollowingNewsFeedItem : ViewModelBase
    {   
        public Uri AvatarUri { get; set; }
        public string UserName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// TimestampString is set separately from Timestamp; nothing here keeps the two in step.
        /// </summary>
        public long Timestamp { get; set; }
        public string TimestampString { get; set; }
        public ICommand UserNameCommand { get; set; }
        public ICommand HashTagCommand { get; set; }
        public ICommand MediaCommand { get; set; }
    }
}
