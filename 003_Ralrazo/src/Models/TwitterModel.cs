/*
 * Signs users into Twitter with xAuth through one shared TweetSharp TwitterService and, if asked,
 * follows a fixed account once signed in. When following is requested, the token reply goes
 * through CallbackWithFollow. That handler authenticates the shared service, starts the follow,
 * then passes the token and response to the caller's callback, which is held in a static field.
 */
using Hammock;
using Hammock.Authentication.OAuth;
using Hammock.Web;
using TweetSharp;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using NativeBridge;

namespace Ralrazo.Models
{
    public class TwitterModel
    {
        private static readonly byte[] TwitterConsumerKey = { 0 };
        private static readonly byte[] TwitterConsumerSecret = { 0 };

        private const string RalrazoUsername = "photoappofficial";
        /// <summary>
        /// Created lazily on first use and shared by every caller. AuthenticateWith in
        /// CallbackWithFollow changes it for all of them.
        /// </summary>
        private static TwitterService _twitterService;

        public static TwitterService GetTwitterService()
        {
            if (_twitterService == null)
            {
                _twitterService = new TwitterService(KeyUtil.getRalrazoString(TwitterConsumerKey), KeyUtil.getRalrazoString(TwitterConsumerSecret));
            }

            return _twitterService;
        }

        public void GetTwitterToken(string username, string password, bool followRalrazo, Action<OAuthAccessToken, TwitterResponse> callback)
        {
            var twitterService = GetTwitterService();
            // The caller's callback is used directly unless following is requested.
            Action<OAuthAccessToken, TwitterResponse> twitterCallback = followRalrazo
                                                                            ? CallbackWithFollow
                                                                            : callback;
            twitterService.GetAccessTokenWithXAuth(username, password, twitterCallback);
            
            if (followRalrazo)
            {
                // Kept for CallbackWithFollow, which calls it and then clears it.
                Callback = callback;
            }
        }

        private static Action<OAuthAccessToken, TwitterResponse> Callback;
        private void CallbackWithFollow(OAuthAccessToken token, TwitterResponse response)
        {
            // A null token means sign-in failed: the follow is skipped, but the caller still
            // receives the response.
            if (token != null)
            {
                var twitterService = GetTwitterService();

                // Later calls on the shared service, including the follow below, act as the newly
                // signed-in user.
                twitterService.AuthenticateWith(token.Token, token.TokenSecret);

                FollowRalrazo();
            }
            Callback(token, response);
            Callback = null;
        }

        private void FollowRalrazo()
        {
            var followUserOptions = new FollowUserOptions { ScreenName = RalrazoUsername };
            GetTwitterService().FollowUser(followUserOptions, FollowRalrazoCallback);
        }

        private void FollowRalrazoCallback(TwitterUser arg1, TwitterResponse arg2)
        {

        }
    }
}
