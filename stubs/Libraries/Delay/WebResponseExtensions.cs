// Stand-in for the Delay library's compressed-response helper: the body of a response, gunzipped
// when the server sent it gzip-encoded.
using System.IO;
using System.IO.Compression;
using System.Net;

namespace Delay
{
    public static class WebResponseExtensions
    {
        public static Stream GetCompressedResponseStream(this HttpWebResponse response)
        {
            Stream body = response.GetResponseStream();
            string encoding = response.Headers[HttpResponseHeader.ContentEncoding];
            if (encoding != null && encoding.ToLowerInvariant().Contains("gzip"))
            {
                return new GZipStream(body, CompressionMode.Decompress);
            }

            return body;
        }
    }
}
