// Stand-in for the app's API server: friendships (the relationship to one or many users and changing
// it, follow lists, the autocomplete list of people around the user).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class FriendshipEndpoints
    {
        /// <summary>
        /// Follow lists come whole, in one page of at most this many users.
        /// </summary>
        public const int FollowListPageSize = 200;

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Api.Prefix + "friendships/show/{id}/", context => Show(context, state));
            routes.MapPost(Api.Prefix + "friendships/show_many/", context => ShowMany(context, state));
            routes.MapGet(Api.Prefix + "friendships/{id}/following/", context => FollowList(context, state, true));
            routes.MapGet(Api.Prefix + "friendships/{id}/followers/", context => FollowList(context, state, false));
            routes.MapGet(Api.Prefix + "friendships/autocomplete_user_list/", context => AutocompleteList(context, state));
            foreach (string action in new[] { "create", "destroy", "approve", "ignore", "block", "unblock" })
            {
                routes.MapPost(Api.Prefix + "friendships/" + action + "/{id}/", context => SetRelationship(context, state, action));
            }
        }

        private static UserRecord RouteUser(HttpContext context, ServerState state)
        {
            long id;
            if (long.TryParse((string)context.Request.RouteValues["id"], out id))
            {
                return state.FindUser(id);
            }

            return null;
        }

        private static Task Show(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                return Api.LoginRequired(context);
            }

            UserRecord other = RouteUser(context, state);
            if (other == null)
            {
                return Api.Fail(context, "User not found");
            }

            return Api.Ok(context, writer => WriteStatusKeys(writer, state, viewer, other));
        }

        /// <summary>
        /// The keys of a Friendship: the viewer's relationship to the other user.
        /// </summary>
        public static void WriteStatusKeys(Utf8JsonWriter writer, ServerState state, UserRecord viewer, UserRecord other)
        {
            writer.WriteBoolean("following", state.IsFollowing(viewer.Pk, other.Pk));
            writer.WriteBoolean("followed_by", state.IsFollowing(other.Pk, viewer.Pk));
            writer.WriteBoolean("incoming_request", state.HasRequestedFollow(other.Pk, viewer.Pk));
            writer.WriteBoolean("outgoing_request", state.HasRequestedFollow(viewer.Pk, other.Pk));
            writer.WriteBoolean("blocking", state.IsBlocking(viewer.Pk, other.Pk));
            writer.WriteBoolean("is_private", other.IsPrivate);
        }

        /// <summary>
        /// Signed {user_id}; the route names the action and the user. create follows the user, or asks a
        /// private one; destroy unfollows or withdraws the request; approve and ignore answer the user's
        /// request to follow the viewer; block ends the follows both ways. Answers friendship_status
        /// after the change.
        /// </summary>
        private static async Task SetRelationship(HttpContext context, ServerState state, string action)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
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
            }

            UserRecord other = RouteUser(context, state);
            if (other == null || (action == "create" && state.IsBlocking(other.Pk, viewer.Pk)))
            {
                await Api.Fail(context, "User not found");
                return;
            }

            if (other.Pk == viewer.Pk)
            {
                await Api.Fail(context, "You can't do that to your own account.");
                return;
            }

            switch (action)
            {
                case "create":
                    state.FollowOrRequest(viewer.Pk, other.Pk);
                    break;
                case "destroy":
                    state.Unfollow(viewer.Pk, other.Pk);
                    break;
                case "approve":
                    state.ApproveFollowRequest(other.Pk, viewer.Pk);
                    break;
                case "ignore":
                    state.IgnoreFollowRequest(other.Pk, viewer.Pk);
                    break;
                case "block":
                    state.Block(viewer.Pk, other.Pk);
                    break;
                case "unblock":
                    state.Unblock(viewer.Pk, other.Pk);
                    break;
            }

            await Api.Ok(context, writer =>
            {
                writer.WriteStartObject("friendship_status");
                WriteStatusKeys(writer, state, viewer, other);
                writer.WriteEndObject();
            });
        }

        /// <summary>
        /// Form user_ids=1,2,...: the viewer's relationship to each known user, keyed by pk.
        /// </summary>
        private static async Task ShowMany(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string ids = "";
            if (context.Request.HasFormContentType)
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                ids = form["user_ids"].ToString();
            }

            List<UserRecord> others = new List<UserRecord>();
            foreach (string part in ids.Split(','))
            {
                long id;
                UserRecord other;
                if (long.TryParse(part.Trim(), out id) && (other = state.FindUser(id)) != null && !others.Contains(other))
                {
                    others.Add(other);
                }
            }

            await Api.Ok(context, writer =>
            {
                writer.WriteStartObject("friendship_statuses");
                foreach (UserRecord other in others)
                {
                    writer.WriteStartObject(other.Pk.ToString(CultureInfo.InvariantCulture));
                    writer.WriteBoolean("following", state.IsFollowing(viewer.Pk, other.Pk));
                    writer.WriteBoolean("is_private", other.IsPrivate);
                    writer.WriteBoolean("outgoing_request", state.HasRequestedFollow(viewer.Pk, other.Pk));
                    writer.WriteEndObject();
                }

                writer.WriteEndObject();
            });
        }

        private static Task FollowList(HttpContext context, ServerState state, bool following)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            UserRecord user = RouteUser(context, state);
            if (user == null)
            {
                return Api.Fail(context, "User not found");
            }

            if (!state.CanSee(viewer == null ? 0 : viewer.Pk, user))
            {
                return Api.Fail(context, "Not authorized to view user");
            }

            List<UserRecord> users = (following ? state.Following(user.Pk) : state.Followers(user.Pk)).Take(FollowListPageSize).ToList();
            return Api.Ok(context, writer =>
            {
                Api.WriteUsers(writer, "users", users, state, context);
                writer.WriteBoolean("big_list", false);
                writer.WriteNumber("page_size", FollowListPageSize);
            });
        }

        /// <summary>
        /// The people the user follows and those who follow the user, for name completion:
        /// {"expires": unix seconds a day ahead, "users": {"0": ["pk", "picture url", "username", "full name"], ...}}.
        /// </summary>
        private static Task AutocompleteList(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                return Api.LoginRequired(context);
            }

            List<UserRecord> people = state.Following(viewer.Pk).Concat(state.Followers(viewer.Pk))
                .Where(u => u.Pk != viewer.Pk).GroupBy(u => u.Pk).Select(g => g.First()).ToList();
            return Api.Ok(context, writer =>
            {
                writer.WriteNumber("expires", ServerState.Now() + 24 * 3600);
                writer.WriteStartObject("users");
                for (int i = 0; i < people.Count; i++)
                {
                    writer.WriteStartArray(i.ToString(CultureInfo.InvariantCulture));
                    writer.WriteStringValue(people[i].Pk.ToString(CultureInfo.InvariantCulture));
                    writer.WriteStringValue(Api.ProfilePicUrl(context, people[i]));
                    writer.WriteStringValue(people[i].Username ?? "");
                    writer.WriteStringValue(people[i].FullName ?? "");
                    writer.WriteEndArray();
                }

                writer.WriteEndObject();
            });
        }
    }
}
