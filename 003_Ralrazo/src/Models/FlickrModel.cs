/*
 * Runs Flickr's three-step OAuth 1.0 login in two asynchronous halves that share static state.
 * GetLoginUri fetches a request token and keeps its token and secret in static fields. It then
 * hands the caller an authorize URI. After the user approves, GetAccessToken takes the redirected
 * callback URI, pulls out the verifier, and trades it with the saved request token for an access
 * token and secret. GetLoginUri must finish before GetAccessToken starts. Because each pending
 * callback sits in one static field, only one login of each kind can be in flight at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using Hammock;
using Hammock.Authentication.OAuth;
using Hammock.Web;
using NativeBridge;

namespace Ralrazo.Models
{
    public class FlickrModel
    {
        #region Private fields
        private const string RequestTokenUri = "https://www.flickr.com/services/oauth/request_token";

        private const string AuthorizeUri = "https://www.flickr.com/services/oauth/authorize";

        private const string OAuthVersion = "1.0";

        /// <summary>
        /// Redirect target sent with the request token. After approval the user's browser returns
        /// here with the token and verifier in the query.
        /// </summary>
        private const string RequestTokenCallbackUrl =
            "ralrazo://flickr_callback";

        /// <summary>
        /// Consumer key and secret are kept as bytes and turned into strings by
        /// KeyUtil.getRalrazoString at each use.
        /// </summary>
        private static readonly byte[] FlickrApiKey = { 0 };
        private static readonly byte[] FlickrApiSecret = { 0 };

        /// <summary>
        /// Request token and secret from the first leg. GetAccessToken reads them to sign the
        /// exchange, so they must survive between the two calls.
        /// </summary>
        private static string oAuthTokenKey;

        private static string tokenSecret;
        #endregion

        #region Private methods

        private static OAuthWebQuery GetRequestTokenQuery()
        {
            // Signs with HMAC-SHA1 and sends the OAuth parameters in the Authorization header. The
            // callback URL goes into this first request so the provider knows where to send the
            // user.
            var workflow = new OAuthWorkflow
            {
                ConsumerKey = KeyUtil.getRalrazoString(FlickrApiKey),
                ConsumerSecret = KeyUtil.getRalrazoString(FlickrApiSecret),
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                RequestTokenUrl = RequestTokenUri,
                Version = OAuthVersion,
                CallbackUrl = RequestTokenCallbackUrl
            };
            var info = workflow.BuildRequestTokenInfo(WebMethod.Get);
            return new OAuthWebQuery(info, false) { HasElevatedPermissions = true, SilverlightUserAgentHeader = "Hammock" };
        }

        /// <summary>
        /// Caller's continuation for GetLoginUri; the response handler clears it after one use.
        /// </summary>
        private static Action<Uri> uriCallback;
        public static void GetLoginUri(Action<Uri> callback)
        {
            uriCallback = callback;
            var requestTokenQuery = GetRequestTokenQuery();
            // The result comes back through the QueryResponse event, handled by
            // requestTokenQuery_QueryResponse, not as a return value.
            requestTokenQuery.RequestAsync(RequestTokenUri, null);
            requestTokenQuery.QueryResponse += requestTokenQuery_QueryResponse;
        }

        /// <summary>
        /// Splits a form-encoded string on '&amp;', keeps pieces that contain '=', strips '?' from
        /// names and URL-decodes values; e.g. "?a=1&amp;b=x%20y" gives a → "1" and b → "x y". Only
        /// the text between the first and second '=' becomes the value. A repeated name throws from
        /// Dictionary.Add.
        /// </summary>
        public static Dictionary<string, string> GetQueryParameters(string response)
        {
            var ht = new Dictionary<string, string>();
            var qsComponents = response.Split(new[] { '&' });

            foreach (var qs in qsComponents.Where(item => item.Contains("=")).Select(item => item.Split(new[] { '=' })))
            {
                // remove all question marks from the parameter name
                if (qs[0].Contains("?"))
                {
                    qs[0] = qs[0].Replace("?", "");
                }

                ht.Add(qs[0], HttpUtility.UrlDecode(qs[1]));
            }

            return ht;
        }

        private static void requestTokenQuery_QueryResponse(object sender, WebQueryResponseEventArgs e)
        {
            try
            {
                var reader = new StreamReader(e.Response);
                var content = reader.ReadToEnd();
                var parameters = GetQueryParameters(content);
                // A body without these keys throws KeyNotFoundException, which the catch turns
                // into a null URI.
                oAuthTokenKey = parameters["oauth_token"];
                tokenSecret = parameters["oauth_token_secret"];

                // perms=write asks the user to grant write permission during authorization.
                var uri = string.Format("{0}?oauth_token={1}&perms=write", AuthorizeUri, oAuthTokenKey);

                // Swaps the www host for the m host before handing the URI to the caller.
                uriCallback(new Uri(uri.Replace("www.flickr.com", "m.flickr.com")));
            }
            catch (Exception)
            {
                // Any failure, such as an unreadable stream or a missing key, reaches the caller
                // as a null URI.
                uriCallback(null);
            }
            finally
            {
                // Cleared so the continuation runs once per GetLoginUri.
                uriCallback = null;
            }
        }

        private static Action<string, string> accessTokenCallback;

        /// <summary>
        /// Expects the callback URI the user was redirected to. A missing oauth_verifier throws
        /// KeyNotFoundException straight to the caller, not through the callback.
        /// </summary>
        public static void GetAccessToken(Uri uri, Action<string, string> callback)
        {
            accessTokenCallback = callback;
            var parameters = GetQueryParameters(uri.ToString());
            var verifyKey = parameters["oauth_verifier"];

            GetAccessToken(verifyKey);
        }

        private static void GetAccessToken(string verifyPin)
        {
            // AccessToken credentials combine the consumer pair, the saved request token and
            // secret, and the verifier. Without an earlier GetLoginUri the token fields are null.
            var credentials = new OAuthCredentials
            {
                Type = OAuthType.AccessToken,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                ConsumerKey = KeyUtil.getRalrazoString(FlickrApiKey),
                ConsumerSecret = KeyUtil.getRalrazoString(FlickrApiSecret),
                Token = oAuthTokenKey,
                TokenSecret = tokenSecret,
                Verifier = verifyPin,
                Version = OAuthVersion
            };

            var restClient = new RestClient { Authority = "https://www.flickr.com/services/oauth", HasElevatedPermissions = true };

            var request = new RestRequest
            {
                Credentials = credentials,
                Path = "/access_token",
                Method = WebMethod.Post
            };

            restClient.BeginRequest(request, new RestCallback(AccessTokenRequestCallback));
        }

        /// <summary>
        /// Callback for the obtaining of access token
        /// </summary>
        private static void AccessTokenRequestCallback(RestRequest request, RestResponse response, object obj)
        {
            try
            {
                var content = response.Content;

                // The reply body is form-encoded like the request-token reply. The caller gets the
                // final token and secret, or null for both on any failure.
                var parameters = GetQueryParameters(content);
                var authToken = parameters["oauth_token"];
                var authTokenSecret = parameters["oauth_token_secret"];

                accessTokenCallback(authToken, authTokenSecret);
            }
            catch (Exception)
            {
                accessTokenCallback(null, null);
            }
            finally
            {
                accessTokenCallback = null;
            }
        }

        #endregion
    }
}
