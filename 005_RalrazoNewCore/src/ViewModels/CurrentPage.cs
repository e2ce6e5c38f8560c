/*
 * Keeps one static reference to the current page's IUiOperations. Each SetCurrentPage overwrites
 * it, and GetCurrentPage returns null until a page has been set.
 */
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.NewCore.ViewModels
{
    public static class CurrentPage
    {
        private static IUiOperations currentPage;

        public static void SetCurrentPage(IUiOperations page)
        {
            currentPage = page;
        }

        public static IUiOperations GetCurrentPage()
        {
            return currentPage;
        }
    }
}
