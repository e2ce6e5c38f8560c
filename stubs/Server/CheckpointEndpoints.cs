// Stand-in for the app's API server: the checkpoint. A user marked by ServerState.MarkCheckpoint (or
// /test/checkpoint/{username}) gets checkpoint_required from every signed-in API call until they post
// the code the checkpoint page shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Ralrazo.Server
{
    public static class CheckpointEndpoints
    {
        /// <summary>
        /// The page's path, and the form action the app's ValidateUserViewModel rewrites.
        /// </summary>
        public const string Path = "/integrity/checkpoint/";

        /// <summary>
        /// API calls a held user may still make: signing in and out, signing up, the password reset
        /// (change_password checks the signed-in form itself).
        /// </summary>
        private static readonly HashSet<string> Open = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            Api.Prefix + "accounts/login/",
            Api.Prefix + "accounts/logout/",
            Api.Prefix + "accounts/create/",
            Api.Prefix + "accounts/send_password_reset/",
            Api.Prefix + "accounts/change_password/",
            Api.Prefix + "users/check_username/",
            Api.Prefix + "users/lookup/",
        };

        /// <summary>
        /// Holds the API calls of a signed-in user who is at a checkpoint; runs before the endpoints.
        /// </summary>
        public static void UseGate(IApplicationBuilder app, ServerState state)
        {
            app.Use(async (context, next) =>
            {
                string path = context.Request.Path.Value ?? "";
                if (state.TakeFailure(path + context.Request.QueryString))
                {
                    await Api.Refuse(context, "Please wait a few minutes before you try again.");
                    return;
                }

                if (path.StartsWith(Api.Prefix, StringComparison.OrdinalIgnoreCase) && !Open.Contains(path))
                {
                    UserRecord user = Api.CurrentUser(context, state);
                    if (user != null && state.IsAtCheckpoint(user.Pk))
                    {
                        await Api.CheckpointRequired(context);
                        return;
                    }
                }

                await next(context);
            });
        }

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Path, context => Show(context, state));
            routes.MapPost(Path, context => Answer(context, state));
            routes.MapGet("/test/checkpoint/{username}", context => Mark(context, state));
            routes.MapPost("/test/checkpoint/{username}", context => Mark(context, state));
        }

        private static Task Show(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            return Api.Html(context, Page(state, user, context.Request.Query["next"], false));
        }

        /// <summary>
        /// Form answer=code (the app posts the query its browser made of the form). The right code,
        /// or a user not held, answers an empty body: passed. A wrong one answers the page again.
        /// </summary>
        private static async Task Answer(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string body;
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }

            Dictionary<string, StringValues> form = QueryHelpers.ParseQuery(body);
            StringValues answer;
            StringValues next;
            form.TryGetValue("answer", out answer);
            if (!form.TryGetValue("next", out next))
            {
                next = context.Request.Query["next"];
            }

            if (state.PassCheckpoint(user.Pk, answer.ToString()))
            {
                await Api.Text(context, "", "text/html; charset=utf-8");
                return;
            }

            await Api.Html(context, Page(state, user, next.ToString(), true));
        }

        /// <summary>
        /// The form has exactly action="/integrity/checkpoint/" and method="POST", the two attributes
        /// the app rewrites so a submit becomes its PostCaptcha navigation.
        /// </summary>
        private static string Page(ServerState state, UserRecord user, string next, bool wrongAnswer)
        {
            string code = state.CheckpointCode(user.Pk);
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>Security check</title></head><body>\n");
            html.Append("<h1>Confirm it's you</h1>\n");
            if (code != null)
            {
                html.Append("<p>Someone may be using the account ").Append(WebUtility.HtmlEncode(user.Username))
                    .Append(". To go on, type the code <strong class=\"code\">").Append(code).Append("</strong> below.</p>\n");
                if (wrongAnswer)
                {
                    html.Append("<p class=\"error\">That code isn't right. Please try again.</p>\n");
                }
            }
            else
            {
                html.Append("<p>The account ").Append(WebUtility.HtmlEncode(user.Username)).Append(" needs no check. Continue to go back.</p>\n");
            }

            html.Append("<form action=\"").Append(Path).Append("\" method=\"POST\">\n");
            html.Append("<input type=\"hidden\" name=\"next\" value=\"").Append(WebUtility.HtmlEncode(next ?? "")).Append("\"/>\n");
            if (code != null)
            {
                html.Append("<input type=\"text\" name=\"answer\" value=\"\" autocomplete=\"off\"/>\n");
            }

            html.Append("<input type=\"submit\" value=\"Continue\"/>\n");
            html.Append("</form>\n</body></html>\n");
            return html.ToString();
        }

        /// <summary>
        /// For the tests and a person trying the app: holds the user at a checkpoint.
        /// </summary>
        private static Task Mark(HttpContext context, ServerState state)
        {
            string username = (string)context.Request.RouteValues["username"];
            if (!state.MarkCheckpoint(username))
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }

            UserRecord user = state.FindUserByName(username);
            return Api.Text(context, user.Username + " is held at " + Api.BaseUrl(context) + Path
                + " until the code " + state.CheckpointCode(user.Pk) + " is posted\n", "text/plain; charset=utf-8");
        }
    }
}
