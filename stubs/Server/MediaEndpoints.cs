// Stand-in for the app's API server: what is done to one photo (likes, comments, deleting it, its
// permalink) and the report form for a photo or a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Ralrazo.Server
{
    public static class MediaEndpoints
    {
        /// <summary>
        /// The reasons the report form offers: value, label.
        /// </summary>
        private static readonly Tuple<string, string>[] Reasons =
        {
            Tuple.Create("spam", "Spam or a scam"),
            Tuple.Create("nudity", "Nudity or sexual content"),
            Tuple.Create("violence", "Violence or a threat"),
            Tuple.Create("hate", "Hate speech or harassment"),
            Tuple.Create("other", "Something else"),
        };

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost(Api.Prefix + "media/{id}/like/", context => Like(context, state, true));
            routes.MapPost(Api.Prefix + "media/{id}/unlike/", context => Like(context, state, false));
            routes.MapGet(Api.Prefix + "media/{id}/likers/", context => Likers(context, state));
            routes.MapGet(Api.Prefix + "media/{id}/comments/", context => Comments(context, state));
            routes.MapPost(Api.Prefix + "media/{id}/comment/", context => AddComment(context, state));
            routes.MapPost(Api.Prefix + "media/{id}/comment/{commentId}/delete/", context => DeleteComment(context, state));
            routes.MapPost(Api.Prefix + "media/{id}/delete/", context => Delete(context, state));
            routes.MapGet(Api.Prefix + "media/{id}/permalink/", context => Permalink(context, state));

            // The report forms are web pages outside the API prefix.
            routes.MapGet("/media/{id}/flag/", context => Report(context, state, false));
            routes.MapPost("/media/{id}/flag/", context => Report(context, state, true));
            routes.MapGet("/media/{id}/comment/{commentId}/flag/", context => Report(context, state, false));
            routes.MapPost("/media/{id}/comment/{commentId}/flag/", context => Report(context, state, true));
        }

        /// <summary>
        /// The route's photo if the viewer (null when signed out) may see it; otherwise null, and
        /// failure tells why.
        /// </summary>
        private static MediaRecord RouteMedia(HttpContext context, ServerState state, UserRecord viewer, out string failure)
        {
            MediaRecord item = state.FindMedia((string)context.Request.RouteValues["id"]);
            UserRecord owner = item == null ? null : state.FindUser(item.OwnerPk);
            failure = null;
            if (owner == null)
            {
                failure = "Media not found or unavailable";
                return null;
            }

            if (!state.CanSee(viewer == null ? 0 : viewer.Pk, owner))
            {
                failure = "Not authorized to view user";
                return null;
            }

            return item;
        }

        /// <summary>
        /// The route's comment of the photo, or null.
        /// </summary>
        private static CommentRecord RouteComment(HttpContext context, ServerState state, MediaRecord item)
        {
            long pk;
            CommentRecord comment = null;
            if (long.TryParse((string)context.Request.RouteValues["commentId"], out pk))
            {
                comment = state.FindComment(pk);
            }

            return comment != null && comment.MediaId == item.Id ? comment : null;
        }

        /// <summary>
        /// Signed {media_id, source}: source "dtap" marks a like made by a double tap. Unlike reads
        /// only the signature.
        /// </summary>
        private static async Task Like(HttpContext context, ServerState state, bool like)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string source;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                source = Api.GetString(body, "source");
            }

            string failure;
            MediaRecord item = RouteMedia(context, state, user, out failure);
            if (item == null)
            {
                await Api.Fail(context, failure);
                return;
            }

            if (like)
            {
                state.Like(user.Pk, item.Id, ServerState.Now(), source);
            }
            else
            {
                state.Unlike(user.Pk, item.Id);
            }

            await Api.Ok(context, null);
        }

        private static Task Likers(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            string failure;
            MediaRecord item = RouteMedia(context, state, viewer, out failure);
            if (item == null)
            {
                return Api.Fail(context, failure);
            }

            return Api.Ok(context, writer => Api.WriteUsers(writer, "users", state.Likers(item.Id), state, context));
        }

        /// <summary>
        /// All the photo's comments, oldest first, and its caption.
        /// </summary>
        private static Task Comments(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            string failure;
            MediaRecord item = RouteMedia(context, state, viewer, out failure);
            if (item == null)
            {
                return Api.Fail(context, failure);
            }

            List<CommentRecord> comments = state.Comments(item.Id);
            return Api.Ok(context, writer =>
            {
                if (string.IsNullOrEmpty(item.CaptionText))
                {
                    writer.WriteNull("caption");
                }
                else
                {
                    writer.WriteStartObject("caption");
                    FeedEndpoints.WriteCaptionKeys(writer, context, state, item.CaptionPk, item.CaptionText, state.FindUser(item.OwnerPk), item.TakenAt, item.Id, 1);
                    writer.WriteEndObject();
                }

                writer.WriteNumber("comment_count", comments.Count);
                writer.WriteBoolean("has_more_comments", false);
                writer.WriteStartArray("comments");
                foreach (CommentRecord comment in comments)
                {
                    UserRecord author = state.FindUser(comment.UserPk);
                    if (author != null)
                    {
                        writer.WriteStartObject();
                        FeedEndpoints.WriteCaptionKeys(writer, context, state, comment.Pk, comment.Text, author, comment.CreatedAt, item.Id, 0);
                        writer.WriteEndObject();
                    }
                }

                writer.WriteEndArray();
            });
        }

        /// <summary>
        /// Signed {comment_text}: the new comment and its author.
        /// </summary>
        private static async Task AddComment(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string text;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                text = (Api.GetString(body, "comment_text") ?? "").Trim();
            }

            string failure;
            MediaRecord item = RouteMedia(context, state, user, out failure);
            if (item == null)
            {
                await Api.Fail(context, failure);
                return;
            }

            if (text.Length == 0)
            {
                await Api.Fail(context, "Please write a comment");
                return;
            }

            CommentRecord comment = state.AddComment(item.Id, user.Pk, text);
            if (comment == null)
            {
                // Deleted since it was found.
                await Api.Fail(context, "Media not found or unavailable");
                return;
            }

            await Api.Ok(context, writer =>
            {
                writer.WriteStartObject("comment");
                FeedEndpoints.WriteCaptionKeys(writer, context, state, comment.Pk, comment.Text, user, comment.CreatedAt, item.Id, 0);
                writer.WriteEndObject();
                Api.WriteUser(writer, "user", user, state, context);
            });
        }

        /// <summary>
        /// Signed {comment_id, media_id}; the route names both. The comment's author or the photo's
        /// owner may delete it.
        /// </summary>
        private static async Task DeleteComment(HttpContext context, ServerState state)
        {
            UserRecord user = await Api.SignedUser(context, state);
            if (user == null)
            {
                return;
            }

            string failure;
            MediaRecord item = RouteMedia(context, state, user, out failure);
            if (item == null)
            {
                await Api.Fail(context, failure);
                return;
            }

            CommentRecord comment = RouteComment(context, state, item);
            if (comment == null)
            {
                await Api.Fail(context, "Comment not found");
                return;
            }

            if (comment.UserPk != user.Pk && item.OwnerPk != user.Pk)
            {
                await Api.Fail(context, "Not authorized to delete this comment");
                return;
            }

            state.DeleteComment(comment.Pk);
            await Api.Ok(context, null);
        }

        /// <summary>
        /// Signed {media_id}: the owner deletes the photo.
        /// </summary>
        private static async Task Delete(HttpContext context, ServerState state)
        {
            UserRecord user = await Api.SignedUser(context, state);
            if (user == null)
            {
                return;
            }

            string failure;
            MediaRecord item = RouteMedia(context, state, user, out failure);
            if (item == null)
            {
                await Api.Fail(context, failure);
                return;
            }

            if (item.OwnerPk != user.Pk)
            {
                await Api.Fail(context, "Not authorized to delete this media");
                return;
            }

            bool deleted = state.DeleteMedia(item.Id);
            await Api.Ok(context, writer => writer.WriteBoolean("did_delete", deleted));
        }

        private static Task Permalink(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            string failure;
            MediaRecord item = RouteMedia(context, state, viewer, out failure);
            if (item == null)
            {
                return Api.Fail(context, failure);
            }

            return Api.Ok(context, writer => writer.WriteString("permalink", Api.BaseUrl(context) + "/p/" + item.Code + "/"));
        }

        /// <summary>
        /// The report form of a photo or of a comment (the route's commentId), opened with the query
        /// ig_sig_key_version=..&amp;media_id=..&amp;ig_sig=(signature of the two). GET shows the form;
        /// POST (form reason=..., the query the app's browser made of the form) records the report and
        /// thanks the user, or shows the form again without a known reason.
        /// </summary>
        private static async Task Report(HttpContext context, ServerState state, bool post)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            IQueryCollection query = context.Request.Query;
            string mediaId = query["media_id"];
            string signed = "ig_sig_key_version=" + query["ig_sig_key_version"] + "&media_id=" + mediaId;
            if (mediaId != (string)context.Request.RouteValues["id"] || query["ig_sig"] != Api.Sign(signed))
            {
                await Api.Fail(context, "invalid signature");
                return;
            }

            string failure;
            MediaRecord item = RouteMedia(context, state, user, out failure);
            if (item == null)
            {
                await Api.Fail(context, failure);
                return;
            }

            CommentRecord comment = null;
            if (context.Request.RouteValues.ContainsKey("commentId"))
            {
                comment = RouteComment(context, state, item);
                if (comment == null)
                {
                    await Api.Fail(context, "Comment not found");
                    return;
                }
            }

            if (!post)
            {
                await Api.Html(context, ReportPage(state, item, comment, false));
                return;
            }

            string body;
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }

            Dictionary<string, StringValues> form = QueryHelpers.ParseQuery(body);
            StringValues reason;
            form.TryGetValue("reason", out reason);
            if (!Reasons.Any(r => r.Item1 == reason.ToString()))
            {
                await Api.Html(context, ReportPage(state, item, comment, true));
                return;
            }

            state.Report(user.Pk, item.Id, comment == null ? 0 : comment.Pk, reason.ToString());
            await Api.Html(context, "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>Report</title></head><body>\n"
                + "<p>Thank you for your report. We will look at this " + (comment == null ? "photo" : "comment") + ".</p>\n</body></html>\n");
        }

        /// <summary>
        /// The form has exactly method="POST" action="": the app rewrites the pair so a submit becomes
        /// its PostCaptcha navigation, and a plain browser posts it back to the same URL.
        /// </summary>
        private static string ReportPage(ServerState state, MediaRecord item, CommentRecord comment, bool noReason)
        {
            UserRecord author = state.FindUser(comment == null ? item.OwnerPk : comment.UserPk);
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>Report</title></head><body>\n");
            if (comment == null)
            {
                html.Append("<h1>Report this photo</h1>\n<p>Why are you reporting this photo by ")
                    .Append(WebUtility.HtmlEncode(author == null ? "" : author.Username)).Append("?</p>\n");
            }
            else
            {
                html.Append("<h1>Report this comment</h1>\n<p>Why are you reporting the comment by ")
                    .Append(WebUtility.HtmlEncode(author == null ? "" : author.Username)).Append(": \"")
                    .Append(WebUtility.HtmlEncode(comment.Text)).Append("\"?</p>\n");
            }

            if (noReason)
            {
                html.Append("<p class=\"error\">Please choose a reason.</p>\n");
            }

            html.Append("<form method=\"POST\" action=\"\">\n");
            foreach (Tuple<string, string> reason in Reasons)
            {
                string id = "reason_" + reason.Item1;
                html.Append("<input type=\"radio\" id=\"").Append(id).Append("\" name=\"reason\" value=\"").Append(reason.Item1)
                    .Append("\"/><label for=\"").Append(id).Append("\">").Append(WebUtility.HtmlEncode(reason.Item2)).Append("</label><br/>\n");
            }

            html.Append("<input type=\"submit\" value=\"Report\"/>\n");
            html.Append("</form>\n</body></html>\n");
            return html.ToString();
        }
    }
}
