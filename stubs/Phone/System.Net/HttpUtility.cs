// Stand-in for the phone's System.Net.HttpUtility.
namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return System.Web.HttpUtility.UrlEncode(value);
        }
    }
}
