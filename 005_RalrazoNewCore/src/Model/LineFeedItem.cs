namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// A divider between the follow requests and the rest of the news.
    /// </summary>
    public class LineFeedItem : NewsFeedItem
    {
    }
}
