// Stand-in for the app's API server: accounts (login, logout).
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class AccountEndpoints
    {
        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost(Api.Prefix + "accounts/login/", context => Login(context, state));
            routes.MapGet(Api.Prefix + "accounts/logout/", context => Logout(context, state));
        }

        private static async Task Login(HttpContext context, ServerState state)
        {
            UserRecord user;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                user = state.FindUserByName(Api.GetString(body, "username"));
                if (user == null)
                {
                    await Api.Fail(context, "The username you entered doesn't appear to belong to an account. Please check your username and try again.");
                    return;
                }

                if (user.Password != Api.GetString(body, "password"))
                {
                    await Api.Fail(context, "The password you entered is incorrect. Please try again.");
                    return;
                }
            }

            context.Response.Headers.Append("Set-Cookie", "ds_user_id=" + user.Pk + "; Path=/");
            context.Response.Headers.Append("Set-Cookie", "ds_user=" + user.Username + "; Path=/");
            await Api.Ok(context, writer => Api.WriteUser(writer, "logged_in_user", user, state, context));
        }

        private static Task Logout(HttpContext context, ServerState state)
        {
            context.Response.Headers.Append("Set-Cookie", "ds_user_id=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            context.Response.Headers.Append("Set-Cookie", "ds_user=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            return Api.Ok(context, null);
        }
    }
}
