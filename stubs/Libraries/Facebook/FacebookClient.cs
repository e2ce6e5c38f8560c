// Stand-in for the Facebook C# SDK's sign-in part (Facebook): the login dialog's URL built from the
// caller's parameters, and reading the access token (or the error) off the URL the dialog redirects
// to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Facebook
{
    public class FacebookClient
    {
        private const string LoginDialogUrl = "https://www.facebook.com/dialog/oauth";

        /// <summary>The app gives its app id here; the login URL takes it from the parameters.</summary>
        public FacebookClient(string appId)
        {
        }

        /// <summary>The login dialog's URL with the parameters as its query.</summary>
        public Uri GetLoginUrl(Dictionary<string, object> parameters)
        {
            string query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));
            return new Uri(LoginDialogUrl + "?" + query);
        }

        /// <summary>
        /// True when the URL is a sign-in result: its fragment or query names an access_token
        /// (success) or an error (failure).
        /// </summary>
        public bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult facebookOAuthResult)
        {
            facebookOAuthResult = null;
            var values = HttpUtility.ParseQueryString(url.Query.TrimStart('?'));
            values.Add(HttpUtility.ParseQueryString(url.Fragment.TrimStart('#')));
            if (values["access_token"] != null)
            {
                facebookOAuthResult = new FacebookOAuthResult { IsSuccess = true, AccessToken = values["access_token"] };
            }
            else if (values["error"] != null)
            {
                facebookOAuthResult = new FacebookOAuthResult { IsSuccess = false };
            }

            return facebookOAuthResult != null;
        }
    }

    public class FacebookOAuthResult
    {
        public bool IsSuccess { get; internal set; }

        public string AccessToken { get; internal set; }
    }
}
