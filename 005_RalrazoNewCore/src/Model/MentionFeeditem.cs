namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// Someone mentioned the user in a comment on a photo.
    /// </summary>
    public class MentionFeeditem : NewsFeedItem
    {
        public string MediaId { get; set; }

        public string MediaThumbnailUrl { get; set; }

        public string MentionText { get; set; }
    }
}
