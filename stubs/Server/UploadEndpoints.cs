// Stand-in for the app's API server: posting a photo (the JPEG upload, then the configure call that
// makes it a post with its caption, filter, place, photo map position, user tags and shares), sharing
// an existing post to other networks, and changing the people tagged on a post.
using System;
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
    /// <summary>
    /// A post shared to another network, with the token(s) the app sent for it.
    /// </summary>
    public class ShareRecord
    {
        public string MediaId { get; set; }
        public long UserPk { get; set; }

        /// <summary>
        /// facebook, twitter, tumblr, foursquare, flickr or vkontakte.
        /// </summary>
        public string Network { get; set; }
        public string Token { get; set; }
        public string Secret { get; set; }
        public string Username { get; set; }
        public string Caption { get; set; }
        public long Time { get; set; }
    }

    public static class UploadEndpoints
    {
        /// <summary>
        /// Each network: its flag field, then its token, secret and user name fields (null where the
        /// network has none).
        /// </summary>
        private static readonly string[][] Networks =
        {
            new[] { "facebook", "share_to_facebook", "fb_access_token", null, null },
            new[] { "twitter", "share_to_twitter", "twitter_access_token_key", "twitter_access_token_secret", "twitter_username" },
            new[] { "tumblr", "share_to_tumblr", "tumblr_access_token_key", "tumblr_access_token_secret", null },
            new[] { "foursquare", "share_to_foursquare", "foursquare_access_token", null, null },
            new[] { "flickr", "share_to_flickr", "flickr_access_token_key", "flickr_access_token_secret", null },
            new[] { "vkontakte", "share_to_vkontakte", "vkontakte_access_token", null, null },
        };

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost(Api.Prefix + "upload/photo/", context => Upload(context, state));
            routes.MapPost(Api.Prefix + "media/configure/", context => Configure(context, state));
            routes.MapPost(Api.Prefix + "media/{id}/share/", context => Share(context, state));
            routes.MapPost(Api.Prefix + "usertags/{id}/update/", context => UpdateUserTags(context, state));
        }

        /// <summary>
        /// Multipart: upload_id and the JPEG in the photo part. Kept until configure names the id.
        /// </summary>
        private static async Task Upload(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            List<FormPart> parts = await Multipart.Read(context);
            FormPart uploadId = parts == null ? null : parts.FirstOrDefault(p => p.Name == "upload_id");
            FormPart photo = parts == null ? null : parts.FirstOrDefault(p => p.Name == "photo" && p.Data.Length > 0);
            if (uploadId == null || uploadId.Text.Length == 0 || photo == null)
            {
                await Api.Fail(context, "An upload needs an upload_id and a photo.");
                return;
            }

            if (photo.Data.Length < 3 || photo.Data[0] != 0xFF || photo.Data[1] != 0xD8 || photo.Data[2] != 0xFF)
            {
                await Api.Fail(context, "The photo must be a JPEG image.");
                return;
            }

            state.AddUpload(user.Pk, uploadId.Text, photo.Data);
            await Api.Ok(context, writer => writer.WriteString("upload_id", uploadId.Text));
        }

        /// <summary>
        /// Signed: the uploaded photo of upload_id becomes a post of the user, with its caption,
        /// filter_type, location (a Location as JSON), the photo map position when geotag_enabled is
        /// "1", usertags ({"in": [{"user_id", "position": [x, y]}]} as JSON) and the shares asked for.
        /// </summary>
        private static async Task Configure(HttpContext context, ServerState state)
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

                byte[] jpeg = state.TakeUpload(user.Pk, Api.GetString(body, "upload_id"));
                if (jpeg == null)
                {
                    await Api.Fail(context, "No photo was uploaded with this upload_id.");
                    return;
                }

                string caption = Api.GetString(body, "caption");
                MediaRecord item = state.AddUploadedMedia(user.Pk, caption, jpeg);
                long filter;
                if (long.TryParse(Api.GetString(body, "filter_type"), NumberStyles.Integer, CultureInfo.InvariantCulture, out filter))
                {
                    item.FilterType = (int)filter;
                }

                LocationRecord place = Place(state, Api.GetString(body, "location"));
                double lat, lng;
                if (Api.GetString(body, "geotag_enabled") == "1"
                    && double.TryParse(Api.GetString(body, "media_latitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                    && double.TryParse(Api.GetString(body, "media_longitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
                {
                    state.SetGeotag(item.Id, place, lat, lng);
                }
                else if (place != null)
                {
                    lock (state.Lock)
                    {
                        item.Location = place;
                    }
                }

                string usertags = Api.GetString(body, "usertags");
                if (!string.IsNullOrEmpty(usertags))
                {
                    using (JsonDocument tags = JsonDocument.Parse(usertags))
                    {
                        TagUsers(state, item, tags);
                    }
                }

                RecordShares(state, item, user, caption, network => Api.GetString(body, network));
                await Api.Ok(context, writer =>
                {
                    writer.WritePropertyName("media");
                    FeedEndpoints.WriteFeedItem(writer, context, state, item, user);
                });
            }
        }

        /// <summary>
        /// Form: media_id, caption, and share_to_NETWORK=1 with the network's token fields for each
        /// network the user's own post goes to.
        /// </summary>
        private static async Task Share(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            MediaRecord item = state.FindMedia((string)context.Request.RouteValues["id"]);
            if (item == null || item.OwnerPk != user.Pk)
            {
                await Api.Fail(context, "Only your own posts can be shared.");
                return;
            }

            IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            if (form == null || !Networks.Any(n => form[n[1]] == "1"))
            {
                await Api.Fail(context, "No network to share to was chosen.");
                return;
            }

            string[] missing = Networks.FirstOrDefault(n => form[n[1]] == "1" && string.IsNullOrEmpty(form[n[2]]));
            if (missing != null)
            {
                await Api.Fail(context, "Link your " + missing[0] + " account to share to it.");
                return;
            }

            RecordShares(state, item, user, form["caption"], field => field == null || !form.ContainsKey(field) ? null : (string)form[field]);
            await Api.Ok(context, null);
        }

        /// <summary>
        /// Signed: usertags = {"in": [{"user_id", "position": [x, y]}], "removed": ["user id", ...]} as
        /// JSON, from the post's owner. Answers the post with its tags.
        /// </summary>
        private static async Task UpdateUserTags(HttpContext context, ServerState state)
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

                MediaRecord item = state.FindMedia((string)context.Request.RouteValues["id"]);
                if (item == null || item.OwnerPk != user.Pk)
                {
                    await Api.Fail(context, "Only the owner of a post can tag people in it.");
                    return;
                }

                string usertags = Api.GetString(body, "usertags");
                if (!string.IsNullOrEmpty(usertags))
                {
                    using (JsonDocument tags = JsonDocument.Parse(usertags))
                    {
                        JsonElement removed;
                        if (tags.RootElement.TryGetProperty("removed", out removed) && removed.ValueKind == JsonValueKind.Array)
                        {
                            foreach (JsonElement id in removed.EnumerateArray())
                            {
                                long pk;
                                if (long.TryParse(id.ValueKind == JsonValueKind.String ? id.GetString() : id.GetRawText(), out pk))
                                {
                                    state.RemoveUserTag(pk, item.Id);
                                }
                            }
                        }

                        TagUsers(state, item, tags);
                    }
                }

                await Api.Ok(context, writer =>
                {
                    writer.WritePropertyName("media");
                    FeedEndpoints.WriteFeedItem(writer, context, state, item, user);
                });
            }
        }

        /// <summary>
        /// The "in" tags: each user at their position on the photo.
        /// </summary>
        private static void TagUsers(ServerState state, MediaRecord item, JsonDocument tags)
        {
            JsonElement tagged;
            if (!tags.RootElement.TryGetProperty("in", out tagged) || tagged.ValueKind != JsonValueKind.Array)
            {
                return;
            }

            foreach (JsonElement tag in tagged.EnumerateArray())
            {
                JsonElement userId, position;
                long pk;
                if (tag.TryGetProperty("user_id", out userId) && long.TryParse(userId.GetRawText().Trim('"'), out pk)
                    && tag.TryGetProperty("position", out position) && position.ValueKind == JsonValueKind.Array && position.GetArrayLength() == 2)
                {
                    state.AddUserTag(item.Id, pk, position[0].GetDouble(), position[1].GetDouble());
                }
            }
        }

        /// <summary>
        /// The place a Location in JSON names: a known one with the same source and id, else a new one.
        /// </summary>
        private static LocationRecord Place(ServerState state, string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            using (JsonDocument location = JsonDocument.Parse(json))
            {
                string source = Api.GetString(location, "external_source");
                string externalId = Api.GetString(location, "foursquare_v2_id") ?? Api.GetString(location, "external_id");
                LocationRecord known = state.Locations().FirstOrDefault(l => l.ExternalSource == source && externalId != null && l.ExternalId == externalId);
                if (known != null)
                {
                    return known;
                }

                JsonElement lat, lng;
                return state.AddLocation(new LocationRecord
                {
                    Name = Api.GetString(location, "name"),
                    Address = Api.GetString(location, "address"),
                    Lat = location.RootElement.TryGetProperty("lat", out lat) && lat.ValueKind == JsonValueKind.Number ? lat.GetDouble() : 0,
                    Lng = location.RootElement.TryGetProperty("lng", out lng) && lng.ValueKind == JsonValueKind.Number ? lng.GetDouble() : 0,
                    ExternalSource = source,
                    ExternalId = externalId,
                });
            }
        }

        /// <summary>
        /// A share for each network whose flag field reads "1", with its token fields.
        /// </summary>
        private static void RecordShares(ServerState state, MediaRecord item, UserRecord user, string caption, Func<string, string> field)
        {
            foreach (string[] network in Networks.Where(n => field(n[1]) == "1"))
            {
                state.AddShare(new ShareRecord
                {
                    MediaId = item.Id,
                    UserPk = user.Pk,
                    Network = network[0],
                    Token = field(network[2]),
                    Secret = network[3] == null ? null : field(network[3]),
                    Username = network[4] == null ? null : field(network[4]),
                    Caption = caption,
                    Time = ServerState.Now(),
                });
            }
        }
    }
}
