// Stand-in for the app's API server: finding people to follow (suggested users, the people of the
// phone's address book who use the app, in the settings and the onboarding forms) and following many
// at once.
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
    public static class FindFriendsEndpoints
    {
        /// <summary>
        /// Most users a suggestion group lists.
        /// </summary>
        public const int GroupSize = 10;

        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapGet(Api.Prefix + "friendships/suggested/", context => Suggested(context, state));
            routes.MapPost(Api.Prefix + "address_book/find_contacts/", context => FindContacts(context, state, false));
            routes.MapPost(Api.Prefix + "address_book/nux_find_contacts/", context => FindContacts(context, state, true));
            routes.MapPost(Api.Prefix + "friendships/create_many/", context => CreateMany(context, state));
        }

        /// <summary>
        /// Whether the viewer may be shown other as someone to follow: not the viewer, not followed or
        /// asked already, no block either way.
        /// </summary>
        private static bool Suggestable(ServerState state, UserRecord viewer, UserRecord other)
        {
            return other.Pk != viewer.Pk && !state.IsFollowing(viewer.Pk, other.Pk) && !state.HasRequestedFollow(viewer.Pk, other.Pk)
                && !state.IsBlocking(viewer.Pk, other.Pk) && !state.IsBlocking(other.Pk, viewer.Pk);
        }

        /// <summary>
        /// Groups of {caption, user, thumbnail_urls}: the people those the viewer follows follow, the
        /// people who follow the viewer, and the most followed people with photos. One user may be in
        /// more than one group.
        /// </summary>
        private static Task Suggested(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                return Api.LoginRequired(context);
            }

            List<List<KeyValuePair<string, UserRecord>>> groups = new List<List<KeyValuePair<string, UserRecord>>>();
            List<KeyValuePair<string, UserRecord>> friendsOfFriends = new List<KeyValuePair<string, UserRecord>>();
            foreach (UserRecord friend in state.Following(viewer.Pk))
            {
                foreach (UserRecord other in state.Following(friend.Pk))
                {
                    if (Suggestable(state, viewer, other) && friendsOfFriends.All(s => s.Value.Pk != other.Pk))
                    {
                        friendsOfFriends.Add(new KeyValuePair<string, UserRecord>("Followed by " + friend.Username, other));
                    }
                }
            }

            groups.Add(friendsOfFriends);
            groups.Add(state.Followers(viewer.Pk).Where(other => Suggestable(state, viewer, other))
                .Select(other => new KeyValuePair<string, UserRecord>("Follows you", other)).ToList());
            groups.Add(state.Users().Where(other => Suggestable(state, viewer, other) && state.MediaCount(other.Pk) > 0)
                .OrderByDescending(other => state.FollowerCount(other.Pk)).ThenBy(other => other.Pk)
                .Select(other => new KeyValuePair<string, UserRecord>("Popular on Ralrazo", other)).ToList());

            return Api.Ok(context, writer =>
            {
                writer.WriteStartArray("groups");
                foreach (List<KeyValuePair<string, UserRecord>> group in groups.Where(g => g.Count > 0))
                {
                    writer.WriteStartObject();
                    WriteItems(writer, group.Take(GroupSize), viewer, state, context);
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            });
        }

        /// <summary>
        /// "items": [{caption, user, thumbnail_urls}], the thumbnails of the user's newest photos the
        /// viewer may see.
        /// </summary>
        private static void WriteItems(Utf8JsonWriter writer, IEnumerable<KeyValuePair<string, UserRecord>> items, UserRecord viewer, ServerState state, HttpContext context)
        {
            writer.WriteStartArray("items");
            foreach (KeyValuePair<string, UserRecord> item in items)
            {
                writer.WriteStartObject();
                writer.WriteString("caption", item.Key);
                Api.WriteUser(writer, "user", item.Value, state, context);
                writer.WriteStartArray("thumbnail_urls");
                if (state.CanSee(viewer.Pk, item.Value))
                {
                    foreach (MediaRecord photo in state.MediaBy(new[] { item.Value.Pk }).OrderByDescending(m => m.TakenAt).Take(3))
                    {
                        writer.WriteStringValue(FeedEndpoints.ImageUrl(context, photo, photo.Widths.Count > 0 ? photo.Widths.Min() : ServerState.ImageWidths.Min()));
                    }
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Form contacts=[{phone_numbers, first_name, last_name, email_addresses}, ...]: the users whose
        /// e-mail address or phone number a contact holds (the viewer aside), as "users", or for the
        /// onboarding as "items" captioned with the contact's name.
        /// </summary>
        private static async Task FindContacts(HttpContext context, ServerState state, bool nux)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string contacts = "";
            if (context.Request.HasFormContentType)
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                contacts = form["contacts"].ToString();
            }

            List<KeyValuePair<string, UserRecord>> found = new List<KeyValuePair<string, UserRecord>>();
            try
            {
                using (JsonDocument document = JsonDocument.Parse(contacts))
                {
                    foreach (JsonElement contact in document.RootElement.EnumerateArray())
                    {
                        UserRecord user = Strings(contact, "email_addresses").Select(state.FindUserByEmail)
                            .Concat(Strings(contact, "phone_numbers").Select(state.FindUserByPhone))
                            .FirstOrDefault(u => u != null);
                        if (user != null && user.Pk != viewer.Pk && !state.IsBlocking(user.Pk, viewer.Pk) && found.All(f => f.Value.Pk != user.Pk))
                        {
                            string name = (Text(contact, "first_name") + " " + Text(contact, "last_name")).Trim();
                            found.Add(new KeyValuePair<string, UserRecord>(name.Length > 0 ? name : user.FullName, user));
                        }
                    }
                }
            }
            catch (JsonException)
            {
                await Api.Fail(context, "contacts is not a list of contacts");
                return;
            }
            catch (InvalidOperationException)
            {
                await Api.Fail(context, "contacts is not a list of contacts");
                return;
            }

            await Api.Ok(context, writer =>
            {
                if (nux)
                {
                    WriteItems(writer, found, viewer, state, context);
                }
                else
                {
                    Api.WriteUsers(writer, "users", found.Select(f => f.Value), state, context);
                }
            });
        }

        private static IEnumerable<string> Strings(JsonElement contact, string name)
        {
            JsonElement list;
            if (contact.ValueKind == JsonValueKind.Object && contact.TryGetProperty(name, out list) && list.ValueKind == JsonValueKind.Array)
            {
                return list.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.String).Select(e => e.GetString()).ToList();
            }

            return new List<string>();
        }

        private static string Text(JsonElement contact, string name)
        {
            JsonElement value;
            return contact.ValueKind == JsonValueKind.Object && contact.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : "";
        }

        /// <summary>
        /// Signed {_uid, user_ids: "1,2,..."}: follows each of the users (or asks the private ones), and
        /// answers the viewer's relationship to each, keyed by pk.
        /// </summary>
        private static async Task CreateMany(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string ids;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                ids = Api.GetString(body, "user_ids") ?? "";
            }

            List<UserRecord> others = new List<UserRecord>();
            foreach (string part in ids.Split(','))
            {
                long id;
                UserRecord other;
                if (long.TryParse(part.Trim(), out id) && (other = state.FindUser(id)) != null && other.Pk != viewer.Pk
                    && !state.IsBlocking(other.Pk, viewer.Pk) && !others.Contains(other))
                {
                    others.Add(other);
                }
            }

            foreach (UserRecord other in others)
            {
                state.FollowOrRequest(viewer.Pk, other.Pk);
            }

            await Api.Ok(context, writer =>
            {
                writer.WriteStartObject("friendship_statuses");
                foreach (UserRecord other in others)
                {
                    writer.WriteStartObject(other.Pk.ToString(CultureInfo.InvariantCulture));
                    writer.WriteBoolean("following", state.IsFollowing(viewer.Pk, other.Pk));
                    writer.WriteBoolean("is_private", other.IsPrivate);
                    writer.WriteBoolean("outgoing_request", state.HasRequestedFollow(viewer.Pk, other.Pk));
                    writer.WriteEndObject();
                }

                writer.WriteEndObject();
            });
        }
    }
}
