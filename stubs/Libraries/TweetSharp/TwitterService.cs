// Stand-in for TweetSharp's TwitterService: xAuth sign-in, following a user and reading the signed-in
// user's profile, as OAuth 1.0a requests to api.twitter.com. Each callback runs when the answer
// comes, off the calling thread.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Hammock.Authentication.OAuth;
using Hammock.Web;

namespace TweetSharp
{
    public class TwitterService
    {
        private const string Authority = "https://api.twitter.com/";

        private readonly string consumerKey;
        private readonly string consumerSecret;
        private string token;
        private string tokenSecret;

        public TwitterService(string consumerKey, string consumerSecret)
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public void AuthenticateWith(string token, string tokenSecret)
        {
            this.token = token;
            this.tokenSecret = tokenSecret;
        }

        /// <summary>The token is null when the answer carries none; the response then holds the answer's text.</summary>
        public void GetAccessTokenWithXAuth(string username, string password, Action<OAuthAccessToken, TwitterResponse> action)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("x_auth_mode", "client_auth"),
                new KeyValuePair<string, string>("x_auth_password", password),
                new KeyValuePair<string, string>("x_auth_username", username)
            };
            Send("POST", "oauth/access_token", parameters, null, null).ContinueWith(task =>
            {
                var values = HttpUtility.ParseQueryString(task.Result.Response ?? "");
                OAuthAccessToken accessToken = null;
                if (task.Result.StatusCode == 200 && values["oauth_token"] != null && values["oauth_token_secret"] != null)
                {
                    accessToken = new OAuthAccessToken
                    {
                        Token = values["oauth_token"],
                        TokenSecret = values["oauth_token_secret"],
                        ScreenName = values["screen_name"]
                    };
                }

                action(accessToken, task.Result);
            });
        }

        public void FollowUser(FollowUserOptions options, Action<TwitterUser, TwitterResponse> action)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("screen_name", options.ScreenName)
            };
            Send("POST", "1.1/friendships/create.json", parameters, token, tokenSecret)
                .ContinueWith(task => action(ReadUser(task.Result), task.Result));
        }

        public void GetUserProfile(GetUserProfileOptions options, Action<TwitterUser, TwitterResponse> action)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("include_entities", options.IncludeEntities ? "true" : "false")
            };
            Send("GET", "1.1/account/verify_credentials.json", parameters, token, tokenSecret)
                .ContinueWith(task => action(ReadUser(task.Result), task.Result));
        }

        private async Task<TwitterResponse> Send(string method, string path, List<KeyValuePair<string, string>> parameters,
            string userToken, string userTokenSecret)
        {
            string url = Authority + path;
            string authorization = OAuthSigner.AuthorizationHeader(method, url, parameters, consumerKey, consumerSecret,
                userToken, userTokenSecret, null, null, "1.0");
            HttpAnswer answer = await Http.Send(method, url, parameters, authorization, null);
            return new TwitterResponse
            {
                StatusCode = answer.Status,
                Response = answer.Body.Length > 0 ? Encoding.UTF8.GetString(answer.Body) : null
            };
        }

        /// <summary>The user in a successful JSON answer; null for anything else.</summary>
        private static TwitterUser ReadUser(TwitterResponse response)
        {
            if (response.StatusCode != 200 || response.Response == null)
            {
                return null;
            }

            try
            {
                using (JsonDocument json = JsonDocument.Parse(response.Response))
                {
                    JsonElement image;
                    // Only profile_image_url is read from the JSON, and every other field of the
                    // user is left unset, whereas TweetSharp's TwitterUser fills its other fields,
                    // such as the screen name, from the same answer.
                    return new TwitterUser
                    {
                        ProfileImageUrl = json.RootElement.TryGetProperty("profile_image_url", out image) ? image.GetString() : null
                    };
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class TwitterResponse
    {
        /// <summary>
        /// The status is internal here, so a caller outside this assembly sees no status code,
        /// whereas TweetSharp's TwitterResponse makes StatusCode public as an HttpStatusCode.
        /// </summary>
        internal int StatusCode { get; set; }

        /// <summary>The text of the service's answer.</summary>
        public string Response { get; internal set; }
    }

    public class OAuthAccessToken
    {
        public string Token { get; set; }

        public string TokenSecret { get; set; }

        public string ScreenName { get; set; }
    }

    public class TwitterUser
    {
        public string ProfileImageUrl { get; set; }
    }

    public class FollowUserOptions
    {
        public string ScreenName { get; set; }
    }

    public class GetUserProfileOptions
    {
        public bool IncludeEntities { get; set; }
    }
}
