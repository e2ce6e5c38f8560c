/*
 * Signs a user into Tumblr with xAuth, trading a username and password for an OAuth access token
 * and secret, and can then follow a fixed blog for them. GetTumblrToken saves the username in
 * settings and posts the credentials. GetTumblrTokenCallback parses the form-encoded reply and
 * hands it to the stored view-model callback. If following was requested and both tokens came
 * back, it then calls FollowRalrazoBlog, which reads the tokens from App.SettingsModel. The
 * callback and follow flag are instance fields, so one instance handles one sign-in at a time.
 */
using System;
using System.Linq;
using System.Web;
using Hammock.Authentication.OAuth;
using Hammock.Silverlight.Compat;
using Hammock.Web;
using Hammock;
using NativeBridge;

namespace Ralrazo.Models
{
    public class TumblrModel
    {
        private const string TumblrAuthorityUrl = "https://www.tumblr.com";
        private const string TumblrOAuthVersion = "1.0";
        
        /// <summary>
        /// Consumer key and secret as bytes, turned into strings by KeyUtil.getRalrazoString for
        /// each signed request.
        /// </summary>
        private static readonly byte[] TumblrConsumerKey = { 0 };
        
        private static readonly byte[] TumblrConsumerSecret = { 0 };

        private Action<NameValueCollection, RestResponse> viewModelCallback;
        /// <summary>
        /// The username is written to settings before the request is sent, so it is stored even
        /// when sign-in fails.
        /// </summary>
        public void GetTumblrToken(string username, string password, bool shouldFollow, Action<NameValueCollection, RestResponse> callback)
        {
            followBlog = shouldFollow;
            App.SettingsModel.TumblrUserName = username;
            // No token exists yet, so this request is signed with the consumer pair only.
            var restClient = new RestClient
                                 { Authority = TumblrAuthorityUrl, HasElevatedPermissions = true,
                                 Credentials = new OAuthCredentials
                                     {
                                         ConsumerKey = KeyUtil.getRalrazoString(TumblrConsumerKey),
                                         ConsumerSecret = KeyUtil.getRalrazoString(TumblrConsumerSecret),
                                         SignatureMethod = OAuthSignatureMethod.HmacSha1,
                                         ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                                         Version = TumblrOAuthVersion
                                     },
                                 Method = WebMethod.Post
                             };

            
            var request = new RestRequest
            {
                Path = "oauth/access_token"
            };

            // client_auth mode with username and password asks for an access token directly, with
            // no browser redirect or request-token step.
            request.AddParameter("x_auth_mode", "client_auth");
            request.AddParameter("x_auth_username", username);
            request.AddParameter("x_auth_password", password);

            viewModelCallback = callback;
            restClient.BeginRequest(request, GetTumblrTokenCallback);
        }

        private void GetTumblrTokenCallback(RestRequest request, RestResponse response, object userState)
        {
            // The reply body is form-encoded. On success param holds oauth_token and
            // oauth_token_secret; an error reply simply lacks them.
            string content = HttpUtility.UrlDecode(response.Content);
            NameValueCollection param = HttpUtility.ParseQueryString(content);

            // The view model is expected to store the tokens from param. FollowRalrazoBlog reads
            // them back from settings, so it must run after this call.
            viewModelCallback(param, response);
            viewModelCallback = null;

            // Following is skipped when the reply lacks either token, so a failed sign-in never
            // starts the follow request.
            if (followBlog && param.AllKeys.Contains("oauth_token") && param.AllKeys.Contains("oauth_token_secret"))
            {
                FollowRalrazoBlog();  
            }
        }

        private void FollowRalrazoBlog()
        {
            // ProtectedResource credentials sign the call with the user's access token and secret
            // as well as the consumer pair.
            var restClient = new RestClient
                                 {
                                     Authority = "https://api.tumblr.com/", HasElevatedPermissions = true,
                                     Credentials = new OAuthCredentials
                                         {
                                             ConsumerKey = KeyUtil.getRalrazoString(TumblrConsumerKey),
                                             ConsumerSecret = KeyUtil.getRalrazoString(TumblrConsumerSecret),
                                             SignatureMethod = OAuthSignatureMethod.HmacSha1,
                                             ParameterHandling = OAuthParameterHandling.HttpAuthorizationHeader,
                                             Version = TumblrOAuthVersion,
                                             Token = App.SettingsModel.TumblrAccessToken,
                                             TokenSecret = App.SettingsModel.TumblrTokenSecret,
                                             Type = OAuthType.ProtectedResource
                                         },
                                 Method = WebMethod.Post
                             };


            var request = new RestRequest
                              {
                                  Path = "v2/user/follow"
                              };

            // The blog to follow is passed as the url parameter of the POST.
            request.AddParameter("url", "http://blog.photo-app.example/");
            restClient.BeginRequest(request, FollowCallback);
        }

        private void FollowCallback(RestRequest request, RestResponse response, object userstate)
        {
            
        }

        /// <summary>
        /// Set by GetTumblrToken and read in GetTumblrTokenCallback to decide whether to follow.
        /// </summary>
        private bool followBlog;
    }
}
