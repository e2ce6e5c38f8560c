/*
 * Wraps a web client. Initialize sets the user agent, headers and cookie container; then
 * GetDataAsync or PostDataAsync run a call, whose state, HTTP status, reason phrase and text body
 * are read from the properties.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Ralrazo.NewCore
{
    public interface IWebClientHelper
    {
        WebClientState CallState { get; }

        string HttpReasonPhrase { get; }
        HttpStatusCode? HttpStatusCode { get; }

        string ReturnDataAsString { get; }

        Task PostDataAsync(Uri uri, byte[] postData);
        Task GetDataAsync(Uri uri);

        void Initialize(string userAgent, string headers, CookieContainer cookieContainer);
    }
}
