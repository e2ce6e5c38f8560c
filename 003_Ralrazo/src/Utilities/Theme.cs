/*
 * Two-valued enum that chooses between a dark and a light theme.
 */
namespace Ralrazo.Utilities
{
    public enum Theme
    {
        DarkTheme,
        LightTheme
    }
}
