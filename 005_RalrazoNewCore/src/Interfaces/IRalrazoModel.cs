/*
 * Declares the client model of the remote service: sign-in state with login and logout events, and
 * one member per server operation. Most operations answer through an Action whose first argument
 * is the parsed response and whose second is an exception. UsernameViewModel treats a null
 * response as failure, while ValidateUserViewModel treats a non-null exception as failure. Feed
 * listings instead return an IQuery<ItemListResponse> that the caller configures and runs, and
 * several calls deliver raw strings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Contracts;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.Interfaces
{
    /// <summary>
    /// Both events carry plain EventArgs, so handlers learn only that a login or logout happened.
    /// </summary>
    public delegate void UserLogoutHandler(object sender, EventArgs e);
    public delegate void UserLoginHandler(object sender, EventArgs e);
    
    public interface IRalrazoModel
    {
        /// <summary>
        /// Settable function from Uri to WebRequest, so the way requests are created can be
        /// replaced.
        /// </summary>
        Func<Uri, WebRequest> WebRequestFunction { get; set; }

        /// <summary>
        /// IsAuthenticated is read-only while LoggedIn can also be set; they are separate members
        /// and the interface does not link them.
        /// </summary>
        bool IsAuthenticated { get; }
        bool LoggedIn { get; set; }

        event UserLogoutHandler UserLogout;
        event UserLoginHandler UserLogin;

        SessionInfo GetToken();
        /// <summary>
        /// Login, both ChangePassword overloads, AccountCreate and FbSignup take a caller-supplied
        /// IWebClientHelper. The caller can read its CallState, HTTP status, reason phrase and
        /// returned text.
        /// </summary>
        void Login(IWebClientHelper accessObject, string username, string password, Action<LoginResponse, Exception> asyncCallback);
        /// <summary>
        /// Two overloads: the token alone, or the token with a User and an email address.
        /// </summary>
        void VerifyFacebookToken(string token, Action<FacebookVerifyTokenResponse, Exception> asyncCallback);
        void VerifyFacebookToken(string token, User user, string userEmail, Action<FacebookVerifyTokenResponse, Exception> asyncCallback);
        /// <summary>
        /// LogoutLocally takes no callback and returns nothing, unlike Logout.
        /// </summary>
        void Logout(Action<ResponseBase, Exception> asyncCallback);
        void LogoutLocally();

        /// <summary>
        /// Returns the User directly rather than through a callback; forceRefresh defaults to
        /// false.
        /// </summary>
        User GetCurrentUserInfo(bool forceRefresh = false);
        /// <summary>
        /// Feed members return an IQuery instead of taking a callback. The caller passes parameters
        /// through SetParameters and then calls Execute.
        /// </summary>
        IQuery<ItemListResponse> GetUserFeed();
        IQuery<ItemListResponse> GetPhotosOfYou(long userId, string maxId);
        IQuery<ItemListResponse> GetUserRecentMediaFeed(long userID);
        void GetUserInfo(long userId, Action<UserResponse, Exception> asyncCallback);
        /// <summary>
        /// Delivers the list as a raw string, not a parsed response.
        /// </summary>
        void GetUserAutocompleteList( Action<string, Exception> asyncCallback);
        void GetUserNameInfo(string username, ViewModelBase owner, Action<UserResponse, Exception> asyncCallback);
        void SearchUsers(string query, Action<SearchResponse, Exception> asyncCallback);
        void GetListOfUsersFollows(long userId, ViewModelBase owner, Action<FollowListResponse, Exception> asyncCallback);
        void FindAddressBookContacts(List<FindAddressBookContactsRequest> findAddressBookContactsRequest, Action<FindAddressBookContactsResponse, Exception> asyncCallback);
        void GetListOfUsersFollowedBy(long userId, ViewModelBase owner, Action<FollowListResponse, Exception> asyncCallback);
        IQuery<ItemListResponse> GetUserLiked(string maxId);
        /// <summary>
        /// Both news calls deliver raw strings rather than parsed responses.
        /// </summary>
        void GetNews(Action<string, Exception> asyncCallback);
        void GetNewsFollowing(Action<string, Exception> asyncCallback);

        void GetRelationshipToUser(long userId, ViewModelBase owner, Action<Friendship, Exception> asyncCallback);
        /// <summary>
        /// Takes an array of user ids and answers with a raw string, whereas the single-user call
        /// above answers with a Friendship.
        /// </summary>
        void GetRelationshipToUserMany(long[] userIdList, ViewModelBase owner, Action<string, Exception> asyncCallback);

        /// <summary>
        /// The RelationshipAction value chooses the change, from Create through Ignore.
        /// </summary>
        void SetRelationshipToUser(long userId, RelationshipAction action, Action<FriendshipResponse, Exception> asyncCallback);
        void SetRelationshipToManyUsers(User user, List<UserItemViewModel> users, Action<string, Exception> asyncCallback);

        void GetMediaByMediaId(string mediaId, Action<ItemListResponse, Exception> asyncCallback);
        /// <summary>
        /// Passes a refresh flag and the requesting view model along with the callback.
        /// </summary>
        void GetPopularMedia(bool refresh, ViewModelBase viewModel, Action<ItemListResponse, Exception> asyncCallback);
        void GetMappedPhotos(string userId, Action<MappedPhotoResponse, Exception> asyncCallback);

        void GetCommentsForMedia(string mediaId, Action<CommentResponse, Exception> asyncCallback);
        void SetCommentsForMedia(string mediaId, string comment, Action<SetCommentResponse, Exception> asyncCallback);
        void DeleteCommentForMedia(string mediaId, string commentId, Action<ResponseBase, Exception> asyncCallback);

        void GetLikesForMedia(string mediaId, ViewModelBase owner, Action<LikersResponse, Exception> asyncCallback);
        void SetLikesForMedia(string mediaId, bool dtap, Action<ResponseBase, Exception> asyncCallback);
        void DeleteLikesForMedia(string mediaId, Action<ResponseBase, Exception> asyncCallback);

        void GetTagCountGivenTagName(string tagName, ViewModelBase owner, Action<TagInfoResponse, Exception> asyncCallback);
        /// <summary>
        /// Tag and location feeds return IQuery objects like the user feeds, while the two
        /// tag-count calls use callbacks.
        /// </summary>
        IQuery<ItemListResponse> GetTagFeed(string tagName);
        IQuery<ItemListResponse> GetLocationFeed(string locationCode);
        void GetTagCountGivenSearchTag(string query, ViewModelBase owner, Action<TagSearchResponse, Exception> asyncCallback);

        void UpdateProfile(CoreProfile user, Action<UserResponse, Exception> asyncCallback);
        void UpdateProfilePicture(byte[] pictureStream, Action<UserResponse, Exception> asyncCallback);
        void DeletePhoto(string mediaId, Action<DeleteResponse, Exception> asyncCallback);
        void PopulateProfileInfo(Action<Exception> asyncCallback);
        /// <summary>
        /// Upload sends raw photo bytes with a timestamp; ConfigureMedia is a separate call that
        /// takes a ConfigureMediaRequest.
        /// </summary>
        void Upload(DateTime timestamp, byte[] photo, Action<UploadResponse, Exception> asyncCallback);
        void ConfigureMedia(ConfigureMediaRequest configureRequest, Action<ConfigureMediaResponse, Exception> asyncCallback);
        void DeleteProfilePhoto(Action<UserResponse, Exception> asyncCallback);

        /// <summary>
        /// The first overload takes the old password and the new one twice. The second takes the
        /// new one twice with a user id and a Facebook token, and answers with a LoginResponse.
        /// </summary>
        void ChangePassword(IWebClientHelper accessObject, string oldPassword, string newPassword1, string newPassword2, Action<ResponseBase, Exception> asyncCallback);
        void ChangePassword(IWebClientHelper accessObject, string newPassword1, string newPassword2, string userId, string fbToken, Action<LoginResponse, Exception> asyncCallback);
        void EditPushSettings(string key, string value, Action<string, Exception> asyncCallback);

        void AccountCreate(IWebClientHelper accessObject, string email, string userName, string password, string firstName, byte[] profilePicture, Action<AccountCreateResponse, Exception> asyncCallback);
        void CheckUsername(string username, Action<CheckUsernameResponse, Exception> asyncCallback);
        void LookupUser(string username, Action<LookupUserResponse,Exception> asyncCallback);
        void SendPasswordReset(string userID, string email, Action<ResponseBase, Exception> asyncCallback);

        void GetSuggestedFriends(Action<SuggestedFriendResponse, Exception> asyncCallback);

        void SetPrivate(Action<UserResponse, Exception> asyncCallback);
        void SetPublic(Action<UserResponse, Exception> asyncCallback);

        /// <summary>
        /// Both deliver raw page text. ValidateUserViewModel saves it as an HTML file and treats an
        /// empty PostCaptcha reply as a passed check.
        /// </summary>
        void ValidateUser(Uri validationEndpoint, Action<string, Exception> asyncCallback);
        void PostCaptcha(Uri validationEndpoint, string postBody, Action<string, Exception> asyncCallback);

        void GetPermalinkUrl(string mediaId, Action<PermalinkResponse, Exception> asyncCallback);
        void RemoveUserTag(string mediaId, Action<ResponseBase, Exception> asyncCallback);

        /// <summary>
        /// These Facebook calls take the token first and the callback last.
        /// </summary>
        void StoreFacebookToken(string token, Action<ResponseBase, Exception> asyncCallback);
        void ClearFacebookToken(string token, Action<ResponseBase, Exception> asyncCallback);
        void FbSignup(IWebClientHelper accessObject, string fbToken, Action<LoginResponse, Exception> asyncCallback);
        void EnableShareLikes(string token, Action<ResponseBase, Exception> asyncCallback);
        void DisableShareLikes(string token, Action<ResponseBase, Exception> asyncCallback);
        void CheckShareLikesStatus(Action<OpenGraphResponse, Exception> asyncCallback);
        /// <summary>
        /// Here the callback comes first and the token last. RegisterForPushNotifications and both
        /// SendRageShakeReport overloads also put the callback first.
        /// </summary>
        void GetFacebookFriends(Action<FollowListResponse, Exception> asyncCallback, string fbToken);
        void NuxGetFacebookFriends(Action<NuxFollowListResponse, Exception> asyncCallback, string fbToken);
        void RegisterForPushNotifications(Action<string, Exception> asyncCallback, Uri mpnsPushUri);

        void SendRageShakeReport(Action<string, Exception> asyncCallback, string data);
        void SendRageShakeReport(Action<string, Exception> asyncCallback, Dictionary<string, string> getKeyValuePairs, byte[] filename);
        void GetPushSettings(Action<object, Exception> handleCurrentSettingsResponse);
        void SetTaggingSettings(bool addTagsManually, Action<UserResponse, Exception> handleTaggingSettingsResponse);
        void SetUserTagReview(bool approve, string mediaId, Action<ResponseBase, Exception> asyncCallback);
        /// <summary>
        /// Takes the tag items and the removed tags as two separate lists, and answers with a
        /// ConfirmTagResponse.
        /// </summary>
        void SetUserTagUpdate(string mediaId, List<UserTagItemResponse> userTagItems, List<UserTagItemResponse> removedTags, Action<ConfirmTagResponse, Exception> asyncCallback);

        void RemoveGeoMediaIds(List<string> mediaToRemove, Action<RemoveGeoMediaIdsResponse, Exception> asyncCallback);
        void RequestGeoMediaTicket(string ticket, Action<GeoMediaTicketResponse, Exception> asyncCallback);

        void ShareMedia(string mediaId, string postData, Action<ResponseBase, Exception> asyncCallback);

        void NuxFindAddressBookContacts(List<FindAddressBookContactsRequest> findAddressBookContactsRequests, Action<NuxFindAddressBookContactsResponse, Exception> response);
    }
}
