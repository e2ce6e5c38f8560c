/*
 * Lets a feed item's presenter be told to refresh its tag display.
 */
namespace Ralrazo.NewCore.Interfaces
{
    public interface IFeedItemPresenter
    {
        void UpdateTagUi();
    }
}
