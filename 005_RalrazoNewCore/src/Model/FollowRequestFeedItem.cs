/*
 * News feed type that adds no members to NewsFeedItem.
 */
namespace Ralrazo.NewCore.Model
{
    public class FollowRequestFeedItem : NewsFeedItem
    {
    }
}
