// Stand-in for the app's API server: photos (home, user and popular feeds, one photo's info) and the
// image files they point at.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class FeedEndpoints
    {
        public const int PageSize = 20;

        /// <summary>
        /// Most comments a feed item carries; has_more_comments tells there are older ones.
        /// </summary>
        public const int CommentsInItem = 20;

        /// <summary>
        /// image_versions type of each width (the client only needs an int it can compare).
        /// </summary>
        public const int ThumbnailType = 1;
        public const int LowResolutionType = 2;
        public const int StandardResolutionType = 3;

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Api.Prefix + "feed/timeline/", context => Timeline(context, state));
            routes.MapGet(Api.Prefix + "feed/user/{id}/", context => UserFeed(context, state));
            routes.MapGet(Api.Prefix + "feed/popular/", context => Popular(context, state));
            routes.MapGet(Api.Prefix + "media/{id}/info/", context => Info(context, state));
            routes.MapGet("/media/{id}/{file}", context => ImageFile(context, state));
            routes.MapGet("/profiles/{file}", context => ProfilePicture(context, state));
        }

        private static Task Timeline(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                return Api.LoginRequired(context);
            }

            return WritePage(context, state, viewer, state.Timeline(viewer.Pk));
        }

        private static Task UserFeed(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            long id;
            UserRecord owner = null;
            if (long.TryParse((string)context.Request.RouteValues["id"], out id))
            {
                owner = state.FindUser(id);
            }

            if (owner == null)
            {
                return Api.Fail(context, "User not found");
            }

            if (!state.CanSee(viewer == null ? 0 : viewer.Pk, owner))
            {
                return Api.Fail(context, "Not authorized to view user");
            }

            return WritePage(context, state, viewer, state.MediaBy(new[] { owner.Pk }));
        }

        /// <summary>
        /// Photos of public accounts, most liked first (newest first among equals), in one page.
        /// </summary>
        private static Task Popular(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            List<MediaRecord> items = state.MediaBy(null)
                .Where(m => { UserRecord owner = state.FindUser(m.OwnerPk); return owner != null && !owner.IsPrivate; })
                .OrderByDescending(m => state.LikeCount(m.Id))
                .ThenByDescending(m => m.Pk)
                .ToList();
            return Api.Ok(context, writer =>
            {
                writer.WriteStartArray("items");
                foreach (MediaRecord item in items)
                {
                    WriteFeedItem(writer, context, state, item, viewer);
                }

                writer.WriteEndArray();
                writer.WriteNumber("num_results", items.Count);
                writer.WriteBoolean("more_available", false);
                writer.WriteNull("next_max_id");
                writer.WriteBoolean("auto_load_more_enabled", false);
            });
        }

        private static Task Info(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            MediaRecord item = state.FindMedia((string)context.Request.RouteValues["id"]);
            UserRecord owner = item == null ? null : state.FindUser(item.OwnerPk);
            if (owner == null)
            {
                return Api.Fail(context, "Media not found or unavailable");
            }

            if (!state.CanSee(viewer == null ? 0 : viewer.Pk, owner))
            {
                return Api.Fail(context, "Not authorized to view user");
            }

            return Api.Ok(context, writer =>
            {
                writer.WriteStartArray("items");
                WriteFeedItem(writer, context, state, item, viewer);
                writer.WriteEndArray();
                writer.WriteNumber("num_results", 1);
                writer.WriteBoolean("more_available", false);
                writer.WriteBoolean("auto_load_more_enabled", false);
            });
        }

        /// <summary>
        /// One page of a newest-first list: the items after ?max_id= (a media id or pk; when it is not in
        /// the list, the items with a smaller pk), at most PageSize of them; next_max_id is the last
        /// one's id while more remain.
        /// </summary>
        public static Task WritePage(HttpContext context, ServerState state, UserRecord viewer, List<MediaRecord> newestFirst)
        {
            string maxId = context.Request.Query["max_id"];
            long maxPk;
            IEnumerable<MediaRecord> older = newestFirst;
            int index = string.IsNullOrEmpty(maxId) ? -1 : newestFirst.FindIndex(m => m.Id == maxId || m.Pk.ToString() == maxId);
            if (index >= 0)
            {
                older = newestFirst.Skip(index + 1);
            }
            else if (!string.IsNullOrEmpty(maxId) && long.TryParse(maxId.Split('_')[0], out maxPk))
            {
                older = newestFirst.Where(m => m.Pk < maxPk);
            }

            List<MediaRecord> rest = older.ToList();
            List<MediaRecord> page = rest.Take(PageSize).ToList();
            bool more = rest.Count > page.Count;
            return Api.Ok(context, writer =>
            {
                writer.WriteStartArray("items");
                foreach (MediaRecord item in page)
                {
                    WriteFeedItem(writer, context, state, item, viewer);
                }

                writer.WriteEndArray();
                writer.WriteNumber("num_results", page.Count);
                writer.WriteBoolean("more_available", more);
                if (more)
                {
                    writer.WriteString("next_max_id", page[page.Count - 1].Id);
                }
                else
                {
                    writer.WriteNull("next_max_id");
                }

                writer.WriteBoolean("auto_load_more_enabled", true);
            });
        }

        public static string ImageUrl(HttpContext context, MediaRecord item, int width)
        {
            return Api.BaseUrl(context) + "/media/" + item.Id + "/" + width + ".jpg";
        }

        /// <summary>
        /// A FeedItem object (no name: an array element) as the signed-in viewer (or null) sees it.
        /// </summary>
        public static void WriteFeedItem(Utf8JsonWriter writer, HttpContext context, ServerState state, MediaRecord item, UserRecord viewer)
        {
            UserRecord owner = state.FindUser(item.OwnerPk);
            List<CommentRecord> comments = state.Comments(item.Id);
            List<UserRecord> likers = state.Likers(item.Id);

            writer.WriteStartObject();
            writer.WriteString("id", item.Id);
            writer.WriteNumber("pk", item.Pk);
            writer.WriteString("code", item.Code);
            writer.WriteNumber("media_type", 1);
            writer.WriteNumber("taken_at", item.TakenAt);
            writer.WriteNumber("device_timestamp", item.TakenAt);
            writer.WriteNumber("filter_type", item.FilterType);
            writer.WriteBoolean("photo_of_you", viewer != null && state.IsPhotoOf(viewer.Pk, item.Id));
            writer.WriteBoolean("has_liked", viewer != null && state.HasLiked(viewer.Pk, item.Id));
            writer.WriteNumber("like_count", likers.Count);
            if (likers.Count > 0)
            {
                // A post nobody likes comes without a likers list.
                Api.WriteUsers(writer, "likers", likers, state, context);
            }
            writer.WriteNumber("comment_count", comments.Count);
            writer.WriteBoolean("has_more_comments", comments.Count > CommentsInItem);
            writer.WriteStartArray("comments");
            foreach (CommentRecord comment in comments.Skip(System.Math.Max(0, comments.Count - CommentsInItem)))
            {
                UserRecord author = state.FindUser(comment.UserPk);
                if (author != null)
                {
                    writer.WriteStartObject();
                    WriteCaptionKeys(writer, context, state, comment.Pk, comment.Text, author, comment.CreatedAt, item.Id, 0);
                    writer.WriteEndObject();
                }
            }

            writer.WriteEndArray();
            if (string.IsNullOrEmpty(item.CaptionText))
            {
                writer.WriteNull("caption");
            }
            else
            {
                writer.WriteStartObject("caption");
                WriteCaptionKeys(writer, context, state, item.CaptionPk, item.CaptionText, owner, item.TakenAt, item.Id, 1);
                writer.WriteEndObject();
            }

            Api.WriteUser(writer, "user", owner, state, context);
            writer.WriteStartArray("image_versions");
            foreach (int width in item.Widths.OrderByDescending(w => w))
            {
                writer.WriteStartObject();
                writer.WriteString("url", ImageUrl(context, item, width));
                writer.WriteNumber("width", width);
                writer.WriteNumber("height", width);
                writer.WriteNumber("type", width >= 612 ? StandardResolutionType : width >= 306 ? LowResolutionType : ThumbnailType);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteStartObject("usertags");
            writer.WriteStartArray("in");
            foreach (UserTagRecord tag in state.UserTags(item.Id))
            {
                UserRecord tagged = state.FindUser(tag.UserPk);
                if (tagged != null)
                {
                    writer.WriteStartObject();
                    Api.WriteUser(writer, "user", tagged, state, context);
                    writer.WriteStartArray("position");
                    writer.WriteNumberValue(tag.X);
                    writer.WriteNumberValue(tag.Y);
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
            if (item.Location != null)
            {
                WriteLocation(writer, "location", item.Location);
            }

            if (item.Lat.HasValue)
            {
                writer.WriteNumber("lat", item.Lat.Value);
                writer.WriteNumber("lng", item.Lng.Value);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// A Location object.
        /// </summary>
        public static void WriteLocation(Utf8JsonWriter writer, string name, LocationRecord location)
        {
            writer.WriteStartObject(name);
            writer.WriteNumber("pk", location.Pk);
            writer.WriteString("name", location.Name ?? "");
            writer.WriteString("address", location.Address ?? "");
            writer.WriteNumber("lat", location.Lat);
            writer.WriteNumber("lng", location.Lng);
            writer.WriteString("external_source", location.ExternalSource);
            writer.WriteString("external_id", location.ExternalId);
            if (location.ExternalSource == "foursquare")
            {
                writer.WriteString("foursquare_v2_id", location.ExternalId);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// The keys of a Caption (a photo's caption, type 1, or a comment, type 0).
        /// </summary>
        public static void WriteCaptionKeys(Utf8JsonWriter writer, HttpContext context, ServerState state, long pk, string text, UserRecord author, long createdAt, string mediaId, int type)
        {
            writer.WriteString("pk", pk.ToString());
            writer.WriteString("text", text ?? "");
            Api.WriteUser(writer, "user", author, state, context);
            writer.WriteNumber("created_at", createdAt);
            writer.WriteString("media_id", mediaId);
            writer.WriteString("status", "Active");
            writer.WriteNumber("type", type);
            writer.WriteString("content_type", "comment");
        }

        private static Task ImageFile(HttpContext context, ServerState state)
        {
            MediaRecord item = state.FindMedia((string)context.Request.RouteValues["id"]);
            string file = (string)context.Request.RouteValues["file"];
            int width;
            byte[] jpeg;
            if (item == null || !file.EndsWith(".jpg") || !int.TryParse(file.Substring(0, file.Length - 4), out width)
                || (jpeg = state.MediaImage(item, width)) == null)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }

            return WriteJpeg(context, jpeg);
        }

        private static Task ProfilePicture(HttpContext context, ServerState state)
        {
            string file = (string)context.Request.RouteValues["file"];
            long pk;
            if (!file.EndsWith(".jpg") || !long.TryParse(file.Substring(0, file.Length - 4), out pk) || state.FindUser(pk) == null)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }

            return WriteJpeg(context, state.Avatar(pk));
        }

        private static Task WriteJpeg(HttpContext context, byte[] jpeg)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = "image/jpeg";
            context.Response.ContentLength = jpeg.Length;
            return context.Response.Body.WriteAsync(jpeg).AsTask();
        }
    }
}
