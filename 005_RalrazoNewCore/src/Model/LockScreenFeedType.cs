namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// Selects which feed backs the lock screen.
    /// </summary>
    public enum LockScreenFeedType
    {
        HomeFeed,
        UserFeed,
        CurrentUserFeed,
        Hashtag
    }
}
