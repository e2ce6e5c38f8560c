/*
 * Sends HTTP GET and POST requests through LoginAssist.WebClient on a background task. Before each
 * request it adds cookies from a shared CookieContainer to the outgoing header text. The response
 * body is written into a fixed-size byte buffer, and the raw response header text is parsed into a
 * status code and reason phrase. Set-Cookie lines go to a WebHeaderHelper that stores them back
 * into the same container, so cookies carry over to later requests. Initialize must run before any
 * request, because it supplies the container and the header helper that the request path uses.
 * CallState shows progress: in progress, then Completed, then Succeeded for a 2xx status.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Ralrazo.NewCore;
using LoginAssist;

namespace Ralrazo.Utilities
{
    public class WebClientHelper : IWebClientHelper
    {
        /// <summary>
        /// This is the size of ReturnData. The buffer is allocated once here and reused by every
        /// request.
        /// </summary>
        private const int BufferSize = 65280;
        private CookieContainer cookieContainer;
        private string headers;
        private WebHeaderHelper responseHeaders;
        private string userAgent;

        /// <summary>
        /// responseHeaders stays null until Initialize runs, so requests made before then fail.
        /// </summary>
        public WebClientHelper()
        {
            CallState = WebClientState.NoneStarted;
            ReturnData = new byte[BufferSize];

            this.responseHeaders = null;
        }

        #region IWebClientHelper implementation
        public byte[] ReturnData { get; private set; }

        public WebClientState CallState { get; private set; }

        /// <summary>
        /// Decodes UTF-8 up to the first zero byte, or to the end of the buffer. A buffer holding
        /// "OK" followed by zeros yields "OK".
        /// </summary>
        public string ReturnDataAsString
        {
            get
            {
                var index = 0;

                while (index < ReturnData.Length && ReturnData[index] != 0) { index++; }

                return System.Text.Encoding.UTF8.GetString(ReturnData, 0, index);
            }
        }

        public string HttpReasonPhrase { get; private set; }

        public HttpStatusCode? HttpStatusCode { get; private set; }

        /// <summary>
        /// Binds a new WebHeaderHelper to the same container that supplies outgoing cookies.
        /// Cookies received in one response are therefore sent on the next request to a matching
        /// URI. It also resets CallState for the next call.
        /// </summary>
        public void Initialize(string userAgent, string headers, CookieContainer cookieContainer)
        {
            if (cookieContainer == null)
            {
                throw new ArgumentNullException("Cookie Container cant be null");
            }

            this.cookieContainer = cookieContainer;
            this.userAgent = userAgent;
            this.headers = headers;
            this.CallState = WebClientState.NoneStarted;
            this.responseHeaders = new WebHeaderHelper(cookieContainer);
        }

        /// <summary>
        /// The null checks, the cookie merge and the CallState change all run on the calling thread
        /// before the task starts. That means ArgumentNullException is thrown directly rather than
        /// through the returned Task. HttpPost fills ReturnData with the body and returns the raw
        /// response headers for ProcessResult to parse.
        /// </summary>
        public Task PostDataAsync(Uri uri, byte[] postData)
        {
            if (postData == null) { throw new ArgumentNullException("postData cant be null"); }
            if (uri == null) { throw new ArgumentNullException("uri cant be null"); }

            var newHeaders = AddOutgoingCookies(uri, headers);

            this.CallState = WebClientState.PostingData;

            // An exception thrown inside this lambda, from the client or from parsing, surfaces
            // only through the returned Task.
            return Task.Run(() =>
            {
                var webClient = new LoginAssist.WebClient(uri.OriginalString, userAgent, newHeaders);

                ProcessResult(uri, webClient.HttpPost(postData, ReturnData));
            });
        }

        /// <summary>
        /// Follows the same path as PostDataAsync, except that HttpGet is used and there is no
        /// request body.
        /// </summary>
        public Task GetDataAsync(Uri uri)
        {
            if (uri == null) { throw new ArgumentNullException("uri cant be null"); }

            var newHeaders = AddOutgoingCookies(uri, headers);

            this.CallState = WebClientState.PostingData;

            return Task.Run(() =>
            {
                var webClient = new LoginAssist.WebClient(uri.OriginalString, userAgent, newHeaders);

                ProcessResult(uri, webClient.HttpGet(ReturnData));
            });
        }
        #endregion

        #region Implementation

        private string AddOutgoingCookies(Uri uri, string headers)
        {
            var returnValue = headers;

            var cookies = this.cookieContainer.GetCookieHeader(uri);

            if (!string.IsNullOrWhiteSpace(cookies))
            {
                var returnValueBuilder = new System.Text.StringBuilder();

                returnValueBuilder.Append(headers.TrimEnd());
                returnValueBuilder.Append("\r\n");
                returnValueBuilder.Append("Cookie: ");
                returnValueBuilder.Append(cookies);
                returnValueBuilder.Append("\r\n");

                returnValue = returnValueBuilder.ToString();
            }
            return returnValue;
        }

        /// <summary>
        /// Sets the failure defaults first (Completed, no status code, "No response") and
        /// overwrites them only when parsing succeeds. The header text is split on CR or LF with
        /// empties dropped, so "HTTP/1.1 200 OK\r\nSet-Cookie: a=1\r\n" yields "HTTP/1.1 200 OK"
        /// and "Set-Cookie: a=1".
        /// </summary>
        private void ProcessResult(Uri uri, string responseHeaders)
        {
            this.responseHeaders.Clear();

            CallState = WebClientState.Completed;

            this.HttpStatusCode = null;
            this.HttpReasonPhrase = "No response";

            var headers = new System.Collections.Generic.List<string>();

            if (!string.IsNullOrEmpty(responseHeaders))
            {
                headers.AddRange(responseHeaders.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

                if (headers.Count > 0)
                {
                    var statusLine = headers[0];

                    headers.RemoveAt(0);

                    // The split is limited to three parts so that the reason phrase keeps its
                    // spaces: "HTTP/1.1 404 Not Found" gives "HTTP/1.1", "404" and "Not Found". A
                    // status line with no phrase, such as "HTTP/1.1 200", gives two parts and is
                    // treated as unrecognized.
                    var statusParts = statusLine.Split(" \t".ToCharArray(), 3, StringSplitOptions.RemoveEmptyEntries);

                    if (statusParts.Length < 3)
                    {
                        this.HttpReasonPhrase = "Unrecognized response";
                    }
                    else
                    {
                        var statusCodeValue = -1;
                        // The code must parse as an int and also be a defined HttpStatusCode
                        // member. A number such as 299 is rejected here.
                        if (!int.TryParse(statusParts[1], out statusCodeValue)
                            || !Enum.IsDefined(typeof(HttpStatusCode), statusCodeValue))
                        {
                            this.HttpReasonPhrase = "Unrecognized status line";
                        }
                        else
                        {
                            this.HttpStatusCode = (HttpStatusCode)statusCodeValue;
                            this.HttpReasonPhrase = statusParts[2];

                            // Header lines are passed on for cookie handling only when the status
                            // line was valid.
                            foreach (var header in headers)
                            {
                                this.responseHeaders.Add(uri.OriginalString, header);

                            }

                            // HttpStatusCode.Ambiguous is 300, so only codes from 200 to 299 count
                            // as success.
                            if (this.HttpStatusCode.HasValue && this.HttpStatusCode.Value >= System.Net.HttpStatusCode.OK && this.HttpStatusCode.Value < System.Net.HttpStatusCode.Ambiguous)
                            {
                                CallState = WebClientState.Succeeded;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
