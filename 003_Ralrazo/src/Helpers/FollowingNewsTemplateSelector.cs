/*
 * Chooses a DataTemplate for each following-news item by its runtime type, from six templates set
 * through its properties. Checks run in order and the first match wins. A null item, or an item of
 * any other type, gets null.
 */
using System.Windows;
using Ralrazo.Controls;
using Ralrazo.NewCore.Model;

namespace Ralrazo.Helpers
{
    public class FollowingNewsTemplateSelector : TemplateSelector
    {
        public DataTemplate MultiLikesTemplate { get; set; }
        public DataTemplate MultiLikesMultiUsersTemplate { get; set; }
        public DataTemplate SingleLikeTemplate { get; set; }
        public DataTemplate CommentTemplate { get; set; }
        public DataTemplate UserFollowingTemplate { get; set; }
        public DataTemplate EmptyTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if(item != null)
            {
                // This type is cast rather than tested with is, because its AvatarUri decides
                // between two templates.
                var multipleLikeFollowingItem = item as MultipleLikeFollowingItem;
                if (multipleLikeFollowingItem != null)
                {
                    // An item without AvatarUri uses the multi-users layout, and one with an
                    // avatar uses the single-avatar layout.
                    return multipleLikeFollowingItem.AvatarUri == null ? MultiLikesMultiUsersTemplate : MultiLikesTemplate;
                }
                if (item is SingleLikeFollowingItem)
                {
                    return SingleLikeTemplate;
                }
                if (item is CommentFollowingItem)
                {
                    return CommentTemplate;
                }
                if (item is UserFollowingNewsItem)
                {
                    return UserFollowingTemplate;
                }
                if (item is EmptyFollowNewsFeedItem)
                {
                    return EmptyTemplate;
                }
            }
            // An unassigned template property also gives null here.
            return null;
        }
    }
}
