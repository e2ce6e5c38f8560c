namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// Someone tagged the user in a photo.
    /// </summary>
    public class PhotoTaggedFeedItem : LikeFeedItem
    {
    }
}
