namespace Ralrazo.NewCore.ViewModels
{
    /// <summary>
    /// What a search looks for: the values of ExploreSearchViewModel.SearchContext.
    /// </summary>
    public static class SearchContext
    {
        public const int User = 0;

        public const int Hashtag = 1;
    }
}
