/*
 * Following-feed entry with no data beyond the shared base properties.
 */
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.Model
{
    public class EmptyFollowNewsFeedItem : FollowingNewsFeedItem
    {
        public EmptyFollowNewsFeedItem() : base()
        {
        }
    }
}
