/*
 * Options that IQuery.Execute takes for how a query uses its cache and calls back.
 */
namespace Ralrazo.NewCore.API
{
    public enum CacheAndCallbackBehaviour
    {
        AlwaysCall,
        DontCache,
        DontCall,
        CallWhenDifferent,
        IgnoreCache,
        NetworkOnly,
        RefreshIfNeededAndIgnoreCallbackIfExpired
    }
}
