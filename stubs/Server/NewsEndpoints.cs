// Stand-in for the app's API server: news pages (HTML), built from the activity log: what others did
// to the signed-in user (news/inbox/) and what the people they follow did (news/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class NewsEndpoints
    {
        /// <summary>
        /// Most entries a news page lists.
        /// </summary>
        public const int PageSize = 50;

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Api.Prefix + "news/inbox/", context => Inbox(context, state));
            routes.MapGet(Api.Prefix + "news/", context => FollowingNews(context, state));
        }

        /// <summary>
        /// Follow requests (ul.friend-requests), then likes, comments, mentions, photo tags and follows
        /// of the user by others (ul.activity), then a script whose ralrazo://toast link carries the
        /// counts of likes, comments and follows (and waiting requests) since the last read.
        /// </summary>
        private static Task Inbox(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            long now = ServerState.Now();
            long seen;
            string mention = "@" + user.Username;
            List<EventRecord> mine = state.ReadNews(user.Pk, out seen)
                .Where(e => e.ActorPk != user.Pk
                    && (e.TargetPk == user.Pk
                        || (e.Kind == EventKind.Comment && e.Text != null && e.Text.IndexOf(mention, StringComparison.OrdinalIgnoreCase) >= 0)))
                .Take(PageSize)
                .ToList();
            List<UserRecord> requests = state.FollowRequestsTo(user.Pk);

            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>News</title></head><body>\n");
            if (requests.Count > 0)
            {
                html.Append("<ul class=\"friend-requests\">\n");
                foreach (UserRecord requester in requests)
                {
                    html.Append("<li class=\"friend-request\">");
                    AppendProfilePic(html, context, requester);
                    html.Append("<div class=\"content\"><p>").Append(UserLink(requester)).Append(" has asked to follow you.</p></div>");
                    html.Append("</li>\n");
                }

                html.Append("</ul>\n");
            }

            html.Append("<ul class=\"activity\">\n");
            foreach (EventRecord e in mine)
            {
                UserRecord actor = state.FindUser(e.ActorPk);
                MediaRecord item = e.MediaId == null ? null : state.FindMedia(e.MediaId);
                if (actor == null || (e.Kind != EventKind.Follow && item == null))
                {
                    continue;
                }

                if (e.Kind == EventKind.Follow)
                {
                    html.Append("<li class=\"follow-activity\">");
                    AppendProfilePic(html, context, actor);
                    html.Append("<div class=\"content\"><p>").Append(UserLink(actor)).Append(" started following you.</p>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("</div>");
                }
                else if (e.Kind == EventKind.Like)
                {
                    html.Append("<li class=\"like-activity\">");
                    AppendProfilePic(html, context, actor);
                    html.Append("<div class=\"content\"><p>").Append(UserLink(actor)).Append(" liked your photo.</p>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("</div>");
                    AppendThumbnail(html, context, item);
                }
                else if (e.Kind == EventKind.UserTag)
                {
                    html.Append("<li class=\"tagged-in-photo-activity\">");
                    AppendProfilePic(html, context, actor);
                    html.Append("<div class=\"content\"><p>").Append(UserLink(actor)).Append(" took a photo of you.</p>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("</div>");
                    AppendThumbnail(html, context, item);
                }
                else if (e.TargetPk == user.Pk)
                {
                    html.Append("<li class=\"comment-activity\">");
                    AppendProfilePic(html, context, actor);
                    html.Append("<div class=\"content\"><p>").Append(UserLink(actor)).Append(" commented: ").Append(Encode(e.Text)).Append("</p>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("</div>");
                    AppendThumbnail(html, context, item);
                }
                else
                {
                    html.Append("<li class=\"mention-activity\">");
                    AppendProfilePic(html, context, actor);
                    html.Append("<div class=\"content\"><p>").Append(UserLink(actor)).Append(" mentioned you in a comment:</p><p>").Append(Encode(e.Text)).Append("</p>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("</div>");
                    AppendThumbnail(html, context, item);
                }

                html.Append("</li>\n");
            }

            html.Append("</ul>\n");

            List<EventRecord> unseen = mine.Where(e => e.Seq > seen).ToList();
            int likes = unseen.Count(e => e.Kind == EventKind.Like);
            int comments = unseen.Count(e => e.Kind == EventKind.Comment);
            int relationships = unseen.Count(e => e.Kind == EventKind.Follow) + requests.Count;
            html.Append("<script type=\"text/javascript\">window.location.href = \"ralrazo://toast?counts=")
                .Append("{\\\"likes\\\":").Append(likes)
                .Append(",\\\"comments\\\":").Append(comments)
                .Append(",\\\"relationships\\\":").Append(relationships)
                .Append("}\";</script>\n");
            html.Append("</body></html>\n");
            return Api.Html(context, html.ToString());
        }

        /// <summary>
        /// ul.first-page: follows, likes (a run of likes by one user as a grid) and comments by the
        /// people the user follows, on photos the user may see.
        /// </summary>
        private static Task FollowingNews(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            long now = ServerState.Now();
            HashSet<long> followed = new HashSet<long>(state.Following(user.Pk).Select(u => u.Pk));
            List<EventRecord> activity = state.Events()
                .Where(e => followed.Contains(e.ActorPk) && e.Kind != EventKind.UserTag)
                .Where(e =>
                {
                    UserRecord target = state.FindUser(e.TargetPk);
                    return target != null && (e.Kind == EventKind.Follow || state.CanSee(user.Pk, target));
                })
                .Take(PageSize)
                .ToList();

            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"/><title>Following</title></head><body>\n");
            html.Append("<ul class=\"first-page\">\n");
            int i = 0;
            while (i < activity.Count)
            {
                EventRecord e = activity[i];
                UserRecord actor = state.FindUser(e.ActorPk);
                UserRecord target = state.FindUser(e.TargetPk);
                if (e.Kind == EventKind.Follow)
                {
                    html.Append("<li class=\"follow\">");
                    AppendAvatar(html, context, actor);
                    html.Append("<span class=\"description\">").Append(UserName(actor)).Append(" started following ").Append(UserName(target)).Append(".</span>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("</li>\n");
                    i++;
                    continue;
                }

                if (e.Kind == EventKind.Comment)
                {
                    MediaRecord item = state.FindMedia(e.MediaId);
                    html.Append("<li class=\"single\">");
                    AppendAvatar(html, context, actor);
                    html.Append("<span class=\"description\">").Append(UserName(actor)).Append(" commented on ").Append(UserName(target)).Append("'s photo:</span>");
                    html.Append("<span class=\"comment\">").Append(Encode(e.Text)).Append("</span>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("<span class=\"photo\">");
                    AppendPhotoLink(html, context, item);
                    html.Append("</span></li>\n");
                    i++;
                    continue;
                }

                // A run of likes by the same user within a day.
                List<EventRecord> run = new List<EventRecord>();
                while (i < activity.Count && activity[i].Kind == EventKind.Like && activity[i].ActorPk == e.ActorPk
                    && e.Time - activity[i].Time < 24 * 3600)
                {
                    run.Add(activity[i]);
                    i++;
                }

                if (run.Count == 1)
                {
                    html.Append("<li class=\"single\">");
                    AppendAvatar(html, context, actor);
                    html.Append("<span class=\"description\">").Append(UserName(actor)).Append(" liked ").Append(UserName(target)).Append("'s photo.</span>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("<span class=\"photo\">");
                    AppendPhotoLink(html, context, state.FindMedia(e.MediaId));
                    html.Append("</span></li>\n");
                }
                else
                {
                    html.Append("<li class=\"has-grid\">");
                    AppendAvatar(html, context, actor);
                    html.Append("<span class=\"description\">").Append(UserName(actor)).Append(" liked ").Append(run.Count).Append(" photos.</span>");
                    AppendTimestamp(html, e.Time, now);
                    html.Append("<ul class=\"grid\">");
                    foreach (EventRecord like in run)
                    {
                        html.Append("<li>");
                        AppendPhotoLink(html, context, state.FindMedia(like.MediaId));
                        html.Append("</li>");
                    }

                    html.Append("</ul></li>\n");
                }
            }

            if (activity.Count == 0)
            {
                html.Append("<li class=\"no-photo no-avatar\">Nothing new from the people you follow.</li>\n");
            }

            html.Append("</ul>\n</body></html>\n");
            return Api.Html(context, html.ToString());
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? "");
        }

        private static string UserHref(UserRecord user)
        {
            return "?username=" + Uri.EscapeDataString(user.Username ?? "");
        }

        private static string UserLink(UserRecord user)
        {
            return "<a href=\"" + UserHref(user) + "\">" + Encode(user.Username) + "</a>";
        }

        /// <summary>
        /// A name in a following-news description; the client reads it as "@name".
        /// </summary>
        private static string UserName(UserRecord user)
        {
            return "<span class=\"username\">" + UserLink(user) + "</span>";
        }

        private static void AppendProfilePic(StringBuilder html, HttpContext context, UserRecord user)
        {
            html.Append("<a class=\"profile-pic\" href=\"").Append(UserHref(user)).Append("\"><img src=\"")
                .Append(Encode(Api.ProfilePicUrl(context, user))).Append("\" alt=\"\"/></a>");
        }

        private static void AppendAvatar(StringBuilder html, HttpContext context, UserRecord user)
        {
            html.Append("<span class=\"avatar\"><a href=\"").Append(UserHref(user)).Append("\"><img src=\"")
                .Append(Encode(Api.ProfilePicUrl(context, user))).Append("\" alt=\"\"/></a></span>");
        }

        private static void AppendThumbnail(StringBuilder html, HttpContext context, MediaRecord item)
        {
            html.Append("<a class=\"thumbnail\" href=\"?id=").Append(item.Id).Append("\"><img src=\"")
                .Append(Encode(FeedEndpoints.ImageUrl(context, item, ThumbnailWidth(item)))).Append("\" alt=\"\"/></a>");
        }

        private static void AppendPhotoLink(StringBuilder html, HttpContext context, MediaRecord item)
        {
            if (item == null)
            {
                return;
            }

            html.Append("<a href=\"?id=").Append(item.Id).Append("\"><img src=\"")
                .Append(Encode(FeedEndpoints.ImageUrl(context, item, ThumbnailWidth(item)))).Append("\" alt=\"\"/></a>");
        }

        private static int ThumbnailWidth(MediaRecord item)
        {
            return item.Widths.Min();
        }

        private static void AppendTimestamp(StringBuilder html, long time, long now)
        {
            html.Append("<span class=\"timestamp\" data-timestamp=\"").Append(time).Append("\">").Append(Ago(time, now)).Append("</span>");
        }

        /// <summary>
        /// How long ago, in the largest whole unit: 45s, 12m, 3h, 2d, 5w.
        /// </summary>
        public static string Ago(long time, long now)
        {
            long seconds = Math.Max(0, now - time);
            if (seconds < 60)
            {
                return seconds.ToString(CultureInfo.InvariantCulture) + "s";
            }

            if (seconds < 3600)
            {
                return (seconds / 60).ToString(CultureInfo.InvariantCulture) + "m";
            }

            if (seconds < 86400)
            {
                return (seconds / 3600).ToString(CultureInfo.InvariantCulture) + "h";
            }

            if (seconds < 7 * 86400)
            {
                return (seconds / 86400).ToString(CultureInfo.InvariantCulture) + "d";
            }

            return (seconds / (7 * 86400)).ToString(CultureInfo.InvariantCulture) + "w";
        }
    }
}
