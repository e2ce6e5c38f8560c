// Stand-in for the app's API server: users (profile info).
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

            return Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state));
        }
    }
}
