/*
 * Lists four navigation bar entries: home, explore, news and profile.
 */
namespace Ralrazo.Controls
{
    public enum NavigationBarItem
    {
        Home,
        Explore,
        News,
        Profile
    }
}
