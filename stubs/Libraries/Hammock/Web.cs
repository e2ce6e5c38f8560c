// Stand-in for Hammock's web layer (Hammock.Web): the HTTP method, the event args of a query's
// answer, and the one HTTP exchange every request of these stand-ins goes through (WebRequest, so
// the Host's WebRequest.RegisterPrefix redirects apply).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Hammock.Web
{
    public enum WebMethod
    {
        Get,
        Post
    }

    public class WebQueryResponseEventArgs : EventArgs
    {
        public WebQueryResponseEventArgs(Stream response)
        {
            Response = response;
        }

        public Stream Response { get; private set; }
    }

    internal class HttpAnswer
    {
        public int Status;

        public byte[] Body;
    }

    internal static class Http
    {
        /// <summary>
        /// Sends the request, the parameters in the query for GET and as a form for POST. The answer
        /// is the status and the body, an error status's body too; no answer at all is status 0 and
        /// an empty body.
        /// </summary>
        public static async Task<HttpAnswer> Send(string method, string url, IList<KeyValuePair<string, string>> parameters,
            string authorization, string userAgent)
        {
            string form = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            if (method == "GET" && form.Length > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + form;
            }

            var answer = new HttpAnswer { Body = new byte[0] };
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = method;
                if (authorization != null)
                {
                    request.Headers[HttpRequestHeader.Authorization] = authorization;
                }

                var http = request as HttpWebRequest;
                if (userAgent != null && http != null)
                {
                    http.UserAgent = userAgent;
                }

                if (method == "POST")
                {
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream stream = await request.GetRequestStreamAsync())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                using (WebResponse response = await request.GetResponseAsync())
                {
                    Read(response, answer);
                }
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    Read(e.Response, answer);
                }
            }

            return answer;
        }

        private static void Read(WebResponse response, HttpAnswer answer)
        {
            var http = response as HttpWebResponse;
            answer.Status = http != null ? (int)http.StatusCode : 200;
            using (Stream stream = response.GetResponseStream())
            using (var body = new MemoryStream())
            {
                stream.CopyTo(body);
                answer.Body = body.ToArray();
            }
        }
    }
}
