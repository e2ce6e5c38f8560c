/*
 * MIME content-type strings for request bodies.
 */
namespace Ralrazo.NewCore
{
    public static class ContentType
    {
        public const string Json = "application/json";
        public const string FormEncoded = "application/x-www-form-urlencoded";
        public const string FormEncodedWithCharset = FormEncoded + "; charset=UTF-8";
        /// <summary>
        /// Ends just after "boundary=", so a caller must append the boundary string itself.
        /// </summary>
        public const string MultipartFormDataWithBoundary = "multipart/form-data; boundary=";
    }
}
