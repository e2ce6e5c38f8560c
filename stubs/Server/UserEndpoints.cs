// Stand-in for the app's API server: users (profile info, search).
using System.Collections.Generic;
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
            routes.MapGet(Api.Prefix + "users/search/", context => Search(context, state));
        }

        /// <summary>
        /// ?q=: users whose username or a word of whose full name starts with q.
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
    }
}
