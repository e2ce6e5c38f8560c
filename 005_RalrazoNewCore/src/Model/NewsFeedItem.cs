/*
 * Abstract bindable base for news feed entries, holding the poster's name and picture URL, a raw
 * timestamp and its display string, and hashtag and user name command slots.
 */
using System.Windows.Input;

using Newtonsoft.Json;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.Model
{
    public abstract class NewsFeedItem : ViewModelBase
    {
        private const string AnonymousUserImageUrl = "http://images.ak.ralrazo.com/profiles/anonymousUser.jpg";

        public string Username { get; set; }
        public string ProfilePictureUrl { get; set; }
        /// <summary>
        /// Fixed fallback image URL, identical for every item whatever Username or
        /// ProfilePictureUrl hold.
        /// </summary>
        public string ErrorPictureUrl
        {
            get
            {
                return AnonymousUserImageUrl;
            }
        }
        public long Timestamp { get; set; }
        public string TimestampString { get; set; }
        public ICommand HashTagCommand { get; set; }
        public ICommand UserNameCommand { get; set; }
    }
}
