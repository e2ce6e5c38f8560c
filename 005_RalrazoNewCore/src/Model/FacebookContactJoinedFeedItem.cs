namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// A Facebook friend of the user joined.
    /// </summary>
    public class FacebookContactJoinedFeedItem : NewsFeedItem
    {
        public string JoinedText { get; set; }
    }
}
