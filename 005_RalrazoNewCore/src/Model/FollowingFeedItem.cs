/*
 * News feed type that adds no members beyond NewsFeedItem's own.
 */
namespace Ralrazo.NewCore.Model
{
    public class FollowingFeedItem : NewsFeedItem
    {
    }
}
