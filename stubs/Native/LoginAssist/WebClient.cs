// Stand-in for the app's native LoginAssist HTTP client: real HTTP over HttpClient. It sends the
// caller's header block as is, writes the (decompressed) body into the caller's buffer, ending it
// with a zero byte, and returns the response head as text: the status line, then one
// "Name: value" line per header, each ending in CRLF.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace LoginAssist
{
    public class WebClient
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            UseCookies = false,
            AllowAutoRedirect = false,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        });

        private readonly string uri;
        private readonly string userAgent;
        private readonly string headers;

        public WebClient(string uri, string userAgent, string headers)
        {
            this.uri = uri;
            this.userAgent = userAgent;
            this.headers = headers;
        }

        public string HttpPost(byte[] body, byte[] responseBuffer)
        {
            return this.Send(HttpMethod.Post, body, responseBuffer);
        }

        public string HttpGet(byte[] responseBuffer)
        {
            return this.Send(HttpMethod.Get, null, responseBuffer);
        }

        private string Send(HttpMethod method, byte[] body, byte[] responseBuffer)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, this.uri);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }

            if (!string.IsNullOrEmpty(this.userAgent))
            {
                request.Headers.TryAddWithoutValidation("User-Agent", this.userAgent);
            }

            foreach (string line in (this.headers ?? string.Empty).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
                {
                    request.Content.Headers.Remove(name);
                    request.Content.Headers.TryAddWithoutValidation(name, value);
                }
            }

            try
            {
                using (HttpResponseMessage response = Client.Send(request))
                {
                    byte[] data = response.Content.ReadAsByteArrayAsync().Result;
                    int length = Math.Min(data.Length, responseBuffer.Length - 1);
                    Array.Copy(data, responseBuffer, length);
                    responseBuffer[length] = 0;

                    StringBuilder head = new StringBuilder();
                    head.AppendFormat("HTTP/{0} {1} {2}\r\n", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        foreach (string value in header.Value)
                        {
                            head.AppendFormat("{0}: {1}\r\n", header.Key, value);
                        }
                    }

                    return head.ToString();
                }
            }
            catch (Exception)
            {
                responseBuffer[0] = 0;
                return string.Empty;
            }
        }
    }
}
