// Stand-in for the app's native wrapper around the phone's WinINet cache. There is no such cache
// here, so an entry is always gone: the call reports success (nonzero).
namespace NativeBridge
{
    public class WinInetWrapper
    {
        public int DeleteCacheEntry(string url)
        {
            return 1;
        }
    }
}
