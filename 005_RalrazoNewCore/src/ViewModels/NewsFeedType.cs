/*
 * Lists the news feed kinds; Activity shares UserNews's value, zero.
 */
namespace Ralrazo.NewCore.ViewModels
{
    public enum NewsFeedType
    {
        UserNews,
        FollowingNews,
        Activity = UserNews
    }
}
