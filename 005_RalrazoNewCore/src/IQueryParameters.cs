/*
 * Carries a query's tag name, user id and page size into IQuery.SetParameters.
 */
namespace Ralrazo.NewCore
{
    public interface IQueryParameters
    {
        string TagName { get; }
        long UserId { get; }
        int PageSize { get; }
    }
}
