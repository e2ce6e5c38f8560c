// Stand-in for the app's API server: the signed-in user's profile settings (private or public, profile
// picture, tag review), the photos they liked, and user tags (photos of a user, reviewing and removing
// one's tag).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ralrazo.Server
{
    public static class ProfileEndpoints
    {
        public static void Map(IEndpointRouteBuilder routes, ServerState state)
        {
            routes.MapPost(Api.Prefix + "accounts/set_private/", context => SetPrivate(context, state, true));
            routes.MapPost(Api.Prefix + "accounts/set_public/", context => SetPrivate(context, state, false));
            routes.MapPost(Api.Prefix + "accounts/change_profile_picture/", context => ChangeProfilePicture(context, state));
            routes.MapPost(Api.Prefix + "accounts/remove_profile_picture/", context => RemoveProfilePicture(context, state));
            routes.MapGet(Api.Prefix + "feed/liked/", context => Liked(context, state));
            routes.MapGet(Api.Prefix + "usertags/{id}/feed/", context => PhotosOf(context, state));
            routes.MapPost(Api.Prefix + "usertags/settings/", context => TaggingSettings(context, state));
            routes.MapPost(Api.Prefix + "usertags/review/", context => Review(context, state));
            routes.MapPost(Api.Prefix + "usertags/{id}/remove/", context => RemoveTag(context, state));
        }

        /// <summary>
        /// Empty form. Going public lets everyone who asked to follow the user follow them.
        /// </summary>
        private static Task SetPrivate(HttpContext context, ServerState state, bool isPrivate)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            state.SetPrivate(user.Pk, isPrivate);
            return Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }

        /// <summary>
        /// Multipart with the JPEG in the profile_pic part; the user's profile_pic_url then names it.
        /// </summary>
        private static async Task ChangeProfilePicture(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            List<FormPart> parts = await Multipart.Read(context);
            FormPart picture = parts == null ? null : parts.FirstOrDefault(p => p.Name == "profile_pic" && p.Data.Length > 0);
            if (picture == null)
            {
                await Api.Fail(context, "No profile picture was sent.");
                return;
            }

            // Served as image/jpeg, so only a JPEG will do.
            if (picture.Data.Length < 3 || picture.Data[0] != 0xFF || picture.Data[1] != 0xD8 || picture.Data[2] != 0xFF)
            {
                await Api.Fail(context, "The profile picture must be a JPEG image.");
                return;
            }

            state.SetProfilePicture(user.Pk, picture.Data);
            await Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }

        /// <summary>
        /// Empty form: back to the generated picture, under a new URL.
        /// </summary>
        private static Task RemoveProfilePicture(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                return Api.LoginRequired(context);
            }

            state.RemoveProfilePicture(user.Pk);
            return Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }

        /// <summary>
        /// The photos the signed-in user liked and may still see, the newest like first, in pages.
        /// </summary>
        private static Task Liked(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            if (viewer == null)
            {
                return Api.LoginRequired(context);
            }

            return FeedEndpoints.WritePage(context, state, viewer, Visible(state, viewer, state.LikedMedia(viewer.Pk)));
        }

        /// <summary>
        /// The photos of the route's user (see ServerState.PhotosOf) the viewer may see, newest first, in pages.
        /// </summary>
        private static Task PhotosOf(HttpContext context, ServerState state)
        {
            UserRecord viewer = Api.CurrentUser(context, state);
            long id;
            UserRecord user = long.TryParse((string)context.Request.RouteValues["id"], out id) ? state.FindUser(id) : null;
            if (user == null)
            {
                return Api.Fail(context, "User not found");
            }

            if (!state.CanSee(viewer == null ? 0 : viewer.Pk, user))
            {
                return Api.Fail(context, "Not authorized to view user");
            }

            return FeedEndpoints.WritePage(context, state, viewer, Visible(state, viewer, state.PhotosOf(user.Pk)));
        }

        private static List<MediaRecord> Visible(ServerState state, UserRecord viewer, List<MediaRecord> items)
        {
            return items.Where(m =>
            {
                UserRecord owner = state.FindUser(m.OwnerPk);
                return owner != null && state.CanSee(viewer == null ? 0 : viewer.Pk, owner);
            }).ToList();
        }

        /// <summary>
        /// Signed {_uid, enabled "1" or "0"}: whether the user reviews the tags of them before they
        /// show in their photos. Answers the user.
        /// </summary>
        private static async Task TaggingSettings(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string enabled;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                enabled = Api.GetString(body, "enabled");
            }

            if (enabled != "1" && enabled != "0")
            {
                await Api.Fail(context, "enabled must be 1 or 0");
                return;
            }

            state.SetUsertagReview(user.Pk, enabled == "1");
            await Api.Ok(context, writer => Api.WriteUser(writer, "user", user, state, context));
        }

        /// <summary>
        /// Signed {_uid, approve: media id} or {_uid, remove: media id}: the signed-in user's answer to
        /// their tag on the photo (see ServerState.ReviewUserTag).
        /// </summary>
        private static async Task Review(HttpContext context, ServerState state)
        {
            UserRecord user = Api.CurrentUser(context, state);
            if (user == null)
            {
                await Api.LoginRequired(context);
                return;
            }

            string approve;
            string remove;
            using (JsonDocument body = await Api.ReadSignedBody(context))
            {
                if (body == null)
                {
                    await Api.Fail(context, "invalid signature");
                    return;
                }

                approve = Api.GetString(body, "approve");
                remove = Api.GetString(body, "remove");
            }

            bool approved = !string.IsNullOrEmpty(approve);
            if (!state.ReviewUserTag(user.Pk, approved ? approve : remove, approved))
            {
                await Api.Fail(context, "You are not tagged in this photo.");
                return;
            }

            await Api.Ok(context, null);
        }

        /// <summary>
        /// Signed empty body: takes the signed-in user's tag off the route's photo.
        /// </summary>
        private static async Task RemoveTag(HttpContext context, ServerState state)
        {
            UserRecord user = await Api.SignedUser(context, state);
            if (user == null)
            {
                return;
            }

            if (!state.RemoveUserTag(user.Pk, (string)context.Request.RouteValues["id"]))
            {
                await Api.Fail(context, "You are not tagged in this photo.");
                return;
            }

            await Api.Ok(context, null);
        }
    }
}
