// Stand-in for the app's API server: hashtags (search, info, feed), places (feed), the photo map
// (a user's geotagged photos, taking photos off it and its ticket), and the Foursquare venue search
// the app calls through its proxy.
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
    public static class ExploreEndpoints
    {
        /// <summary>
        /// Farthest a venue may be from the searched point, in km.
        /// </summary>
        public const double VenueRadius = 50;

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Api.Prefix + "tags/search/", context => TagSearch(context, state));
            routes.MapGet(Api.Prefix + "tags/{tag}/info/", context => TagInfo(context, state));
            routes.MapGet(Api.Prefix + "feed/tag/{tag}/", context => TagFeed(context, state));
            routes.MapGet(Api.Prefix + "feed/location/{id}/", context => LocationFeed(context, state));
            routes.MapGet(Api.Prefix + "maps/user/{id}/", context => MappedPhotos(context, state));
            routes.MapPost(Api.Prefix + "maps/remove_geo_media/", context => RemoveGeoMedia(context, state));
            routes.MapGet(Api.Prefix + "maps/ticket/{ticket}/", context => Ticket(context, state));
            routes.MapGet("/v2/venues/search/", context => Venues(context, state));
        }

        /// <summary>
        /// The photos the viewer (or null) may see, newest first.
        /// </summary>
        private static List<MediaRecord> Visible(ServerState state, UserRecord viewer)
        {
            return state.MediaBy(null).Where(m =>
            {
                UserRecord owner = state.FindUser(m.OwnerPk);
                return owner != null && state.CanSee(viewer == null ? 0 : viewer.Pk, owner);
            }).ToList();
        }

        private static string TagName(string text)
        {
            return (text ?? "").Trim().TrimStart('#').ToLowerInvariant();
        }

        /// <summary>
        /// ?q=: the hashtags of the photos the viewer may see whose name holds q (those starting with it
        /// first, then the most used), each with its media_count.
        /// </summary>
        private static Task TagSearch(HttpContext context, ServerState state)
        {
            string query = TagName(context.Request.Query["q"]);
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (MediaRecord item in Visible(state, Api.CurrentUser(context, state)))
            {
                foreach (string tag in state.Hashtags(item))
                {
                    counts[tag] = counts.GetValueOrDefault(tag) + 1;
                }
            }

            List<KeyValuePair<string, int>> results = counts
                .Where(c => query.Length > 0 && c.Key.Contains(query))
                .OrderBy(c => !c.Key.StartsWith(query))
                .ThenByDescending(c => c.Value)
                .ThenBy(c => c.Key, StringComparer.Ordinal)
                .ToList();
            return Api.Ok(context, writer =>
            {
                writer.WriteStartArray("results");
                foreach (KeyValuePair<string, int> result in results)
                {
                    writer.WriteStartObject();
                    writer.WriteString("name", result.Key);
                    writer.WriteNumber("media_count", result.Value);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            });
        }

        /// <summary>
        /// The photos the viewer may see that carry #tag in the caption or a comment, newest first.
        /// </summary>
        private static List<MediaRecord> Tagged(HttpContext context, ServerState state, UserRecord viewer)
        {
            string tag = TagName((string)context.Request.RouteValues["tag"]);
            return Visible(state, viewer).Where(m => state.Hashtags(m).Contains(tag)).ToList();
        }

        private static Task TagInfo(HttpContext context, ServerState state)
        {
            int count = Tagged(context, state, Api.CurrentUser(context, state)).Count;
            return Api.Ok(context, writer =>
            {
                writer.WriteString("name", TagName((string)context.Request.RouteValues["tag"]));
                writer.WriteNumber("media_count", count);
            });
        }

        private static Task TagFeed(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            return FeedEndpoints.WritePage(context, state, viewer, Tagged(context, state, viewer));
        }

        /// <summary>
        /// The photos taken at the place (its pk) that the viewer may see, newest first.
        /// </summary>
        private static Task LocationFeed(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            long id;
            LocationRecord location = null;
            if (long.TryParse((string)context.Request.RouteValues["id"], out id))
            {
                location = state.FindLocation(id);
            }

            if (location == null)
            {
                return Api.Fail(context, "Location not found");
            }

            HashSet<string> visible = new HashSet<string>(Visible(state, viewer).Select(m => m.Id));
            return FeedEndpoints.WritePage(context, state, viewer, state.MediaAt(location.Pk).Where(m => visible.Contains(m.Id)).ToList());
        }

        /// <summary>
        /// The user's photo map: each geotagged photo with its place and image URLs, newest first.
        /// </summary>
        private static Task MappedPhotos(HttpContext context, ServerState state)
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

            List<MediaRecord> items = state.GeoMedia(owner.Pk);
            return Api.Ok(context, writer =>
            {
                writer.WriteStartArray("geo_media");
                foreach (MediaRecord item in items)
                {
                    List<int> widths = item.Widths.OrderByDescending(w => w).ToList();
                    writer.WriteStartObject();
                    writer.WriteString("media_id", item.Id);
                    writer.WriteString("display_url", FeedEndpoints.ImageUrl(context, item, widths[0]));
                    writer.WriteString("low_res_url", FeedEndpoints.ImageUrl(context, item, widths.FirstOrDefault(w => w <= 320, widths[widths.Count - 1])));
                    writer.WriteString("thumbnail", FeedEndpoints.ImageUrl(context, item, widths[widths.Count - 1]));
                    writer.WriteNumber("lat", item.Lat.Value);
                    writer.WriteNumber("lng", item.Lng.Value);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            });
        }

        /// <summary>
        /// Form media_ids_to_remove=a,b: those of the photos that are the signed-in user's own leave
        /// their photo map at once; the ticket tells it is done.
        /// </summary>
        private static async Task RemoveGeoMedia(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string ids = "";
            if (context.Request.HasFormContentType)
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                ids = form["media_ids_to_remove"].ToString();
            }

            GeoTicketRecord ticket = state.RemoveGeotags(user.Pk, ids.Split(',', StringSplitOptions.RemoveEmptyEntries));
            await Api.Ok(context, writer => writer.WriteString("ticket", ticket.Ticket));
        }

        /// <summary>
        /// The state of the user's removal: ok, as a removal is done when it is asked for.
        /// </summary>
        private static Task Ticket(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            GeoTicketRecord ticket = state.FindGeoTicket((string)context.Request.RouteValues["ticket"]);
            if (ticket == null || ticket.UserPk != user.Pk)
            {
                return Api.Fail(context, "Ticket not found");
            }

            return Api.Ok(context, null);
        }

        /// <summary>
        /// ?ll=lat,lng&amp;query=&amp;limit=: the Foursquare places within VenueRadius of the point whose
        /// name holds the query, nearest first, in Foursquare's answer shape.
        /// </summary>
        private static async Task Venues(HttpContext context, ServerState state)
        {
            string[] ll = ((string)context.Request.Query["ll"] ?? "").Split(',');
            double lat, lng;
            int limit;
            if (ll.Length != 2
                || !double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng))
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsJsonAsync(new { meta = new { code = 400, errorType = "param_error", errorDetail = "Must provide parameter ll" } });
                return;
            }

            if (!int.TryParse(context.Request.Query["limit"], out limit) || limit <= 0)
            {
                limit = 30;
            }

            string query = ((string)context.Request.Query["query"] ?? "").Trim();
            var venues = state.Locations()
                .Where(l => l.ExternalSource == "foursquare" && l.Name.Contains(query, StringComparison.OrdinalIgnoreCase))
                .Select(l => new { Location = l, Distance = Distance(lat, lng, l.Lat, l.Lng) })
                .Where(v => v.Distance <= VenueRadius)
                .OrderBy(v => v.Distance)
                .Take(limit)
                .Select(v => new { id = v.Location.ExternalId, name = v.Location.Name, location = new { address = v.Location.Address, lat = v.Location.Lat, lng = v.Location.Lng } })
                .ToList();
            await context.Response.WriteAsJsonAsync(new { meta = new { code = 200, requestId = Guid.NewGuid().ToString("N") }, response = new { venues = venues } });
        }

        /// <summary>
        /// Great-circle distance in km.
        /// </summary>
        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double toRadians = Math.PI / 180;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * toRadians / 2), 2)
                + Math.Cos(lat1 * toRadians) * Math.Cos(lat2 * toRadians) * Math.Pow(Math.Sin((lng2 - lng1) * toRadians / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }
    }
}
