/*
 * Classifies a feed item as an image, a video or unknown.
 */
namespace Ralrazo.NewCore
{
    public enum FeedItemType
    {
        Image,
        Video,
        Unknown
    }
}
