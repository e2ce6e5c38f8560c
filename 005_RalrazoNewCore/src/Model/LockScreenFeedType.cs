/*
 * Names four lock-screen feed sources; the other members are aliases sharing their values, for
 * example Popular equals CurrentUserFeed.
 */
namespace Ralrazo.NewCore.Model
{
    public enum LockScreenFeedType
    {
        HomeFeed,
        UserFeed,
        CurrentUserFeed,
        Hashtag,
        Global = HomeFeed,
        Feed = HomeFeed,
        Self = CurrentUserFeed,
        Popular = CurrentUserFeed,
        Tag = Hashtag
    }
}
