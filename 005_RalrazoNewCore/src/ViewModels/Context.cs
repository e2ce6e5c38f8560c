namespace Ralrazo.NewCore.ViewModels
{
    /// <summary>
    /// What a people search looks for, as a value of ExploreSearchViewModel.SearchContext.
    /// </summary>
    public static class Context
    {
        public const int People = SearchContext.User;
    }
}
