/*
 * News feed entry for a comment, adding the commented media's id, thumbnail URL and comment text.
 */
using Ralrazo.NewCore.ViewModels;
using Newtonsoft.Json;

namespace Ralrazo.NewCore.Model
{
    public class CommentFeedItem : NewsFeedItem
    {
        public string MediaId { get; set; }

        public string MediaThumbnailUrl { get; set; }

        public string CommentText { get; set; }
    }
}
