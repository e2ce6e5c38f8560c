/*
 * Following-feed entry carrying exactly one liked photo as a LikePhoto.
 */
namespace Ralrazo.NewCore.Model
{
    public class SingleLikeFollowingItem : FollowingNewsFeedItem
    {
        public LikePhoto LikedPhoto { get; set; }

        public SingleLikeFollowingItem() : base()
        {

        }
    }
}
