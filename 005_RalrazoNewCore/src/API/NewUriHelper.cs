using System;
using System.Globalization;
using System.Net;
using Ralrazo.NewCore.API.UriHelper;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.NewCore.API
{
    public class NewUriHelper
    {
        private const string HttpPrefix = "http://";
        private const string HttpSecurePrefix = "https://";
        private const string BaseUri = "api.photoservice.example";
        private const string ApiVersion = "v1";
        private const string BaseFormatWithApi = "{0}{1}/api/{2}";
        private const string BaseFormatNoApi = "{0}{1}";
        private const string UserIdSignature = "{0}&user_id={1}";
        private const string MediaIdSignature = "{0}&media_id={1}";
        private const string SignatureKeyVersionParameter = "ig_sig_key_version";
        private const string SignatureKeyVersion = "99";

        private static string GetBaseUri(bool secure = false, bool hasApi = true)
        {
            string prefix = secure ? HttpSecurePrefix : HttpPrefix;
            if (hasApi)
            {
                return string.Format(BaseFormatWithApi, prefix, BaseUri, ApiVersion) + "/{0}";
            }

            return string.Format(BaseFormatNoApi, prefix, BaseUri) + "/{0}";
        }

        private static Uri CreateUri(string suffix, bool secure = false, bool hasApi = true)
        {
            return new Uri(string.Format(CultureInfo.InvariantCulture, GetBaseUri(secure, hasApi), suffix));
        }

        private static string CreateUserIdSignature(string userId)
        {
            string deviceIdParameter = string.Format("{0}={1}", SignatureKeyVersionParameter, SignatureKeyVersion);
            return string.Format(UserIdSignature, deviceIdParameter, userId);
        }

        private static string CreateMediaIdSignature(string userId)
        {
            string deviceIdParameter = string.Format("{0}={1}", SignatureKeyVersionParameter, SignatureKeyVersion);
            return string.Format(MediaIdSignature, deviceIdParameter, userId);
        }

        public static Uri GetUserTagUpdateUri(string mediaId)
        {
            if (string.IsNullOrEmpty(mediaId))
            {
                throw new ArgumentNullException("mediaId");
            }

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
            return CreateUri(suffix, false, false);
        }

        public static Uri GetFeedUri(MediaUriParams uriParams, string nextId)
        {
            if (uriParams == null)
            {
                throw new ArgumentException("uriParams");
            }

            return CreateUri(string.IsNullOrWhiteSpace(nextId) ? EndpointUris.FeedUri : string.Format(CultureInfo.InvariantCulture, EndpointUris.FeedUriWithMaxId, nextId));
        }

        public static Uri GetRageShakeReportUri()
        {
            return new Uri("https://api.facebook.com/method/bug.create");
        }

        public static Uri GetUserInfoUri(long userId)
        {
            string suffix = string.Format(EndpointUris.UserInfoUri, userId);
            return CreateUri(suffix, true);
        }

        public static Uri GetLoginUri()
        {
            const string suffix = EndpointUris.LoginUri;
            return CreateUri(suffix, true);
        }

        public static Uri GetUserNameInfoUri(string username)
        {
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

            return CreateUri(string.IsNullOrEmpty(nextId)
                ? string.Format(EndpointUris.UserFeedUri, uriParams.UserId)
                : string.Format(EndpointUris.UserFeedUriWithMaxId, uriParams.UserId, nextId));
        }

        public static Uri GetSearchUsersUri(string query)
        {
            string suffix = string.Format(EndpointUris.SearchUsersUri, query);
            return CreateUri(suffix, true);
        }

        public static WebRequest CreateLiveWebRequest(Uri target)
        {
            return WebRequest.CreateHttp(target);
        }

        public static Uri GetUsersLikedMediaUri(MediaUriParams mediaUriParams, string nextId)
        {
            if (mediaUriParams == null)
            {
                throw new ArgumentNullException("mediaUriParams");
            }

            string suffix;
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
            string suffix = string.Format(EndpointUris.SetRelationshipToUserUri, action.ToString().ToLower(), userId);
            return CreateUri(suffix);
        }

        public static Uri GetSetRelationshipToManyUsersUri()
        {
            var suffix = EndpointUris.SetRelationshipToManyUsersUri;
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
            string signature = CreateMediaIdSignature(mediaId);
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(signature);
            string fingerPrint = ClientIdentity.ModelHelper.GenerateKeyedHash(messageBytes);
            string suffix = string.Format(EndpointUris.ReportMediaUri, mediaId, signature, fingerPrint);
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
        }
    }
}
