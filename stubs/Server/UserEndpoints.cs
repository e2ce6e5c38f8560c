// Stand-in for the app's API server: users (profile info, search, username check, account lookup).
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class UserEndpoints
    {
        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Api.Prefix + "users/{id}/info/", context => Info(context, state));
            routes.MapGet(Api.Prefix + "users/{username}/usernameinfo/", context => UsernameInfo(context, state));
            routes.MapGet(Api.Prefix + "users/search/", context => Search(context, state));
            routes.MapPost(Api.Prefix + "users/check_username/", context => CheckUsername(context, state));
            routes.MapPost(Api.Prefix + "users/lookup/", context => Lookup(context, state));
        }

        /// <summary>
        /// Signed {username}: whether a new account may take it; "error" tells why not.
        /// </summary>
        private static async Task CheckUsername(HttpContext context, ServerState state)
        {
            string username;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                username = (Api.GetString(body, "username") ?? "").Trim();
            }

            string problem = AccountEndpoints.UsernameProblem(username, state);
            await Api.Ok(context, writer =>
            {
                writer.WriteString("username", username);
                writer.WriteBoolean("available", problem == null);
                if (problem != null)
                {
                    writer.WriteString("error", problem);
                }
            });
        }

        /// <summary>
        /// Signed {q}: the account whose username or e-mail is q (any case), for the password reset.
        /// No e-mail is sent here; that is send_password_reset.
        /// </summary>
        private static async Task Lookup(HttpContext context, ServerState state)
        {
            string query;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                query = (Api.GetString(body, "q") ?? "").Trim();
            }

            UserRecord user = state.FindUserByName(query) ?? state.FindUserByEmail(query);
            if (user == null)
            {
                await Api.Fail(context, "No users found");
                return;
            }

            await Api.Ok(context, writer =>
            {
                Api.WriteUser(writer, "user", user, state, context);
                writer.WriteBoolean("email_sent", false);
            });
        }

        /// <summary>
        /// ?q=: users whose username or full name holds q.
        /// </summary>
        private static Task Search(HttpContext context, ServerState state)
        {
            List<UserRecord> users = state.SearchUsers(context.Request.Query["q"]);
            return Api.Ok(context, writer =>
            {
                writer.WriteNumber("num_results", users.Count);
                Api.WriteUsers(writer, "users", users, state, context);
            });
        }

        private static Task Info(HttpContext context, ServerState state)
        {
            long id;
            UserRecord user = null;
            if (long.TryParse((string)context.Request.RouteValues["id"], out id))
            {
                user = state.FindUser(id);
            }

            if (user == null)
            {
                return Api.Fail(context, "User not found");
            }

            return Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }

        /// <summary>
        /// The answer of users/{id}/info/ for the user of this name (any case).
        /// </summary>
        private static Task UsernameInfo(HttpContext context, ServerState state)
        {
            UserRecord user = state.FindUserByName((string)context.Request.RouteValues["username"]);
            if (user == null)
            {
                return Api.Fail(context, "User not found");
            }

            return Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }
    }
}
