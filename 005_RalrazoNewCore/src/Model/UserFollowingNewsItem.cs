/*
 * Following-feed entry that relies only on the shared base properties.
 */
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.Model
{
    public class UserFollowingNewsItem : FollowingNewsFeedItem
    {         
        public UserFollowingNewsItem() : base()
        {

        }
    }
}
