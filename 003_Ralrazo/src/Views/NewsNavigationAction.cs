/*
 * Three navigation targets (media, user or tag), visible only inside this assembly.
 */
namespace Ralrazo.Views
{
    internal enum NewsNavigationAction
    {
        Media,
        User,
        Tag,
    }
}
