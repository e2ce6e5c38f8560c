namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// Stands in for an empty news list.
    /// </summary>
    public class EmptyFeedItem : NewsFeedItem
    {
    }
}
