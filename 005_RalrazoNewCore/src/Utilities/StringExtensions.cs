using System.IO;

namespace Ralrazo.NewCore.Utilities
{
    /// <summary>
    /// String helpers used as extensions.
    /// </summary>
    public static class StringExtensions
    {
        public static Stream StringToStream(this string str)
        {
            return QueryCacheManager.StringToStream(str);
        }
    }
}
