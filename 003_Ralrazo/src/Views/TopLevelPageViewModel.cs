/*
 * Declares page contracts for passing parameters, show and hide callbacks, and resetting to the
 * top.
 */
namespace Ralrazo.Views
{
    public interface INavigationTarget
    {
        void SetPageParameters(object pageParam);

        void OnShowPage();

        void OnHidePage();
    }

    public interface ITopLevelPage
    {
        void ResetToTop();
    }
}
