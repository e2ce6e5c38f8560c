/*
 * Builds absolute Uri objects for the photo service's REST endpoints. Each public builder fills a
 * relative path template from the nested EndpointUris constants with its arguments. It then hands
 * the path to CreateUri, which places it into a base produced by GetBaseUri from scheme, host and,
 * by default, an api/v1 segment. The RALRAZO_API environment variable is read on every call and
 * can replace scheme and host. The two report builders also append a signed query whose hash comes
 * from ClientIdentity.ModelHelper, so that helper must be assigned before either is called.
 */
using System;
using System.Globalization;
using System.Net;
using static Ralrazo.NewCore.API.UriHelper;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.NewCore.API
{
    public static class UriHelper
    {
        private const string HttpPrefix = "http://";
        private const string HttpSecurePrefix = "https://";
        private const string BaseUri = "api.photoservice.example";
        private const string ApiVersion = "v1";
        private const string BaseFormatWithApi = "{0}{1}/api/{2}";
        /// <summary>
        /// Composes only scheme and host; it is used for endpoints that live directly under the
        /// host root.
        /// </summary>
        private const string BaseFormatNoApi = "{0}{1}";
        /// <summary>
        /// Appends a user_id pair after the key-version pair. For example, "ig_sig_key_version=99"
        /// and user 7 give "ig_sig_key_version=99&amp;user_id=7".
        /// </summary>
        private const string UserIdSignature = "{0}&user_id={1}";
        private const string MediaIdSignature = "{0}&media_id={1}";
        private const string SignatureKeyVersionParameter = "ig_sig_key_version";
        private const string SignatureKeyVersion = "99";

        /// <summary>
        /// Returns a composite format string, not a finished address: the trailing "/{0}" is the
        /// slot CreateUri later fills with the endpoint path.
        /// </summary>
        private static string GetBaseUri(bool secure = false, bool hasApi = true)
        {
            string prefix = secure ? HttpSecurePrefix : HttpPrefix;
            string baseUri = BaseUri;
            // This is read on each call, so a change to the variable affects the next URI built
            // without any cached state.
            string apiOverride = Environment.GetEnvironmentVariable("RALRAZO_API");
            if (!string.IsNullOrEmpty(apiOverride))
            {
                // RALRAZO_API names the scheme and host that stand for the service's own.
                prefix = string.Empty;
                // A trailing slash is trimmed so joining with "/api/..." or "/{0}" does not
                // produce a double slash. Because the result is used as a format string again, the
                // override must not contain braces.
                baseUri = apiOverride.TrimEnd('/');
            }

            if (hasApi)
            {
                // "/{0}" is concatenated after this Format call rather than inside the template,
                // so the placeholder survives to the second formatting step in CreateUri.
                return string.Format(BaseFormatWithApi, prefix, baseUri, ApiVersion) + "/{0}";
            }

            return string.Format(BaseFormatNoApi, prefix, baseUri) + "/{0}";
        }

        private static Uri CreateUri(string suffix, bool secure = false, bool hasApi = true)
        {
            // The path is formatted with the invariant culture and parsed as an absolute Uri. A
            // base without a scheme, for example from a bare-host override, makes the Uri
            // constructor throw UriFormatException.
            return new Uri(string.Format(CultureInfo.InvariantCulture, GetBaseUri(secure, hasApi), suffix));
        }

        /// <summary>
        /// Produces "ig_sig_key_version=99&amp;user_id=&lt;userId&gt;", used as the whole query of
        /// the news endpoints.
        /// </summary>
        private static string CreateUserIdSignature(string userId)
        {
            string deviceIdParameter = string.Format("{0}={1}", SignatureKeyVersionParameter, SignatureKeyVersion);
            return string.Format(UserIdSignature, deviceIdParameter, userId);
        }

        /// <summary>
        /// The argument becomes the media_id value despite its parameter name; both callers pass a
        /// media id. The result is "ig_sig_key_version=99&amp;media_id=&lt;id&gt;".
        /// </summary>
        private static string CreateMediaIdSignature(string userId)
        {
            string deviceIdParameter = string.Format("{0}={1}", SignatureKeyVersionParameter, SignatureKeyVersion);
            return string.Format(MediaIdSignature, deviceIdParameter, userId);
        }

        public static Uri GetUserTagUpdateUri(string mediaId)
        {
            // An empty string is rejected the same way as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(mediaId))
            {
                throw new ArgumentNullException("mediaId");
            }

            // mediaId is inserted into the path as given, without escaping.
            string suffix = string.Format(EndpointUris.UserTagUpdateUri, mediaId);
            return CreateUri(suffix);
        }

        public static Uri GetUserTagReviewUri()
        {
            const string suffix = EndpointUris.UserTagReviewUri;
            return CreateUri(suffix);
        }

        public static Uri GetPhotosOfYouUri(MediaUriParams mediaParams, string nextId)
        {
            if (mediaParams == null)
            {
                throw new ArgumentNullException("mediaParams");
            }

            // nextId is the paging cursor: null or empty asks for the first page, otherwise it is
            // sent as max_id. The explicit false, true match CreateUri's defaults, so this uses
            // http with the api segment.
            return CreateUri(string.IsNullOrEmpty(nextId)
                ? string.Format(EndpointUris.PhotosOfYouUri, mediaParams.UserId)
                : string.Format(EndpointUris.PhotosOfYouUriWithMaxId, mediaParams.UserId, nextId), false, true);
        }

        public static Uri GetPushRegisterUri()
        {
            const string suffix = EndpointUris.PushRegisterUri;
            return CreateUri(suffix);
        }

        public static Uri GetEditPushSettingsUri()
        {
            const string suffix = EndpointUris.EditPushSettingsUri;
            // hasApi false drops the api/v1 segment, so the path sits directly under the host.
            return CreateUri(suffix, false, false);
        }

        public static Uri GetFeedUri(MediaUriParams uriParams, string nextId)
        {
            if (uriParams == null)
            {
                // A null uriParams raises ArgumentException here, not ArgumentNullException as in
                // the sibling builders; the timeline path itself carries no user id.
                throw new ArgumentException("uriParams");
            }

            // Unlike the other paged builders, whitespace-only nextId also counts as no cursor
            // here, because IsNullOrWhiteSpace is used.
            return CreateUri(string.IsNullOrWhiteSpace(nextId) ? EndpointUris.FeedUri : string.Format(CultureInfo.InvariantCulture, EndpointUris.FeedUriWithMaxId, nextId));
        }

        public static Uri GetRageShakeReportUri()
        {
            // This is a fixed absolute address on another host. It ignores the RALRAZO_API
            // override and the api/v1 base entirely.
            return new Uri("https://api.facebook.com/method/bug.create");
        }

        public static Uri GetUserInfoUri(long userId)
        {
            string suffix = string.Format(EndpointUris.UserInfoUri, userId);
            // secure true makes the base use https. For example, user 42 gives the base followed
            // by "users/42/info/".
            return CreateUri(suffix, true);
        }

        public static Uri GetLoginUri()
        {
            const string suffix = EndpointUris.LoginUri;
            return CreateUri(suffix, true);
        }

        public static Uri GetUserNameInfoUri(string username)
        {
            // Empty usernames are rejected before formatting, with ArgumentNullException.
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }

            string suffix = string.Format(EndpointUris.UserNameInfoUri, username);
            return CreateUri(suffix, true);
        }

        public static Uri GetUserMediaRecentUri(MediaUriParams uriParams, string nextId)
        {
            if (uriParams == null)
            {
                throw new ArgumentNullException("uriParams");
            }

            // This is the same cursor rule as GetPhotosOfYouUri: uriParams.UserId always fills the
            // path, and nextId is added only when non-empty.
            return CreateUri(string.IsNullOrEmpty(nextId)
                ? string.Format(EndpointUris.UserFeedUri, uriParams.UserId)
                : string.Format(EndpointUris.UserFeedUriWithMaxId, uriParams.UserId, nextId));
        }

        public static Uri GetSearchUsersUri(string query)
        {
            // query is placed after q= exactly as given; this method applies no escaping.
            string suffix = string.Format(EndpointUris.SearchUsersUri, query);
            return CreateUri(suffix, true);
        }

        public static WebRequest CreateLiveWebRequest(Uri target)
        {
            // CreateHttp returns an HttpWebRequest for http and https targets and throws
            // NotSupportedException for other schemes.
            return WebRequest.CreateHttp(target);
        }

        public static Uri GetUsersLikedMediaUri(MediaUriParams mediaUriParams, string nextId)
        {
            if (mediaUriParams == null)
            {
                throw new ArgumentNullException("mediaUriParams");
            }

            string suffix;
            // The liked feed is the caller's own, so no user id enters the path; only the cursor
            // varies.
            if (!string.IsNullOrEmpty(nextId))
            {
                suffix = string.Format(EndpointUris.UserLikedMediaUriWithMaxId, nextId);
            }
            else
            {
                suffix = EndpointUris.UserLikedMediaUri;
            }

            return CreateUri(suffix);
        }

        public static Uri GetListOfUsersFollowsUri(long userId)
        {
            // For example, userId 42 gives "friendships/42/following/" under an https base.
            string suffix = string.Format(EndpointUris.ListOfUsersFollowsUri, userId);
            return CreateUri(suffix, true);
        }

        public static Uri GetListOfUsersFollowedByUri(long userId)
        {
            string suffix = string.Format(EndpointUris.ListOfUsersFollowedByUri, userId);
            return CreateUri(suffix, true);
        }

        public static Uri GetRelationshipToUserUri(long userId)
        {
            string suffix = string.Format(EndpointUris.RelationshipToUserUri, userId);
            return CreateUri(suffix);
        }

        public static Uri GetSetRelationshipToUserUri(RelationshipAction action, long userId)
        {
            // The enum member's name, lowercased with the current culture, becomes the action
            // segment. For example, a member named Abc with user 42 yields "friendships/abc/42/".
            string suffix = string.Format(EndpointUris.SetRelationshipToUserUri, action.ToString().ToLower(), userId);
            return CreateUri(suffix);
        }

        public static Uri GetSetRelationshipToManyUsersUri()
        {
            var suffix = EndpointUris.SetRelationshipToManyUsersUri;
            // Multi-user relationship endpoints carry no ids in the path.
            return CreateUri(suffix, true);
        }

        public static Uri GetRelationshipToManyUsersUri()
        {
            var suffix = EndpointUris.RelationshipToManyUsersUri;
            return CreateUri(suffix);
        }

        public static Uri GetMediaByMediaIdUri(string mediaId)
        {
            string suffix = string.Format(EndpointUris.MediaByMediaIdUri, mediaId);
            return CreateUri(suffix, true);
        }

        public static Uri GetPopularMediaUri()
        {
            const string suffix = EndpointUris.PopularMediaUri;
            return CreateUri(suffix, true);
        }

        public static Uri GetCommentsForMediaUri(string mediaId)
        {
            string suffix = string.Format(EndpointUris.CommentsForMediaUri, mediaId);
            return CreateUri(suffix, true);
        }

        public static Uri GetNewsUri(string userId)
        {
            // The signature string forms the entire query. For example, user "7" gives
            // "news/inbox/?ig_sig_key_version=99&user_id=7".
            string signature = CreateUserIdSignature(userId);
            string suffix = string.Format(EndpointUris.NewsUri, signature);
            return CreateUri(suffix);
        }

        public static Uri GetFollowingNewsUri(string userId)
        {
            string signature = CreateUserIdSignature(userId);
            string suffix = string.Format(EndpointUris.FollowingNewsUri, signature);
            return CreateUri(suffix);
        }

        public static Uri GetSetComentsForMediaUri(string mediaId)
        {
            string suffix = string.Format(EndpointUris.SetCommentsForMediaUri, mediaId);
            return CreateUri(suffix, true);
        }

        public static Uri GetReportMediaUri(string mediaId)
        {
            // The same key-version and media_id string is both hashed and sent, so the server can
            // recompute the hash over the query it receives.
            string signature = CreateMediaIdSignature(mediaId);
            // The signature is hashed as its UTF-8 bytes, so the hash depends on the exact
            // characters of mediaId.
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(signature);
            // ClientIdentity.ModelHelper must be set before this call; otherwise dereferencing it
            // fails with NullReferenceException.
            string fingerPrint = ClientIdentity.ModelHelper.GenerateKeyedHash(messageBytes);
            // Fills "media/{0}/flag/?{1}&ig_sig={2}", so mediaId appears twice, once in the path
            // and once inside the signed query.
            string suffix = string.Format(EndpointUris.ReportMediaUri, mediaId, signature, fingerPrint);
            // The report endpoint uses plain http with no api/v1 segment.
            return CreateUri(suffix, false, false);
        }

        public static Uri GetShareMediaUri(string mediaId)
        {
            string suffix = string.Format(EndpointUris.ShareMediaUri, mediaId);
            return CreateUri(suffix, true);
        }

        public static Uri GetFbSignupUri()
        {
            var suffix = EndpointUris.FbSignupUri;
            return CreateUri(suffix, true);
        }

        /// <summary>
        /// Bundles the paging inputs that feed builders read. TagName is also reused to carry a
        /// location code in GetMediaFromLocationCodeUri.
        /// </summary>
        public class MediaUriParams : IQueryParameters
        {
            public MediaUriParams(long userId, string tagName, int pageSize)
            {
                this.UserId = userId;
                this.TagName = tagName;
                this.PageSize = pageSize;
            }

            public long UserId { get; set; }

            public string TagName { get; set; }

            public int PageSize { get; set; }
        }

        /// <summary>
        /// From here, methods whose names lack the Get prefix, plus a few reordered names, forward
        /// to the Get builders and add no behaviour of their own.
        /// </summary>
        public static Uri FeedUri(MediaUriParams uriParams, string nextId)
        {
            return GetFeedUri(uriParams, nextId);
        }

        public static Uri PhotosOfYouUri(MediaUriParams mediaParams, string nextId)
        {
            return GetPhotosOfYouUri(mediaParams, nextId);
        }

        public static Uri SearchUsersUri(string query)
        {
            return GetSearchUsersUri(query);
        }

        public static Uri GetMediaPopularUri()
        {
            return GetPopularMediaUri();
        }

        public static Uri SetCommentsForMediaUri(string mediaId)
        {
            return GetSetComentsForMediaUri(mediaId);
        }

        public static Uri GetNewsFollowingUri(string userId)
        {
            return GetFollowingNewsUri(userId);
        }

        public static Uri GetRelationshipToUserManyUri()
        {
            return GetRelationshipToManyUsersUri();
        }

        public static Uri SetRelationshipToUserUri(RelationshipAction action, long userId)
        {
            return GetSetRelationshipToUserUri(action, userId);
        }

        public static Uri SetRelationshipToManyUsersUri()
        {
            return GetSetRelationshipToManyUsersUri();
        }

        public static Uri PushRegisterUri()
        {
            return GetPushRegisterUri();
        }

        public static Uri EditPushSettings()
        {
            return GetEditPushSettingsUri();
        }

        public static Uri GetMediaFromTagNameUri(MediaUriParams uriParams, string nextId)
        {
            // uriParams is dereferenced without a check, so it must not be null. TagName goes into
            // the path unescaped, unlike GetTagFromTagNameUri.
            return CreateUri(string.IsNullOrEmpty(nextId)
                ? string.Format(EndpointUris.TagFeedUri, uriParams.TagName)
                : string.Format(EndpointUris.TagFeedUriWithMaxId, uriParams.TagName, nextId));
        }

        public static Uri GetMediaFromLocationCodeUri(MediaUriParams uriParams, string nextId)
        {
            // The location code is taken from TagName, and cursor handling matches the tag feed.
            return CreateUri(string.IsNullOrEmpty(nextId)
                ? string.Format(EndpointUris.LocationFeedUri, uriParams.TagName)
                : string.Format(EndpointUris.LocationFeedUriWithMaxId, uriParams.TagName, nextId));
        }

        public static Uri VerifyFacebookAccessTokenUri()
        {
            return CreateUri(EndpointUris.VerifyFacebookTokenUri, true);
        }

        public static Uri GetAutocompleteList()
        {
            return CreateUri(EndpointUris.AutocompleteListUri);
        }

        public static Uri GetMappedPhotosByUserIdUri(string userId)
        {
            return CreateUri(string.Format(EndpointUris.MappedPhotosUri, userId));
        }

        public static Uri GetDeleteCommentUri(string mediaId, string commentId)
        {
            return CreateUri(string.Format(EndpointUris.DeleteCommentUri, mediaId, commentId), true);
        }

        public static Uri GetLikeUri(string mediaId)
        {
            return CreateUri(string.Format(EndpointUris.LikersUri, mediaId));
        }

        public static Uri GetSetLikeUri(string mediaId, bool like)
        {
            // like chooses between the like and unlike templates; both take only the media id.
            return CreateUri(string.Format(like ? EndpointUris.LikeUri : EndpointUris.UnlikeUri, mediaId));
        }

        public static Uri GetTagFromTagNameUri(string tagName)
        {
            // EscapeDataString percent-encodes reserved characters, so "a b" becomes "a%20b". A
            // null tagName throws ArgumentNullException before any URI is built.
            return CreateUri(string.Format(EndpointUris.TagInfoUri, Uri.EscapeDataString(tagName)));
        }

        public static Uri SearchTagNameUri(string query)
        {
            // The query is escaped the same way before being placed after q=.
            return CreateUri(string.Format(EndpointUris.TagSearchUri, Uri.EscapeDataString(query)));
        }

        public static Uri GetProfileInfo()
        {
            return CreateUri(EndpointUris.CurrentUserInfoUri, true);
        }

        public static Uri UploadPhotoUri()
        {
            return CreateUri(EndpointUris.UploadPhotoUri);
        }

        public static Uri ConfigureMediaUri()
        {
            return CreateUri(EndpointUris.ConfigureMediaUri);
        }

        public static Uri UpdateProfileUri()
        {
            return CreateUri(EndpointUris.UpdateProfileUri, true);
        }

        public static Uri UpdateProfilePictureUri()
        {
            return CreateUri(EndpointUris.UpdateProfilePictureUri, true);
        }

        public static Uri DeletePhotoUri(string mediaId)
        {
            return CreateUri(string.Format(EndpointUris.DeletePhotoUri, mediaId));
        }

        public static Uri DeleteProfilePictureUri()
        {
            return CreateUri(EndpointUris.DeleteProfilePictureUri, true);
        }

        public static Uri ChangePassword()
        {
            return CreateUri(EndpointUris.ChangePasswordUri, true);
        }

        public static Uri CheckUsername()
        {
            return CreateUri(EndpointUris.CheckUsernameUri, true);
        }

        public static Uri AccountCreate()
        {
            return CreateUri(EndpointUris.AccountCreateUri, true);
        }

        public static Uri FindAddressBookContacts()
        {
            return CreateUri(EndpointUris.FindContactsUri, true);
        }

        public static Uri FindAddressBookContactsNux()
        {
            return CreateUri(EndpointUris.NuxFindContactsUri, true);
        }

        public static Uri LookupUser()
        {
            return CreateUri(EndpointUris.LookupUserUri, true);
        }

        public static Uri SendPasswordReset()
        {
            return CreateUri(EndpointUris.SendPasswordResetUri, true);
        }

        public static Uri GetSuggestedFriends()
        {
            return CreateUri(EndpointUris.SuggestedFriendsUri);
        }

        public static Uri GetFacebookFriendsUri()
        {
            return CreateUri(EndpointUris.FacebookFriendsUri, true);
        }

        public static Uri NuxGetFacebookFriendsUri()
        {
            return CreateUri(EndpointUris.NuxFacebookFriendsUri, true);
        }

        public static Uri Logout()
        {
            return CreateUri(EndpointUris.LogoutUri, true);
        }

        public static Uri SetPrivateUri()
        {
            return CreateUri(EndpointUris.SetPrivateUri, true);
        }

        public static Uri SetPublicUri()
        {
            return CreateUri(EndpointUris.SetPublicUri, true);
        }

        public static Uri GetPermalinkUri(string mediaId)
        {
            return CreateUri(string.Format(EndpointUris.PermalinkUri, mediaId));
        }

        public static Uri GetRemoveTagUri(string mediaId)
        {
            return CreateUri(string.Format(EndpointUris.RemoveTagUri, mediaId));
        }

        public static Uri StoreFacebookTokenUri()
        {
            return CreateUri(EndpointUris.StoreFacebookTokenUri, true);
        }

        public static Uri ClearFacebookTokenUri()
        {
            return CreateUri(EndpointUris.ClearFacebookTokenUri, true);
        }

        public static Uri EnableOpenGraphUri()
        {
            return CreateUri(EndpointUris.EnableOpenGraphUri, true);
        }

        public static Uri DisableOpenGraphUri()
        {
            return CreateUri(EndpointUris.DisableOpenGraphUri, true);
        }

        public static Uri CheckOpenGraphStatus()
        {
            return CreateUri(EndpointUris.OpenGraphStatusUri, true);
        }

        public static Uri GetSetTaggingSettingsUri()
        {
            return CreateUri(EndpointUris.TaggingSettingsUri);
        }

        public static Uri RemoveGeoMediaUri()
        {
            return CreateUri(EndpointUris.RemoveGeoMediaUri);
        }

        public static Uri RequestTicketUri(string ticket)
        {
            // ticket is placed unescaped as a path segment.
            return CreateUri(string.Format(EndpointUris.GeoTicketUri, ticket));
        }

        public static Uri GetCommentReportUri(string mediaId, string commentId)
        {
            // Only the media id is signed; commentId appears in the path but not in the hashed
            // string.
            string signature = CreateMediaIdSignature(mediaId);
            string fingerPrint = ClientIdentity.ModelHelper.GenerateKeyedHash(System.Text.Encoding.UTF8.GetBytes(signature));
            // Fills "media/{0}/comment/{1}/flag/?{2}&ig_sig={3}", giving path ids, then the signed
            // query, then its hash.
            string suffix = string.Format(EndpointUris.CommentReportUri, mediaId, commentId, signature, fingerPrint);
            return CreateUri(suffix, false, false);
        }

        /// <summary>
        /// Relative paths with no leading slash, because the base already ends in "/". Placeholders
        /// are filled positionally by the builders, and templates containing "?" already open the
        /// query string.
        /// </summary>
        private abstract class EndpointUris
        {
            public const string UserTagUpdateUri = "usertags/{0}/update/";
            public const string UserTagReviewUri = "usertags/review/";
            public const string PhotosOfYouUri = "usertags/{0}/feed/";
            public const string PhotosOfYouUriWithMaxId = "usertags/{0}/feed/?max_id={1}";
            public const string PushRegisterUri = "push/register/";
            public const string EditPushSettingsUri = "push/preferences/";
            public const string FeedUri = "feed/timeline/";
            public const string FeedUriWithMaxId = "feed/timeline/?max_id={0}";
            public const string UserInfoUri = "users/{0}/info/";
            public const string LoginUri = "accounts/login/";
            public const string UserNameInfoUri = "users/{0}/usernameinfo/";
            public const string UserFeedUri = "feed/user/{0}/";
            public const string UserFeedUriWithMaxId = "feed/user/{0}/?max_id={1}";
            public const string SearchUsersUri = "users/search/?npq=1&q={0}";
            public const string UserLikedMediaUri = "feed/liked/";
            public const string UserLikedMediaUriWithMaxId = "feed/liked/?max_id={0}";
            public const string ListOfUsersFollowsUri = "friendships/{0}/following/";
            public const string ListOfUsersFollowedByUri = "friendships/{0}/followers/";
            public const string RelationshipToUserUri = "friendships/show/{0}/";
            public const string SetRelationshipToUserUri = "friendships/{0}/{1}/";
            public const string SetRelationshipToManyUsersUri = "friendships/create_many/";
            public const string RelationshipToManyUsersUri = "friendships/show_many/";
            public const string MediaByMediaIdUri = "media/{0}/info/";
            public const string PopularMediaUri = "feed/popular/";
            public const string CommentsForMediaUri = "media/{0}/comments/";
            public const string NewsUri = "news/inbox/?{0}";
            public const string FollowingNewsUri = "news/?{0}";
            public const string SetCommentsForMediaUri = "media/{0}/comment/";
            public const string ShareMediaUri = "media/{0}/share/";
            public const string ReportMediaUri = "media/{0}/flag/?{1}&ig_sig={2}";
            public const string FbSignupUri = "fb/fb_signup/";
            public const string VerifyFacebookTokenUri = "fb/verify_access_token/";
            public const string AutocompleteListUri = "friendships/autocomplete_user_list/";
            public const string MappedPhotosUri = "maps/user/{0}/";
            public const string DeleteCommentUri = "media/{0}/comment/{1}/delete/";
            public const string LikersUri = "media/{0}/likers/";
            public const string LikeUri = "media/{0}/like/";
            public const string UnlikeUri = "media/{0}/unlike/";
            public const string TagInfoUri = "tags/{0}/info/";
            public const string TagFeedUri = "feed/tag/{0}/";
            public const string TagFeedUriWithMaxId = "feed/tag/{0}/?max_id={1}";
            public const string LocationFeedUri = "feed/location/{0}/";
            public const string LocationFeedUriWithMaxId = "feed/location/{0}/?max_id={1}";
            public const string TagSearchUri = "tags/search/?q={0}";
            public const string CurrentUserInfoUri = "accounts/current_user/";
            public const string UploadPhotoUri = "upload/photo/";
            public const string ConfigureMediaUri = "media/configure/";
            public const string UpdateProfileUri = "accounts/edit_profile/";
            public const string UpdateProfilePictureUri = "accounts/change_profile_picture/";
            public const string DeletePhotoUri = "media/{0}/delete/";
            public const string DeleteProfilePictureUri = "accounts/remove_profile_picture/";
            public const string ChangePasswordUri = "accounts/change_password/";
            public const string CheckUsernameUri = "users/check_username/";
            public const string AccountCreateUri = "accounts/create/";
            public const string FindContactsUri = "address_book/find_contacts/";
            public const string NuxFindContactsUri = "address_book/nux_find_contacts/";
            public const string LookupUserUri = "users/lookup/";
            public const string SendPasswordResetUri = "accounts/send_password_reset/";
            public const string SuggestedFriendsUri = "friendships/suggested/";
            public const string FacebookFriendsUri = "fb/find_friends/";
            public const string NuxFacebookFriendsUri = "fb/nux_find_friends/";
            public const string LogoutUri = "accounts/logout/";
            public const string SetPrivateUri = "accounts/set_private/";
            public const string SetPublicUri = "accounts/set_public/";
            public const string PermalinkUri = "media/{0}/permalink/";
            public const string RemoveTagUri = "usertags/{0}/remove/";
            public const string StoreFacebookTokenUri = "fb/store_token/";
            public const string ClearFacebookTokenUri = "fb/clear_token/";
            public const string EnableOpenGraphUri = "fb/enable_open_graph/";
            public const string DisableOpenGraphUri = "fb/disable_open_graph/";
            public const string OpenGraphStatusUri = "fb/open_graph_status/";
            public const string TaggingSettingsUri = "usertags/settings/";
            public const string RemoveGeoMediaUri = "maps/remove_geo_media/";
            public const string GeoTicketUri = "maps/ticket/{0}/";
            public const string CommentReportUri = "media/{0}/comment/{1}/flag/?{2}&ig_sig={3}";
        }
    }
}
