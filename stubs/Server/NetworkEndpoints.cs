// Stand-in for the sign-in and graph services of the networks the app links, under the paths the app
// and the library stand-ins name them by (the Host and the tests send those hosts' requests here):
// Facebook's login dialog and Graph (me, its pages, its picture), the xAuth sign-in Twitter and Tumblr
// share with their follow calls and Twitter's profile, Flickr's request token, authorize page and
// access token, and the Foursquare and VKontakte authorize pages. Each grants a token for any non-empty
// input (xAuth: see NetworkState.XAuthSignIn); a browser sign-in ends in a redirect to the app's
// callback address carrying the token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class NetworkEndpoints
    {
        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet("/dialog/oauth", context => FacebookDialog(context, state));
            routes.MapGet("/me", context => FacebookMe(context, state));
            routes.MapGet("/me/accounts", context => FacebookPages(context, state));
            routes.MapGet("/me/picture", context => FacebookPicture(context, state));
            routes.MapPost("/oauth/access_token", context => XAuth(context, state));
            routes.MapPost("/1.1/friendships/create.json", context => TwitterFollow(context, state));
            routes.MapGet("/1.1/account/verify_credentials.json", context => TwitterProfile(context, state));
            routes.MapGet("/profile_images/{file}", context => TwitterPicture(context, state));
            routes.MapPost("/v2/user/follow", context => TumblrFollow(context, state));
            routes.MapGet("/services/oauth/request_token", context => FlickrRequestToken(context, state));
            routes.MapGet("/services/oauth/authorize", context => FlickrAuthorize(context, state));
            routes.MapPost("/services/oauth/access_token", context => FlickrAccessToken(context, state));
            routes.MapGet("/oauth2/authenticate", context => ImplicitGrant(context, state, "foursquare"));
            routes.MapGet("/authorize", context => ImplicitGrant(context, state, "vkontakte"));
            foreach (string callback in new[] { "/api/fb/authorize/", "/foursquare/oauth_callback/", "/blank.html" })
            {
                routes.MapGet(callback, context => Page(context, 200, "Signed in", "You can go back to the app."));
            }
        }

        /// <summary>
        /// ?app_id (or client_id), redirect_uri and email: a redirect to redirect_uri#access_token=
        /// for the Facebook account of that e-mail address. Without an e-mail address, the sign-in form:
        /// the query's values as hidden fields and an empty email field, sent back here.
        /// </summary>
        private static Task FacebookDialog(HttpContext context, ServerState state)
        {
            IQueryCollection query = context.Request.Query;
            string redirect = query["redirect_uri"];
            if (string.IsNullOrEmpty(redirect) || (string.IsNullOrEmpty(query["app_id"]) && string.IsNullOrEmpty(query["client_id"])))
            {
                return Page(context, 400, "Sign-in failed", "The app's id and its redirect_uri are needed.");
            }

            string token = state.Networks.FacebookSignIn(query["email"]);
            if (token != null)
            {
                return Redirect(context, redirect + "#access_token=" + token);
            }

            StringBuilder form = new StringBuilder("<form method=\"get\" action=\"/dialog/oauth\">");
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in query.Where(f => f.Key != "email"))
            {
                form.Append("<input type=\"hidden\" name=\"").Append(WebUtility.HtmlEncode(field.Key))
                    .Append("\" value=\"").Append(WebUtility.HtmlEncode(field.Value.ToString())).Append("\"/>");
            }

            form.Append("<input type=\"text\" name=\"email\" value=\"\"/><input type=\"submit\" value=\"Sign in\"/></form>");
            return Page(context, 200, "Facebook sign-in", "Enter the e-mail address of your Facebook account.", form.ToString());
        }

        private static Task GraphError(HttpContext context)
        {
            context.Response.StatusCode = 400;
            return context.Response.WriteAsJsonAsync(new { error = new { message = "The access token is not valid." } });
        }

        /// <summary>
        /// ?access_token and fields (default id,name): the account's id, and its name and email when
        /// the fields name them.
        /// </summary>
        private static Task FacebookMe(HttpContext context, ServerState state)
        {
            FacebookAccountRecord account = state.Networks.FacebookAccountOf(context.Request.Query["access_token"]);
            if (account == null)
            {
                return GraphError(context);
            }

            string fields = context.Request.Query["fields"];
            string[] names = (string.IsNullOrEmpty(fields) ? "id,name" : fields).Split(',');
            Dictionary<string, string> me = new Dictionary<string, string> { { "id", account.Id } };
            if (names.Contains("name"))
            {
                me["name"] = account.Name;
            }

            if (names.Contains("email"))
            {
                me["email"] = account.Email;
            }

            return context.Response.WriteAsJsonAsync(me);
        }

        /// <summary>
        /// ?access_token: {data: [{id, name, access_token}]}, the pages the account manages.
        /// </summary>
        private static Task FacebookPages(HttpContext context, ServerState state)
        {
            FacebookAccountRecord account = state.Networks.FacebookAccountOf(context.Request.Query["access_token"]);
            if (account == null)
            {
                return GraphError(context);
            }

            return context.Response.WriteAsJsonAsync(new { data = new[] { new { id = account.PageId, name = account.PageName, access_token = account.PageToken } } });
        }

        /// <summary>
        /// ?access_token, width, height: the account's picture, a JPEG as wide as the smaller of them
        /// (50 when neither is given).
        /// </summary>
        private static Task FacebookPicture(HttpContext context, ServerState state)
        {
            FacebookAccountRecord account = state.Networks.FacebookAccountOf(context.Request.Query["access_token"]);
            if (account == null)
            {
                return GraphError(context);
            }

            int width;
            int height;
            int size = Math.Min(int.TryParse(context.Request.Query["width"], out width) ? width : 50, int.TryParse(context.Request.Query["height"], out height) ? height : 50);
            return Jpeg(context, Images.Avatar(long.Parse(account.Id), Math.Clamp(size, 1, 640)));
        }

        /// <summary>
        /// The oauth_* values of the request's OAuth Authorization header.
        /// </summary>
        private static Dictionary<string, string> OAuthValues(HttpContext context)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string header = context.Request.Headers.Authorization.ToString();
            if (header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                foreach (Match match in Regex.Matches(header, "([A-Za-z_]+)=\"([^\"]*)\""))
                {
                    values[match.Groups[1].Value] = Uri.UnescapeDataString(match.Groups[2].Value);
                }
            }

            return values;
        }

        private static string OAuthValue(HttpContext context, string name)
        {
            string value;
            return OAuthValues(context).TryGetValue(name, out value) ? value : null;
        }

        private static async Task<string> FormValue(HttpContext context, string name)
        {
            if (!context.Request.HasFormContentType)
            {
                return null;
            }

            IFormCollection form = await context.Request.ReadFormAsync();
            return form[name].ToString();
        }

        /// <summary>
        /// Form x_auth_mode=client_auth, x_auth_username, x_auth_password, signed with a consumer key:
        /// oauth_token, oauth_token_secret and screen_name as a form, or 401 with the reason as text.
        /// </summary>
        private static async Task XAuth(HttpContext context, ServerState state)
        {
            if (!context.Request.HasFormContentType || string.IsNullOrEmpty(OAuthValue(context, "oauth_consumer_key")))
            {
                await Text(context, 400, "The request must be a form signed with a consumer key.");
                return;
            }

            IFormCollection form = await context.Request.ReadFormAsync();
            if (form["x_auth_mode"] != "client_auth")
            {
                await Text(context, 400, "x_auth_mode must be client_auth.");
                return;
            }

            string username = form["x_auth_username"].ToString().Trim();
            NetworkTokenRecord token = state.Networks.XAuthSignIn(username, form["x_auth_password"]);
            if (token == null)
            {
                await Text(context, 401, "The user name or password is not right.");
                return;
            }

            await Text(context, 200, "oauth_token=" + token.Token + "&oauth_token_secret=" + token.Secret + "&screen_name=" + Uri.EscapeDataString(token.Account),
                "application/x-www-form-urlencoded");
        }

        private static Task TokenError(HttpContext context)
        {
            context.Response.StatusCode = 401;
            return context.Response.WriteAsJsonAsync(new { error = "The access token is not valid." });
        }

        /// <summary>
        /// Signed with an xAuth token, form screen_name: the account follows that name; answers the
        /// followed user.
        /// </summary>
        private static async Task TwitterFollow(HttpContext context, ServerState state)
        {
            XAuthAccountRecord account = state.Networks.XAuthAccountOf(OAuthValue(context, "oauth_token"));
            if (account == null)
            {
                await TokenError(context);
                return;
            }

            string screenName = (await FormValue(context, "screen_name") ?? "").Trim();
            if (screenName.Length == 0)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsJsonAsync(new { error = "screen_name is needed." });
                return;
            }

            state.Networks.Follow(account, screenName);
            await context.Response.WriteAsJsonAsync(new { screen_name = screenName, following = true });
        }

        /// <summary>
        /// Signed with an xAuth token: the account's id, screen_name and profile_image_url.
        /// </summary>
        private static Task TwitterProfile(HttpContext context, ServerState state)
        {
            XAuthAccountRecord account = state.Networks.XAuthAccountOf(OAuthValue(context, "oauth_token"));
            if (account == null)
            {
                return TokenError(context);
            }

            return context.Response.WriteAsJsonAsync(new
            {
                id = account.Id,
                screen_name = account.Username,
                profile_image_url = Api.BaseUrl(context) + "/profile_images/" + account.Id + ".jpg",
            });
        }

        /// <summary>
        /// (xAuth account id).jpg: that account's picture.
        /// </summary>
        private static Task TwitterPicture(HttpContext context, ServerState state)
        {
            string file = (string)context.Request.RouteValues["file"];
            long id;
            if (!file.EndsWith(".jpg") || !long.TryParse(file.Substring(0, file.Length - 4), out id) || state.Networks.FindXAuthAccount(id) == null)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }

            return Jpeg(context, Images.Avatar(id, 128));
        }

        /// <summary>
        /// Signed with an xAuth token, form url: the account follows that blog.
        /// </summary>
        private static async Task TumblrFollow(HttpContext context, ServerState state)
        {
            XAuthAccountRecord account = state.Networks.XAuthAccountOf(OAuthValue(context, "oauth_token"));
            if (account == null)
            {
                await TokenError(context);
                return;
            }

            string url = (await FormValue(context, "url") ?? "").Trim();
            if (url.Length == 0)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsJsonAsync(new { error = "url is needed." });
                return;
            }

            state.Networks.Follow(account, url);
            await context.Response.WriteAsJsonAsync(new { followed = url });
        }

        /// <summary>
        /// Signed with a consumer key and an oauth_callback: a request token and its secret as a form.
        /// </summary>
        private static Task FlickrRequestToken(HttpContext context, ServerState state)
        {
            string callback = OAuthValue(context, "oauth_callback");
            if (string.IsNullOrEmpty(OAuthValue(context, "oauth_consumer_key")) || string.IsNullOrEmpty(callback))
            {
                return Text(context, 400, "The request must be signed with a consumer key and name an oauth_callback.");
            }

            NetworkTokenRecord token = state.Networks.FlickrRequestToken(callback);
            return Text(context, 200, "oauth_callback_confirmed=true&oauth_token=" + token.Token + "&oauth_token_secret=" + token.Secret,
                "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// ?oauth_token (a request token): a redirect to its callback with oauth_token and a new
        /// oauth_verifier.
        /// </summary>
        private static Task FlickrAuthorize(HttpContext context, ServerState state)
        {
            NetworkTokenRecord token = state.Networks.FlickrAuthorize(context.Request.Query["oauth_token"]);
            if (token == null)
            {
                return Page(context, 400, "Authorization failed", "This request token is not known, or was used already.");
            }

            return Redirect(context, token.Callback + (token.Callback.Contains("?") ? "&" : "?") + "oauth_token=" + token.Token + "&oauth_verifier=" + token.Verifier);
        }

        /// <summary>
        /// Signed with an authorized request token and its oauth_verifier: an access token and its
        /// secret as a form.
        /// </summary>
        private static Task FlickrAccessToken(HttpContext context, ServerState state)
        {
            NetworkTokenRecord token = state.Networks.FlickrAccessToken(OAuthValue(context, "oauth_token"), OAuthValue(context, "oauth_verifier"));
            if (token == null)
            {
                return Text(context, 401, "The request token or its verifier is not right.");
            }

            return Text(context, 200, "oauth_token=" + token.Token + "&oauth_token_secret=" + token.Secret, "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// ?client_id and redirect_uri (Foursquare's and VKontakte's sign-in): a redirect to
        /// redirect_uri#access_token= with a new token.
        /// </summary>
        private static Task ImplicitGrant(HttpContext context, ServerState state, string network)
        {
            string redirect = context.Request.Query["redirect_uri"];
            if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(context.Request.Query["client_id"]))
            {
                return Page(context, 400, "Sign-in failed", "The app's client_id and its redirect_uri are needed.");
            }

            return Redirect(context, redirect + "#access_token=" + state.Networks.GrantToken(network));
        }

        private static Task Redirect(HttpContext context, string location)
        {
            context.Response.StatusCode = 302;
            context.Response.Headers.Location = location;
            return Task.CompletedTask;
        }

        private static Task Page(HttpContext context, int status, string title, string text, string form = "")
        {
            return Text(context, status, "<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + text + "</p>" + form + "</body></html>",
                "text/html; charset=utf-8");
        }

        private static Task Text(HttpContext context, int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength = body.Length;
            return context.Response.Body.WriteAsync(body).AsTask();
        }

        private static Task Jpeg(HttpContext context, byte[] jpeg)
        {
            context.Response.ContentType = "image/jpeg";
            context.Response.ContentLength = jpeg.Length;
            return context.Response.Body.WriteAsync(jpeg).AsTask();
        }
    }
}
