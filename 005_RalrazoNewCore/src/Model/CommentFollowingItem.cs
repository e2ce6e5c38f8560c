/*
 * Following-feed entry for a comment, pairing the commented photo's id and image with the comment
 * text.
 */
namespace Ralrazo.NewCore.Model
{
    public class CommentFollowingItem : FollowingNewsFeedItem
    {
        public LikePhoto CommentedPhoto { get; set; }
        public string CommentText { get; set; }

        public CommentFollowingItem() : base()
        {

        }
    }
}
