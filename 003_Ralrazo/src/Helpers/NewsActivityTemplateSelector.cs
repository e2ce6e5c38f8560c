/*
 * Chooses a DataTemplate for each news-activity item by its runtime type, from nine templates set
 * through its properties. Each test runs in order, and the first type that matches returns its
 * template. An item that would match several tests therefore gets the earliest one. A null item,
 * or an item of any other type, gets null.
 */
using System.Windows;
using Ralrazo.Controls;
using Ralrazo.NewCore.Model;

namespace Ralrazo.Helpers
{
    public class NewsActivityTemplateSelector : TemplateSelector
    {
        public DataTemplate LikeTemplate { get; set; }
        public DataTemplate CommentTemplate { get; set; }
        public DataTemplate FollowingTemplate { get; set; }
        public DataTemplate FollowRequestTemplate { get; set; }
        public DataTemplate MentionTemplate { get; set; }
        public DataTemplate FacebookJoinedDataTemplate { get; set; }
        public DataTemplate EmptyDataTemplate { get; set; }
        public DataTemplate PhotoTagDataTemplate { get; set; }
        public DataTemplate LineDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                // Photo tags and line items are checked before likes and comments, so they take
                // precedence whenever an item matches more than one test.
                if (item is PhotoTaggedFeedItem)
                    return PhotoTagDataTemplate;
                if (item is LineFeedItem)
                    return LineDataTemplate;
                if (item is LikeFeedItem)
                    return LikeTemplate;
                
                if (item is CommentFeedItem)
                    return CommentTemplate;
               
                if (item is FollowingFeedItem)
                    return FollowingTemplate;
               
                if (item is FollowRequestFeedItem)
                    return FollowRequestTemplate;
                
                if (item is MentionFeeditem)
                    return MentionTemplate;
                
                if (item is FacebookContactJoinedFeedItem)
                    return FacebookJoinedDataTemplate;

                if (item is EmptyFeedItem)
                    return EmptyDataTemplate;
            }
            // An unassigned template property also returns null for its item type.
            return null;
        }
    }
}
