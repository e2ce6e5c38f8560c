/*
 * News feed entry adding the liked media's id and thumbnail URL.
 */
using Ralrazo.NewCore.ViewModels;
using Newtonsoft.Json;

namespace Ralrazo.NewCore.Model
{
    public class LikeFeedItem : NewsFeedItem
    {
        public string LikedMediaId { get; set; }
        public string LikedMediaThumbnailUrl { get; set; }
    }
}
