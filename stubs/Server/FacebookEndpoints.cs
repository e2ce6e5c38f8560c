// Stand-in for the app's API server: its Facebook calls (linking and unlinking the user's Facebook
// account, sharing likes, signing up or in with Facebook, a password reset through Facebook, and the
// Facebook friends who use the app), read against the Facebook accounts of ServerState.Networks.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class FacebookEndpoints
    {
        private const string InvalidToken = "Your Facebook sign-in is no longer valid. Please sign in to Facebook again.";
        private const string LinkedToOther = "This Facebook account is linked to another Ralrazo account.";

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost(Api.Prefix + "fb/store_token/", context => StoreToken(context, state));
            routes.MapPost(Api.Prefix + "fb/clear_token/", context => ClearToken(context, state));
            routes.MapPost(Api.Prefix + "fb/enable_open_graph/", context => SetShareLikes(context, state, true));
            routes.MapPost(Api.Prefix + "fb/disable_open_graph/", context => SetShareLikes(context, state, false));
            routes.MapPost(Api.Prefix + "fb/open_graph_status/", context => ShareLikesStatus(context, state));
            routes.MapPost(Api.Prefix + "fb/fb_signup/", context => Signup(context, state));
            routes.MapPost(Api.Prefix + "fb/verify_access_token/", context => VerifyToken(context, state));
            routes.MapPost(Api.Prefix + "fb/find_friends/", context => FindFriends(context, state, false));
            routes.MapPost(Api.Prefix + "fb/nux_find_friends/", context => FindFriends(context, state, true));
        }

        private static async Task<string> FormToken(HttpContext context)
        {
            if (!context.Request.HasFormContentType)
            {
                return null;
            }

            IFormCollection form = await context.Request.ReadFormAsync();
            return form["fb_access_token"].ToString();
        }

        /// <summary>
        /// Signed in, form fb_access_token (share_to_facebook, fb_has_publish_actions): links that
        /// Facebook account to the user, in place of any other.
        /// </summary>
        private static async Task StoreToken(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            FacebookAccountRecord account = state.Networks.FacebookAccountOf(await FormToken(context));
            if (account == null)
            {
                await Api.Fail(context, InvalidToken);
                return;
            }

            if (!state.Networks.Link(account, user.Pk))
            {
                await Api.Fail(context, LinkedToOther);
                return;
            }

            await Api.Ok(context, null);
        }

        /// <summary>
        /// Signed in (form fb_access_token...): unlinks the user's Facebook account and stops sharing
        /// their likes.
        /// </summary>
        private static Task ClearToken(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            state.Networks.Unlink(user.Pk);
            return Api.Ok(context, null);
        }

        /// <summary>
        /// Signed in, signed {fb_access_token, ...}: the user's likes are shared to Facebook, or no
        /// longer.
        /// </summary>
        private static async Task SetShareLikes(HttpContext context, ServerState state, bool on)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                if (state.Networks.FacebookAccountOf(Api.GetString(body, "fb_access_token")) == null)
                {
                    await Api.Fail(context, InvalidToken);
                    return;
                }
            }

            state.Networks.SetShareLikes(user.Pk, on);
            await Api.Ok(context, null);
        }

        /// <summary>
        /// Signed in, signed (empty): "0" is "true" when the user's likes are shared, else "false".
        /// </summary>
        private static async Task ShareLikesStatus(HttpContext context, ServerState state)
        {
            UserRecord user = await Api.SignedUser(context, state);
            if (user == null)
            {
                return;
            }

            bool on = state.Networks.SharesLikes(user.Pk);
            await Api.Ok(context, writer => writer.WriteString("0", on ? "true" : "false"));
        }

        private static void WriteFacebookUser(Utf8JsonWriter writer, FacebookAccountRecord account)
        {
            writer.WriteStartObject("fb_me");
            writer.WriteString("name", account.Name);
            writer.WriteString("email", account.Email);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Signed {fb_access_token, device_id}. The user linked to that Facebook account is signed in
        /// (logged_in_user, as accounts/login). Otherwise fb_me {name, email} for the sign-up form, with
        /// a message when a user already has that e-mail address.
        /// </summary>
        private static async Task Signup(HttpContext context, ServerState state)
        {
            FacebookAccountRecord account;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                account = state.Networks.FacebookAccountOf(Api.GetString(body, "fb_access_token"));
            }

            if (account == null)
            {
                await Api.Fail(context, InvalidToken);
                return;
            }

            UserRecord linked = account.LinkedPk == 0 ? null : state.FindUser(account.LinkedPk);
            if (linked != null)
            {
                Api.SignIn(context, linked);
                await Api.Ok(context, writer => Api.WriteUser(writer, "logged_in_user", linked, state, context));
                return;
            }

            UserRecord sameEmail = state.FindUserByEmail(account.Email);
            await Api.Ok(context, writer =>
            {
                if (sameEmail != null)
                {
                    writer.WriteString("message", "An account already uses " + account.Email + ". Log in to it, or make a new account.");
                }

                WriteFacebookUser(writer, account);
            });
        }

        /// <summary>
        /// Signed {fb_access_token, user_id?, user_email?}: for the user linked to that Facebook account
        /// (who must be user_id when it is sent), a password reset token and the user, for
        /// accounts/change_password/.
        /// </summary>
        private static async Task VerifyToken(HttpContext context, ServerState state)
        {
            FacebookAccountRecord account;
            long? userId;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                account = state.Networks.FacebookAccountOf(Api.GetString(body, "fb_access_token"));
                userId = Api.GetLong(body, "user_id");
            }

            if (account == null)
            {
                await Api.Fail(context, InvalidToken);
                return;
            }

            UserRecord linked = account.LinkedPk == 0 ? null : state.FindUser(account.LinkedPk);
            if (linked == null)
            {
                await Api.Fail(context, "This Facebook account isn't linked to a Ralrazo account.");
                return;
            }

            if (userId.HasValue && userId.Value != linked.Pk)
            {
                await Api.Fail(context, LinkedToOther);
                return;
            }

            string token = state.NewResetToken(linked.Pk);
            await Api.Ok(context, writer =>
            {
                writer.WriteString("token", token);
                Api.WriteUser(writer, "user", linked, state, context);
            });
        }

        /// <summary>
        /// Form fb_access_token: the users linked to that account's Facebook friends (the signed-in user
        /// aside, and those who block them), as "users", or for the onboarding as "items" captioned
        /// with the friend's Facebook name.
        /// </summary>
        private static async Task FindFriends(HttpContext context, ServerState state, bool nux)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            FacebookAccountRecord account = state.Networks.FacebookAccountOf(await FormToken(context));
            if (account == null)
            {
                await Api.Fail(context, InvalidToken);
                return;
            }

            List<KeyValuePair<string, UserRecord>> found = new List<KeyValuePair<string, UserRecord>>();
            foreach (FacebookAccountRecord friend in state.Networks.FacebookFriends(account))
            {
                UserRecord user = friend.LinkedPk == 0 ? null : state.FindUser(friend.LinkedPk);
                if (user != null && user.Pk != account.LinkedPk && (viewer == null || (user.Pk != viewer.Pk && !state.IsBlocking(user.Pk, viewer.Pk))))
                {
                    found.Add(new KeyValuePair<string, UserRecord>(friend.Name, user));
                }
            }

            await Api.Ok(context, writer =>
            {
                if (!nux)
                {
                    Api.WriteUsers(writer, "users", found.Select(f => f.Value), state, context);
                    writer.WriteBoolean("big_list", false);
                    writer.WriteNumber("page_size", FriendshipEndpoints.FollowListPageSize);
                    return;
                }

                writer.WriteStartArray("items");
                foreach (KeyValuePair<string, UserRecord> item in found)
                {
                    writer.WriteStartObject();
                    writer.WriteString("caption", item.Key);
                    Api.WriteUser(writer, "user", item.Value, state, context);
                    writer.WriteStartArray("thumbnail_urls");
                    if (state.CanSee(viewer == null ? 0 : viewer.Pk, item.Value))
                    {
                        foreach (MediaRecord photo in state.MediaBy(new[] { item.Value.Pk }).OrderByDescending(m => m.TakenAt).Take(3))
                        {
                            writer.WriteStringValue(FeedEndpoints.ImageUrl(context, photo, photo.Widths.Count > 0 ? photo.Widths.Min() : ServerState.ImageWidths.Min()));
                        }
                    }

                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            });
        }
    }
}
