namespace Ralrazo.NewCore.API
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Contracts.Requests;
    using Ralrazo.NewCore.Contracts.Responses;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.Logging;
    using Ralrazo.NewCore.Model;
    using Ralrazo.NewCore.Utilities;
    using Ralrazo.NewCore.ViewModels;

    /// <summary>
    /// Concrete implementation of IRalrazoModel
    /// </summary>
    public class ConcreteRalrazoModel : IRalrazoModel
    {
        /// <summary>
        /// content type used for form encoded posts
        /// </summary>
        private const string FormContentType = "application/x-www-form-urlencoded; charset=UTF-8";

        /// <summary>
        /// base uri of the service: the host the requests go to, or the one RALRAZO_API names
        /// </summary>
        private static string ServiceBaseUri
        {
            get { return Environment.GetEnvironmentVariable("RALRAZO_API") ?? "http://api.photoservice.example"; }
        }

        /// <summary>
        /// format of the device id sent to the service
        /// </summary>
        private const string DeviceIdFormat = "android-{0}";

        /// <summary>
        /// object used for locking the static session variable
        /// </summary>
        private static readonly object SessionLockObj = new object();

        /// <summary>
        /// keeps track of the current session
        /// </summary>
        private static SessionInfo token;

        /// <summary>
        /// keep reference to a local storage object
        /// </summary>
        private static ILocalStorage localStorage;

        /// <summary>
        /// the user details keeps the user information.
        /// </summary>
        private readonly UserModel userModel;

        /// <summary>
        /// caches the current userId. This is used so that at app start on getting authticated, the call can cache the user information and then personalise the UI.
        /// </summary>
        private long currentUserId = 0;

        /// <summary>
        /// unit test delegate
        /// </summary>
        private Func<Uri, WebRequest> webRequestFactory;

        /// <summary>
        /// event invokes when the app has logged out
        /// </summary>
        private UserLogoutHandler userLogout;

        /// <summary>
        /// event invokes when the user logsin, but only when the model knows there is a different user from last time.
        /// </summary>
        private UserLoginHandler userLogin;

        /// <summary>
        /// transform implementaion from a UserTagItemResponse to a UserTagItemRequest object
        /// </summary>
        private static Func<UserTagItemResponse, UserTagItemRequest> transformUserTagRequestItem = (UserTagItemResponse userTagItemResponse) =>
        {
            return new UserTagItemRequest()
            {
                Position = userTagItemResponse.Position,
                UserId = userTagItemResponse.User.Key
            };
        };

        /// <summary>
        /// Initialises a new instance of the ConcreteRalrazoModel class
        /// </summary>
        /// <param name="paramLocalStorage">local storage for q cache</param>
        /// <param name="modelHelper">a helper.</param>
        public ConcreteRalrazoModel(ILocalStorage paramLocalStorage, IModelHelper modelHelper)
        {
            // Client identity is static, so each new instance replaces the helper that every
            // instance uses for device id, hashing and encoding.
            ClientIdentity.ModelHelper = modelHelper;

            // initialise local storages if it is not initialised.
            if (localStorage == null)
            {
                localStorage = paramLocalStorage;
                QueryCacheManager.Initialise(localStorage);
            }
            else
            {
                Logger.Info("Local Storage already set", ".ctor", "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\API\\ConcreteRalrazoModel.cs", 72);
            }

            // initialise user details singleton class
            this.userModel = new UserModel(localStorage, this);
        }

        #region IRalrazo Properties

        /// <summary>
        /// Gets or sets Session token.
        /// </summary>
        public static SessionInfo Token
        {
            get
            {
                // check if the token is there, other wise load from file
                if (token == null)
                {
                    lock (SessionLockObj)
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from each loading and overwriting the session.
                        if (token == null)
                        {
                            // The session lives in local storage, so it cannot be read before a
                            // model instance has supplied the storage.
                            if (localStorage == null)
                            {
                                throw new InvalidOperationException("Getting the Token before local storage available");
                            }
                            else
                            {
                                // A saved session is used first. A new one is created only when
                                // nothing is stored.
                                token = SessionInfo.Load(localStorage);
                                //if the token is not saved; create a new one
                                if (token == null)
                                {
                                    // Assigning through the property, not the field, also saves
                                    // the new session to local storage. The lock is re-entrant on
                                    // the same thread, so this nested set does not block.
                                    Token = new SessionInfo(ClientIdentity.ModelHelper.DeviceID, ServiceBaseUri);
                                }
                            }
                        }
                    }
                }

                return token;
            }

            set
            {
                lock (SessionLockObj)
                {
                    // The field is assigned before the storage check. A throw here leaves the new
                    // value in memory but unsaved.
                    token = value;
                    if (localStorage == null)
                    {
                        throw new Exception("Setting the Token before local storage available");
                    }
                    else
                    {
                        // else save the token to the file 
                        SessionInfo.Save(Token, localStorage);
    
                    }
                }
            }
        }

        /// <summary>
        /// Gets the user details object
        /// </summary>
        public IUserModel UserModel
        {
            get
            {
                return this.userModel;
            }
        }

        /// <summary>
        /// Gets the current function being used to create Web Requests.
        /// </summary>
        private Func<Uri, WebRequest> WebRequestFunc
        {
            get
            {
                if (this.webRequestFactory == null)
                {
                    // Falls back to live web requests whenever no test factory is set.
                    return UriHelper.CreateLiveWebRequest;
                }

                return this.webRequestFactory;
            }
        }

        /// <summary>
        /// events involked by the model on a user logout
        /// </summary>
        public event UserLogoutHandler UserLogout
        {
            add
            {
                // Lock-free add: the combined delegate is written only if the field still holds
                // the value it was built from. Otherwise the loop retries with the value another
                // thread stored.
                UserLogoutHandler handler = this.userLogout;
                UserLogoutHandler newHandler;
                UserLogoutHandler current;
                do
                {
                    current = handler;
                    newHandler = (UserLogoutHandler)Delegate.Combine(current, value);
                    handler = System.Threading.Interlocked.CompareExchange<UserLogoutHandler>(ref this.userLogout, newHandler, current);
                }
                while (handler != current);
            }

            remove
            {
                // Lock-free remove, using the same compare-and-retry pattern as add.
                UserLogoutHandler handler = this.userLogout;
                UserLogoutHandler newHandler;
                UserLogoutHandler current;
                do
                {
                    current = handler;
                    newHandler = (UserLogoutHandler)Delegate.Remove(current, value);
                    handler = System.Threading.Interlocked.CompareExchange<UserLogoutHandler>(ref this.userLogout, newHandler, current);
                }
                while (handler != current);
            }
        }

        /// <summary>
        /// events involked by the model on a user login
        /// </summary>
        public event UserLoginHandler UserLogin
        {
            add
            {
                // Same compare-and-retry subscription as the logout event.
                UserLoginHandler handler = this.userLogin;
                UserLoginHandler newHandler;
                UserLoginHandler current;
                do
                {
                    current = handler;
                    newHandler = (UserLoginHandler)Delegate.Combine(current, value);
                    handler = System.Threading.Interlocked.CompareExchange<UserLoginHandler>(ref this.userLogin, newHandler, current);
                }
                while (handler != current);
            }

            remove
            {
                // Same compare-and-retry removal as the logout event.
                UserLoginHandler handler = this.userLogin;
                UserLoginHandler newHandler;
                UserLoginHandler current;
                do
                {
                    current = handler;
                    newHandler = (UserLoginHandler)Delegate.Remove(current, value);
                    handler = System.Threading.Interlocked.CompareExchange<UserLoginHandler>(ref this.userLogin, newHandler, current);
                }
                while (handler != current);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a user is logged in
        /// </summary>
        public bool LoggedIn { get; set; }

        /// <summary>
        /// Gets or sets test func for mock server
        /// </summary>
        public Func<Uri, WebRequest> WebRequestFunction
        {
            get
            {
                return this.webRequestFactory;
            }

            set
            {
                // Clearing the factory drops the in-memory session and the cached user id. The
                // field itself keeps its old delegate, because the second branch runs only while
                // the field is null.
                if (this.webRequestFactory != null && value == null)
                {
                    token = null;
                    this.currentUserId = 0;
                }

                // The first non-null factory installs a loopback session with fixed user id and
                // name cookies, plus a cached user with key 3. Later non-null values are ignored
                // while one is already set.
                if (this.webRequestFactory == null && value != null)
                {
                    this.webRequestFactory = value;
                    SessionInfo session = new SessionInfo("TEST", ServiceBaseUri);
                    // Both cookies are scoped to the service base uri with path "/", so every
                    // request to that host carries them.
                    session.SessionCookieContainer.Add(new Uri(ServiceBaseUri), new Cookie("ds_user_id", "LoopbackID", "/"));
                    session.SessionCookieContainer.Add(new Uri(ServiceBaseUri), new Cookie("ds_user", "LoopbackName", "/"));
                    token = session;

                    User tempUserInDb = new User()
                    {
                        Key = 3,
                        FirstName = "Billy",
                        FullName = "Billy the Kid",
                        FollowerCount = 100,
                        FollowingCount = 221,
                        MediaCount = 321,
                        Private = false,
                        Username = "Test",
                        ProfilePicture = "http://images.service.example/profiles/profile_test_75sq.jpg"
                    };
                    this.currentUserId = tempUserInDb.Key;
                    // The fake user becomes the current user, so profile-driven UI works without a
                    // server.
                    this.userModel.AddUser(tempUserInDb.Key, tempUserInDb, true);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a user is authenticated in
        /// </summary>
        public bool IsAuthenticated
        {
            // Reading Token can create and save a new session, so this check has side effects on
            // first use.
            get { return Token != null && Token.IsAuthenticated; }
        }
        #endregion

        #region Interface Methods 

        /// <summary>
        /// Returns the session token object
        /// </summary>
        /// <returns>session token</returns>
        public SessionInfo GetToken()
        {
            // The getter never returns null once local storage exists, because it creates a
            // session when none is saved.
            return Token != null ? Token : null;
        }
        
        /// <summary>
        /// validate the user when logging in by making a web call (with the deviceid)
        /// </summary>
        /// <param name="accessObject">access object type of web clients</param>
        /// <param name="postBytes">body of the query</param>
        /// <param name="apiUri">Uri for the API call</param>
        /// <param name="asyncCallback">call back to call on completion</param>
        public void LoginAssist(
            IWebClientHelper accessObject,
            byte[] postBytes,
            Uri apiUri, 
            Action<LoginResponse, Exception> asyncCallback)
        {
            // Headers are joined as "Name: value" lines, each ending in CRLF, and handed to the
            // client as one block.
            StringBuilder requestHeaders = new StringBuilder();
            requestHeaders.Append("Content-Type: ");
            requestHeaders.Append(FormContentType);
            requestHeaders.Append("\r\n");
            requestHeaders.Append("Accept-Encoding: ");
            requestHeaders.Append("gzip");
            requestHeaders.Append("\r\n");
            requestHeaders.Append("Accept-Language: ");
            requestHeaders.Append(CultureInfo.CurrentUICulture.Name);
            requestHeaders.Append("\r\n");

            // The session's cookie container is shared, so cookies the server sets on login land
            // in the saved session.
            accessObject.Initialize(ClientIdentity.UserAgent, requestHeaders.ToString(), Token.SessionCookieContainer);

            // The body is "signed_body=<hash>.<url-encoded json>&ig_sig_key_version=99". The hash
            // is taken over the raw JSON bytes, before URL encoding.
            string postText = string.Format(
                CultureInfo.InvariantCulture, 
                "{0}&{1}",
                string.Format(CultureInfo.InvariantCulture, "signed_body={0}.{1}", ClientIdentity.ModelHelper.GenerateKeyedHash(postBytes), ClientIdentity.ModelHelper.UrlEncodeString(Encoding.UTF8.GetString(postBytes, 0, postBytes.Length))),
                string.Format(CultureInfo.InvariantCulture, "ig_sig_key_version={0}", "99"));

            accessObject.PostDataAsync(apiUri, Encoding.UTF8.GetBytes(postText)).ContinueWith(task =>
            {
                LoginResponse loginResponse;
                Exception parseException = null;
                //// convert return data into a string, then into a memory stream, the force deserialising from the string
                //// otherwise, if we parse directly from the stream, we don't get much useful information on a failed parse
                try
                {
                    // The response text is parsed from a fresh stream rather than straight from
                    // the network, so a failed parse still leaves the whole text available.
                    using (Stream ms = QueryCacheManager.StringToStream(accessObject.ReturnDataAsString))
                    {
                        JsonConverter<LoginResponse> converter = new JsonConverter<LoginResponse>();
                        loginResponse = converter.Convert(ms);

                        // check multiple meaningful error message from server.
                        if ((loginResponse.IsValid == false) && (accessObject.ReturnDataAsString.Contains("error")))
                        {
                            string errormessage = loginResponse.Message;
                            try
                            {
                                // Rewinds the same stream so the error shape can be read from the
                                // start.
                                ms.Position = 0;
                                JsonConverter<MultipleServerErrorResponse> convertErrors = new JsonConverter<MultipleServerErrorResponse>();
                                MultipleServerErrorResponse multipleServerErrorResponse = convertErrors.Convert(ms);
                                loginResponse.Message = multipleServerErrorResponse.Message.Error;
                            }
                            catch (Exception)
                            {
                                // If the error shape does not parse, the message from the first
                                // parse is put back.
                                loginResponse.Message = errormessage;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A parse failure produces a null response and reports the exception, instead
                    // of throwing inside the continuation.
                    loginResponse = null;
                    parseException = exception;
                }

                // Success needs all three conditions: the transport succeeded, parsing worked and
                // the server marked the response valid.
                if (accessObject.CallState == WebClientState.Success && loginResponse != null && loginResponse.IsValid)
                {
                    // this needs to be saved on login/signup. Its a unique identifier/
                    SessionInfo.Save(token, localStorage);
                    // The login event fires only when user details came back. Password changes
                    // routed through here usually leave it silent.
                    if (loginResponse.UserDetails != null)
                    {
                        User newUser = loginResponse.UserDetails;
                        this.currentUserId = newUser.Key;
                        this.userModel.AddUser(this.currentUserId, newUser, true);
                        if (this.userLogin != null)
                        {
                            this.userLogin(this, EventArgs.Empty);
                        }
                    }
                }
               
                // The callback always runs, once, on the continuation thread. It gets either a
                // response or a parse exception, and both can be null on a transport failure.
                asyncCallback(loginResponse, parseException);
            });
        } 

        /// <summary>
        /// login to the service by making a web call
        /// </summary>
        /// <param name="accessObject">access object type for web client</param>
        /// <param name="username">username</param>
        /// <param name="password">password encrypted</param>
        /// <param name="asyncCallback">call back to call on completion</param>
        public void Login(
            IWebClientHelper accessObject, 
            string username,
            string password,
            Action<LoginResponse, Exception> asyncCallback)
        {
            LoginPost loginRequest = new LoginPost
            {
                DeviceID = string.Format(CultureInfo.InvariantCulture, DeviceIdFormat, ClientIdentity.ModelHelper.DeviceID),
                Guid = ClientIdentity.ModelHelper.DeviceID,
                Username = username,
                Password = password,
            };
            JsonConverter<LoginPost> jsonConverter = new JsonConverter<LoginPost>();
            byte[] loginPostBytes = jsonConverter.Convert(loginRequest);

            // Login shares the signing, posting and session handling in LoginAssist.
            this.LoginAssist(accessObject, loginPostBytes, UriHelper.GetLoginUri(), asyncCallback);
        }

        /// <summary>
        /// verify the specific user's Facebook token
        /// </summary>
        /// <param name="facebookToken">The user's Facebook token</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void VerifyFacebookToken(
            string facebookToken,
            Action<FacebookVerifyTokenResponse, Exception> asyncCallback)
        {
            // Passes no user and no email override, so the server uses the session's own user.
            this.VerifyFacebookToken(facebookToken, null, null, asyncCallback);
        }

        /// <summary>
        /// verify the specific user's Facebook token
        /// </summary>
        /// <param name="facebookToken">The user's Facebook token</param>
        /// <param name="user">A user instance containing a Ralrazo userId that overrides the current user in the SessionInfo.</param>
        /// <param name="userEmail">An email address that overrides the current user's email address.</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void VerifyFacebookToken(
            string facebookToken,
            User user,
            string userEmail,
            Action<FacebookVerifyTokenResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.VerifyFacebookAccessTokenUri();
            AsyncHttpJson<FacebookVerifyTokenResponse> dataAccess = this.MakeJsonHelper<FacebookVerifyTokenResponse>("FacebookVerifyToken", uri.OriginalString);
            FacebookVerifyTokenRequest request = new FacebookVerifyTokenRequest { token = facebookToken };

            if (user != null)
            {
                // The user id is sent as invariant-culture text.
                request.userId = user.Key.ToString(CultureInfo.InvariantCulture);
            }

            if (userEmail != null)
            {
                request.userEmail = userEmail;
            }

            dataAccess.PostSigned<FacebookVerifyTokenRequest>(uri, request, asyncCallback);
        }

        #endregion

        #region Query Methods
        
        /// <summary>
        /// get the user's feed based on the token passed in
        /// </summary>
        /// <returns>returns a query object that holds the state of the query</returns>
        public IQuery<ItemListResponse> GetUserFeed()
        {
            FeedLoader loader = new FeedLoader("GetFeed", UriHelper.FeedUri, this.WebRequestFunc);
            // Pages start at 0, with no tag, and 20 items per page.
            loader.SetParameters(new UriHelper.MediaUriParams(0, string.Empty, 20));
            return loader;
        }

        /// <summary>
        /// get photos for a user bases on the user's id
        /// </summary>
        /// <param name="userID">get the id from the login request</param>
        /// <returns>returns a query object that holds the state of the query</returns>
        public IQuery<ItemListResponse> GetUserRecentMediaFeed(long userID)
        {
            FeedLoader loader = new FeedLoader("GetRecentMedia", UriHelper.GetUserMediaRecentUri, this.WebRequestFunc);
            // The user id takes the place of the 0 used by the home feed.
            loader.SetParameters(new UriHelper.MediaUriParams(userID, string.Empty, 20));
            return loader;
        }

     
        /// <summary>
        /// get the user's info based on the id input
        /// </summary>
        /// <param name="userId">The user Id param</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetUserInfo(long userId, Action<UserResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
            
            Uri uri = UriHelper.GetUserInfoUri(userId);
            // This result is never cached, so every call goes to the server.
            AsyncHttpJson<UserResponse> dataAccess = new AsyncHttpJson<UserResponse>("GetUserInfo", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, null, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }
        
        /// <summary>
        /// get the user's info based on the username
        /// </summary>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetUserAutocompleteList(Action<string, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetAutocompleteList(); 
            AsyncHttpJson<string> dataAccess = new AsyncHttpJson<string>("GetUserInfo", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, null, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// get the user's info based on the username
        /// </summary>
        /// <param name="username">The username param</param> 
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetUserNameInfo(string username, ViewModelBase owner, Action<UserResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetUserNameInfoUri(username);
            // CallWhenDifferent with an owner view model. Judging by the option names, the
            // callback is meant to run again only when new data differs from the cached data.
            AsyncHttpJson<UserResponse> dataAccess = new AsyncHttpJson<UserResponse>("GetUserInfo", uri.OriginalString, CacheAndCallbackBehaviour.CallWhenDifferent, CoreConstants.InfiniteAgeThreshold, owner, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }
        
        /// <summary>
        /// given a query event, it will make a HTTP web to search for 
        /// relevant usernames in the service that match the query. Upon response
        /// if successful it calls the given asyncCallback
        /// </summary>
        /// <param name="query">query to match username against</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SearchUsers(string query, Action<SearchResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
 
            Uri uri = UriHelper.SearchUsersUri(query);
            AsyncHttpJson<SearchResponse> dataAccess = this.MakeJsonHelper<SearchResponse>("SearchUsers", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }
        
        /// <summary>
        /// Get a list of users the user is following
        /// </summary>
        /// <param name="userId">id of the user to get the follows list for</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetListOfUsersFollows(long userId, ViewModelBase owner, Action<FollowListResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
          
            Uri uri = UriHelper.GetListOfUsersFollowsUri(userId);
            AsyncHttpJson<FollowListResponse> dataAccess = new AsyncHttpJson<FollowListResponse>("GetListOfUsersFollows", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, owner, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// Get a list of users the user is followed by
        /// </summary>
        /// <param name="userId">id of the user to user to get the list of users followed by</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetListOfUsersFollowedBy(long userId, ViewModelBase owner, Action<FollowListResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
          
            Uri uri = UriHelper.GetListOfUsersFollowedByUri(userId);
            AsyncHttpJson<FollowListResponse> dataAccess = new AsyncHttpJson<FollowListResponse>("GetListOfUsersFollowedBy", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, owner, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// Get a list of users your following and then go through to see who you follow
        /// </summary>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetNews(Action<string, Exception> asyncCallback)
        {
            // Reading Token.ID may create a new session on first access. The id can then be empty.
            Uri uri = UriHelper.GetNewsUri(Token.ID);
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("GetNews", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// Get a list of users your following and then go through to see who you follow
        /// </summary>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetNewsFollowing(Action<string, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetNewsFollowingUri(Token.ID);
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("GetNewsFollowing", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }
      
        /// <summary>
        /// Get a relationship between the authenticated user and the specified user
        /// </summary>
        /// <param name="userId">the user id of the user in the service</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetRelationshipToUser(long userId, ViewModelBase owner, Action<Friendship, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
          
            Uri uri = UriHelper.GetRelationshipToUserUri(userId);
            AsyncHttpJson<Friendship> dataAccess = this.MakeJsonHelper<Friendship>("GetRelationshipToUser", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// Get a relationship between the authenticated user and the specified users
        /// </summary>
        /// <param name="userIdList">the list of user_ids to get information for</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetRelationshipToUserMany(long[] userIdList, ViewModelBase owner, Action<string, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetRelationshipToUserManyUri();
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("GetRelationshipToUserManyUri", uri.OriginalString);
            // The body is "user_ids=" followed by ids joined with "%2C", a pre-encoded comma. For
            // ids 5 and 7 the result is "user_ids=5%2C7".
            StringBuilder postBuilder = new StringBuilder("user_ids=");
            foreach (long userId in userIdList)
            {
                postBuilder.Append(userId);
                postBuilder.Append("%2C");
            }

            // Removes the trailing three-character "%2C". With an empty list the body stays
            // "user_ids=".
            if (userIdList.Length > 0)
            {
                postBuilder.Remove(postBuilder.Length - 3, 3);
            }

            dataAccess.Post(uri, postBuilder.ToString(), FormContentType, asyncCallback);
        }
        
        /// <summary>
        /// change the relationship between the authenticated user and the specified user
        /// </summary>
        /// <param name="userId">the user id of the user in the service</param>
        /// <param name="action">the action to take between the users</param>    
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetRelationshipToUser(long userId, RelationshipAction action, Action<FriendshipResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
            
            Uri uri = UriHelper.SetRelationshipToUserUri(action, userId);
            AsyncHttpJson<FriendshipResponse> dataAccess = this.MakeJsonHelper<FriendshipResponse>("SetRelationshipToUser", uri.OriginalString);
            FriendshipRequest request = new FriendshipRequest { UserID = userId };
            dataAccess.PostSigned<FriendshipRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// change the relationship between the authenticated user and the specified user
        /// </summary>
        /// <param name="currentUser">the current logged in user data sending the request</param>
        /// <param name="users">the users to following/unfollowing</param>    
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetRelationshipToManyUsers(User currentUser, List<UserItemViewModel> users, Action<string, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.SetRelationshipToManyUsersUri();
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("SetRelationshipToUser", uri.OriginalString);
            StringBuilder list = new StringBuilder();
            foreach (UserItemViewModel user in users)
            {
                list.Append(user.User.Key);
                list.Append(',');
            }
            // Drops the trailing comma. For users with keys 4 and 9 the list is "4,9".
            if (users.Count > 0)
            {
                list.Remove(list.Length - 1, 1);
            }

            // The current user's key is sent as invariant-culture text alongside the comma-joined
            // targets.
            FriendshipManyRequest request = new FriendshipManyRequest { Uid = currentUser.Key.ToString(CultureInfo.InvariantCulture), UserIDs = list.ToString() };
            dataAccess.PostSigned<FriendshipManyRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// Get the media, provided the media id
        /// </summary>
        /// <param name="mediaId">media id</param>
        /// <param name="asyncCallback">Call back function to call when query has finished</param>
        public void GetMediaByMediaId(string mediaId, Action<ItemListResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetMediaByMediaIdUri(mediaId);
            AsyncHttpJson<ItemListResponse> dataAccess = this.MakeJsonHelper<ItemListResponse>("GetMediaItem", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }
        
        /// <summary>
        /// get the popular media.
        /// </summary>
        /// <param name="refresh">if the timeout needs to be ignored by forcing always via a call.</param>
        /// <param name="viewModel">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetPopularMedia(bool refresh, ViewModelBase viewModel, Action<ItemListResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            // Clears the cached popular media so the next read goes to the server.
            if (refresh)
            {
                // clean up  if refreshed.
                QueryCacheManager.Instance.CleanUp("GetPopularMedia", null);
            }

            Uri uri = UriHelper.GetMediaPopularUri();
            // AlwaysCall with the explore age threshold, so the cache can answer first while the
            // server is still queried.
            AsyncHttpJson<ItemListResponse> dataAccess = new AsyncHttpJson<ItemListResponse>("GetPopularMedia", uri.OriginalString, CacheAndCallbackBehaviour.AlwaysCall, CoreConstants.ExploreAgeThreshold, viewModel, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// get the feed of the user's liked items
        /// </summary>
        /// <param name="maxId">the next point to search from.</param>        
        /// <returns>returns a query object that holds the state of the query</returns>
        public IQuery<ItemListResponse> GetUserLiked(string maxId)
        {
            FeedLoader loader = new FeedLoader("GetUserLiked", UriHelper.GetUsersLikedMediaUri, this.WebRequestFunc);
            // The maxId argument does not reach the loader. Paging always starts from 0.
            loader.SetParameters(new UriHelper.MediaUriParams(0, string.Empty, 20));
            return loader;
        }

        public IQuery<ItemListResponse> GetPhotosOfYou(long userId, string maxId)
        {
            FeedLoader loader = new FeedLoader("GetPhotosOfYou", UriHelper.PhotosOfYouUri, this.WebRequestFunc);
            loader.SetParameters(new UriHelper.MediaUriParams(userId, string.Empty, 20));
            return loader;
        }

        /// <summary>
        /// Get the Mapped photos of a user based on their id 
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetMappedPhotos(string userId, Action<MappedPhotoResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetMappedPhotosByUserIdUri(userId);
            // This is cached under the general age threshold and the callback runs again only on
            // changed data.
            AsyncHttpJson<MappedPhotoResponse> dataAccess = new AsyncHttpJson<MappedPhotoResponse>("GetMappedPhotos", uri.OriginalString, CacheAndCallbackBehaviour.CallWhenDifferent, CoreConstants.GeneralAgeThreshold, null, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// gets the set of comments on a media item
        /// </summary>
        /// <param name="mediaId">media id</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetCommentsForMedia(string mediaId, Action<CommentResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetCommentsForMediaUri(mediaId);
            AsyncHttpJson<CommentResponse> dataAccess = new AsyncHttpJson<CommentResponse>("GetCommentsForMedia", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.ExploreAgeThreshold, null, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }
        
        /// <summary>
        /// sets the comment on a media item
        /// </summary>
        /// <param name="mediaId">media id</param>
        /// <param name="comment">comment to apply</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetCommentsForMedia(string mediaId, string comment, Action<SetCommentResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.SetCommentsForMediaUri(mediaId);
            AsyncHttpJson<SetCommentResponse> dataAccess = this.MakeJsonHelper<SetCommentResponse>("SetCommentsForMedia", uri.OriginalString);
            CommentRequest request = new CommentRequest { Text = comment };
            dataAccess.PostSigned<CommentRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// Deletes a comment on a media item
        /// </summary>
        /// <param name="mediaId">media Id</param>
        /// <param name="commentId">comment Id</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void DeleteCommentForMedia(string mediaId, string commentId, Action<ResponseBase, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetDeleteCommentUri(mediaId, commentId);
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("DeleteComment", uri.OriginalString);
            DeleteCommentRequest request = new DeleteCommentRequest() { MediaID = mediaId, CommentID = commentId };
            dataAccess.PostSigned<DeleteCommentRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// gets the set of likes associated with a media item
        /// </summary>
        /// <param name="mediaId">the id of the media item</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetLikesForMedia(string mediaId, ViewModelBase owner, Action<LikersResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetLikeUri(mediaId);
            AsyncHttpJson<LikersResponse> dataAccess = new AsyncHttpJson<LikersResponse>("GetLikesForMedia", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, owner, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// sets the media id to liked
        /// </summary>
        /// <param name="mediaId">the id of the media item</param>
        /// <param name="dtap">A switch of true display the double-tap experience</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetLikesForMedia(string mediaId, bool dtap, Action<ResponseBase, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
              
            // The true flag selects the like uri. The delete method passes false for the unlike
            // uri.
            Uri uri = UriHelper.GetSetLikeUri(mediaId, true);
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("SetLikesForMedia", uri.OriginalString);
            // Source "dtap" marks a like made by double tap. Otherwise the source is left unset.
            MediaIDRequest request = dtap ? new MediaIDRequest { MediaID = mediaId, Source = "dtap" } : new MediaIDRequest { MediaID = mediaId };
            dataAccess.PostSigned<MediaIDRequest>(uri, request, asyncCallback);
        }
        
        /// <summary>
        /// deletes the media id to liked
        /// </summary>
        /// <param name="mediaId">the id of the media item</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void DeleteLikesForMedia(string mediaId, Action<ResponseBase, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetSetLikeUri(mediaId, false);
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("DeleteLikesForMedia", uri.OriginalString);
            MediaIDRequest request = new MediaIDRequest { MediaID = mediaId };
            dataAccess.PostSigned<MediaIDRequest>(uri, request, asyncCallback);
        }
        
        /// <summary>
        /// get the users's liked media ids
        /// </summary>
        /// <param name="tagName">tag name to search for</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetTagCountGivenTagName(string tagName, ViewModelBase owner, Action<TagInfoResponse, Exception> asyncCallback)
        { 
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
       
            Uri uri = UriHelper.GetTagFromTagNameUri(tagName);
            AsyncHttpJson<TagInfoResponse> dataAccess = new AsyncHttpJson<TagInfoResponse>("GetTagCountGivenTagName", uri.OriginalString, CacheAndCallbackBehaviour.CallWhenDifferent, CoreConstants.InfiniteAgeThreshold, owner, this.WebRequestFunc);
            dataAccess.Get(
                uri,
                (TagInfoResponse response, Exception e) =>
                {
                    // The tag name from the request is copied into the response, so callers get it
                    // even when the server omits it.
                    if (response != null)
                    {
                        response.Name = tagName;
                    }
                    asyncCallback(response, e);
                });
        }

        /// <summary>
        /// given the tag name
        /// </summary>
        /// <param name="tagName">tag name to search for</param>
        /// <returns>returns a query object that holds the state of the query</returns>
        public IQuery<ItemListResponse> GetTagFeed(string tagName)
        {
            FeedLoader loader = new FeedLoader("GetMediaGivenTagName", UriHelper.GetMediaFromTagNameUri, this.WebRequestFunc);
            loader.SetParameters(new UriHelper.MediaUriParams(0, tagName, 20));
            return loader;
        }

        /// <summary>
        /// given the location code
        /// </summary>
        /// <param name="locationCode">tag name to search for</param>
        /// <returns>returns a query object that holds the state of the query</returns>
        public IQuery<ItemListResponse> GetLocationFeed(string locationCode)
        {
            FeedLoader loader = new FeedLoader("QueryGetMediaGivenLocationCode", UriHelper.GetMediaFromLocationCodeUri, this.WebRequestFunc);
            loader.SetParameters(new UriHelper.MediaUriParams(0, locationCode, 20));
            return loader;
        }

        /// <summary>
        /// searches for tags that match the query string entered in the tag search.
        /// </summary>
        /// <param name="query">query to match tag against</param>
        /// <param name="owner">View model that invoked this action</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetTagCountGivenSearchTag(string query, ViewModelBase owner, Action<TagSearchResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.SearchTagNameUri(query);
            AsyncHttpJson<TagSearchResponse> dataAccess = new AsyncHttpJson<TagSearchResponse>("GetTagCountGivenSearchTag", uri.OriginalString, CacheAndCallbackBehaviour.CallWhenDifferent, CoreConstants.InfiniteAgeThreshold, owner, this.WebRequestFunc);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// get current user info
        /// </summary>
        /// <param name="forceRefresh">force a refresh if required</param>
        /// <returns>user info</returns>
        public User GetCurrentUserInfo(bool forceRefresh = false)
        {
            User currentUser = null;
            ManualResetEvent mre = new ManualResetEvent(false);
            // Returns null without any lookup when the session has no user id. Callers that
            // dereference the result, such as the tagging requests below, need a logged-in
            // session.
            if (string.IsNullOrEmpty(Token.ID))
            {
                return null;
            }

            // Blocks the calling thread until the user model's callback signals the event. Every
            // path in the callback sets the event before it returns or throws, so WaitOne is
            // released even on failure. Calling this on the thread that must run the callback
            // would wait forever.
            this.userModel.FindUser(
                long.Parse(Token.ID),
                (User response, Exception e) =>
                {
                    if (e != null)
                    {
                        mre.Set();
                        throw e;
                    }
    
                    if (response == null)
                    {
                        mre.Set();
                        throw new InvalidOperationException("failed to retrieve GetCurrenUserInfo, cant continue");
                    }
                    
                    // The cached current user id is refreshed from the resolved user, so later
                    // privacy updates target this key.
                    this.currentUserId = response.Key;
                    currentUser = response;
                    
                    mre.Set();
                },
                false,
                forceRefresh);

            mre.WaitOne();

            return currentUser;
        }

        /// <summary>
        /// Gets the current user details from the server and populates them into the client. Uses the user Id returned by the server in the login steps
        /// </summary>
        /// <param name="asyncCallback">Call back to call when the asynchronous download has finished</param>
        public void PopulateProfileInfo(Action<Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetProfileInfo();
            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>("GetProfileInfo", uri.OriginalString);
            // The current user is cached only on a valid response. The callback always gets the
            // exception, which is null on success.
            dataAccess.Get(uri, (UserResponse response, Exception exception) =>
            {
                // populate the app users details.
                if (exception == null && response != null && response.IsValid)
                {
                    User user = response.UserDetails;
                    this.currentUserId = user.Key;
                    this.userModel.AddUser(this.currentUserId, user, true);
                }
                asyncCallback(exception);
              
            });
        }

        /// <summary>
        /// upload a picture to the server
        /// </summary>
        /// <param name="timestamp">Current timestamp for naming the picture</param>
        /// <param name="photo">photo stream</param>
        /// <param name="asyncCallback">Call back to call when the asynchronous download has finished</param>
        public void Upload(DateTime timestamp, byte[] photo, Action<UploadResponse, Exception> asyncCallback)
        {
            // The upload is named by its Unix time in milliseconds, formatted with the invariant
            // culture.
            byte[] postData = ImageUploader.BuildUploadPostData(timestamp.ToUnixTimeAsMilliseconds().ToString(CultureInfo.InvariantCulture), photo);
            Uri uri = UriHelper.UploadPhotoUri();
            AsyncHttpJson<UploadResponse> dataAccess = this.MakeJsonHelper<UploadResponse>("ConfigureMedia", uri.OriginalString);
            // The multipart boundary in the header must match the one the uploader used to build
            // the body.
            dataAccess.Post(uri, postData, "multipart/form-data; boundary=" + ImageUploader.BoundaryString, asyncCallback);
        }
        
        /// <summary>
        /// For configure the media which is already uploaded
        /// </summary>
        /// <param name="configureRequest">logged in user id</param>
        /// <param name="asyncCallback">Call back to call when the asynchronous download has finished</param>
        public void ConfigureMedia(ConfigureMediaRequest configureRequest, Action<ConfigureMediaResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.ConfigureMediaUri();
            AsyncHttpJson<ConfigureMediaResponse> dataAccess = this.MakeJsonHelper<ConfigureMediaResponse>("ConfigureMedia", uri.OriginalString);
            dataAccess.PostSigned<ConfigureMediaRequest>(uri, configureRequest, asyncCallback);
        }

        /// <summary>
        /// updates the user's profile information to exactly match the input given
        /// </summary>
        /// <param name="user">the user details to send</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void UpdateProfile(CoreProfile user, Action<UserResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.UpdateProfileUri();
            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>("UpdateProfileInformation", uri.OriginalString);
            dataAccess.PostSigned<CoreProfile>(uri, user, asyncCallback);
        }
        
        /// <summary>
        /// updates the user's profile information to exactly match the input given
        /// </summary>
        /// <param name="pictureStream">the image data stream</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void UpdateProfilePicture(byte[] pictureStream, Action<UserResponse, Exception> asyncCallback)
        {
            byte[] photoPostBytes = ImageUploader.BuildProfilePictureUpdatePostData(pictureStream);
            Uri uri = UriHelper.UpdateProfilePictureUri();
            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>("UpdateProfilePicture", uri.OriginalString);
            dataAccess.Post(uri, photoPostBytes, "multipart/form-data; boundary=" + ImageUploader.BoundaryString, asyncCallback);
        }

        /// <summary>
        /// deletes a photo given its publically accesible media id
        /// </summary>
        /// <param name="mediaId">the public media id of a media item</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void DeletePhoto(string mediaId, Action<DeleteResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.DeletePhotoUri(mediaId);
            AsyncHttpJson<DeleteResponse> dataAccess = this.MakeJsonHelper<DeleteResponse>("DeletePhoto", uri.OriginalString);
            MediaIDRequest request = new MediaIDRequest { MediaID = mediaId };
            dataAccess.PostSigned<MediaIDRequest>(uri, request, asyncCallback);
        }
        
        /// <summary>
        /// deletes the current profile photo associated with the specified user account
        /// the deleted photo will be replaced with the default picture
        /// </summary>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void DeleteProfilePhoto(Action<UserResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.DeleteProfilePictureUri();
            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>("DeleteProfilePicture", uri.OriginalString);
            dataAccess.Post(uri, string.Empty, FormContentType, asyncCallback);
        }

        /// <summary>
        /// change the password for a logged in user. Change is validated
        /// </summary>
        /// <param name="accessObject">access object type for web client</param>
        /// <param name="oldPassword">current password</param>
        /// <param name="newPassword1">new password first time</param>
        /// <param name="newPassword2">new passwor second time</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void ChangePassword(
            IWebClientHelper accessObject, 
            string oldPassword, 
            string newPassword1,
            string newPassword2,
            Action<ResponseBase, Exception> asyncCallback)
        {
            ChangeCurrentPasswordRequest loginRequest = new ChangeCurrentPasswordRequest
            {
                OldPassword = oldPassword,
                NewPassword1 = newPassword1,
                NewPassword2 = newPassword2,
            };
            JsonConverter<ChangeCurrentPasswordRequest> jsonConverter = new JsonConverter<ChangeCurrentPasswordRequest>();
            byte[] loginPostBytes = jsonConverter.Convert(loginRequest);

            // Password changes use the login pipeline for signing and session saving. The
            // login-specific user update runs only if the response has user details.
            this.LoginAssist(accessObject, loginPostBytes, UriHelper.ChangePassword(), asyncCallback);
        }

        /// <summary>
        /// change the password for a logged in user. Change is validated
        /// </summary>
        /// <param name="accessObject">access object type for web client</param>
        /// <param name="newPassword1">new password first time</param>
        /// <param name="newPassword2">new password second time</param>
        /// <param name="userId">user id</param>
        /// <param name="fbToken">fb token</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void ChangePassword(
            IWebClientHelper accessObject,
            string newPassword1,
            string newPassword2,
            string userId,
            string fbToken,
            Action<LoginResponse, Exception> asyncCallback)
        {
            // This overload authenticates the change with a user id and token instead of the old
            // password.
            ChangePasswordWithTokenRequest loginRequest = new ChangePasswordWithTokenRequest
            {
                UserId = userId,
                Token = fbToken,
                DeviceID = string.Format(CultureInfo.InvariantCulture, DeviceIdFormat, ClientIdentity.ModelHelper.DeviceID),
                GUID = ClientIdentity.ModelHelper.DeviceID,
                NewPassword1 = newPassword1,
                NewPassword2 = newPassword2,
            };
            JsonConverter<ChangePasswordWithTokenRequest> jsonConverter = new JsonConverter<ChangePasswordWithTokenRequest>();
            byte[] loginPostBytes = jsonConverter.Convert(loginRequest);

            this.LoginAssist(accessObject, loginPostBytes, UriHelper.ChangePassword(), asyncCallback);
        }
        
        /// <summary>
        /// update the push notification settings on the server for this user.
        /// </summary>
        /// <param name="key">the setting name</param>
        /// <param name="value">the setting value</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void EditPushSettings(string key, string value, Action<string, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.EditPushSettings();
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>(null, uri.OriginalString);
            // Key and value are inserted as given without URL encoding, so callers must pass
            // form-safe text.
            string commandString = string.Format("{0}={1}", key, value);
            dataAccess.Post(uri, commandString, FormContentType, asyncCallback);
        }
        
        /// <summary>
        /// Checks if the username already exists
        /// </summary>
        /// <param name="username">the username to be checked</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void CheckUsername(string username, Action<CheckUsernameResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.CheckUsername();
            AsyncHttpJson<CheckUsernameResponse> dataAccess = this.MakeJsonHelper<CheckUsernameResponse>("CheckUsername", uri.OriginalString);
            CheckUsernameRequest request = new CheckUsernameRequest { Username = username };
            dataAccess.PostSigned<CheckUsernameRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// attempts to create an account in the service
        /// </summary>
        /// <param name="accessObject">access object type for web client</param>
        /// <param name="email">users email address</param>
        /// <param name="userName">the users intended username</param>
        /// <param name="password">the users intended password</param>
        /// <param name="firstName">the users intended given name</param>
        /// <param name="profilePicture">the users profile picture</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void AccountCreate(
            IWebClientHelper accessObject,
            string email, 
            string userName, 
            string password, 
            string firstName, 
            byte[] profilePicture,
            Action<AccountCreateResponse, Exception> asyncCallback)
        {
            StringBuilder requestHeaders = new StringBuilder();
            requestHeaders.Append("Content-Type: ");
            // Signup is multipart, because the profile picture is sent with the signed data.
            requestHeaders.Append("multipart/form-data; boundary=" + ImageUploader.BoundaryString);
            requestHeaders.Append("\r\n");
            requestHeaders.Append("Accept-Encoding: ");
            requestHeaders.Append("gzip");
            requestHeaders.Append("\r\n");
            requestHeaders.Append("Accept-Language: ");
            requestHeaders.Append(CultureInfo.CurrentUICulture.Name);
            requestHeaders.Append("\r\n");

            // Reads the field directly. The static session must already be loaded before signup is
            // called.
            accessObject.Initialize(ClientIdentity.UserAgent, requestHeaders.ToString(), token.SessionCookieContainer);

            AccountCreateRequest accountCreateRequest = new AccountCreateRequest 
            { 
                Email = email, 
                Username = userName, 
                Password = password, 
                FirstName = firstName, 
                DeviceID = string.Format(CultureInfo.InvariantCulture, DeviceIdFormat, ClientIdentity.ModelHelper.DeviceID), 
                GUID = ClientIdentity.ModelHelper.DeviceID 
            };
            JsonConverter<AccountCreateRequest> jsonConverter = new JsonConverter<AccountCreateRequest>();
            byte[] postBytes = jsonConverter.Convert(accountCreateRequest);

            // The signed data is "<hash>.<json>" with no URL encoding, because it goes inside a
            // multipart part, not a form body.
            string accountCreateData = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ClientIdentity.ModelHelper.GenerateKeyedHash(postBytes), Encoding.UTF8.GetString(postBytes, 0, postBytes.Length));
            byte[] postData = ImageUploader.BuildAccountCreatePostData(accountCreateData, profilePicture);
            
            accessObject.PostDataAsync(UriHelper.AccountCreate(), postData).ContinueWith(task =>
            {
                AccountCreateResponse accountCreateResponse;
                Exception parseException = null;
                
                //// convert return data into a string, then into a memory stream, the force deserialising from the string
                //// otherwise, if we parse directly from the stream, we don't get much useful information on a failed parse
                try
                {
                    using (Stream ms = QueryCacheManager.StringToStream(accessObject.ReturnDataAsString))
                    {
                        JsonConverter<AccountCreateResponse> converter = new JsonConverter<AccountCreateResponse>();
                        accountCreateResponse = converter.Convert(ms);
                    }
                }
                catch (Exception exception)
                {
                    accountCreateResponse = null;
                    parseException = exception;
                }

                // The user is cached only if the server says the account was created and returned
                // the user.
                if (accessObject.CallState == WebClientState.Success && accountCreateResponse != null && accountCreateResponse.IsValid && accountCreateResponse.Created && accountCreateResponse.CreatedUser != null)
                {
                    SessionInfo.Save(token, localStorage);
                    
                    User user = accountCreateResponse.CreatedUser;
                    // Falls back to the email entered at signup when the server leaves it empty.
                    if (string.IsNullOrEmpty(user.Email))
                    {
                        user.Email = email;
                    }
                    
                    this.currentUserId = user.Key; 
                    this.userModel.AddUser(this.currentUserId, user, true);
                    if (this.userLogin != null)
                    {
                        this.userLogin(this, EventArgs.Empty);
                    }
                }
                
                // Always called once, as in LoginAssist.
                asyncCallback(accountCreateResponse, parseException);
            });
        }

        /// <summary>
        /// find all the users in a service given the provider email addresses for these users
        /// </summary>
        /// <param name="findAddressBookContactsRequest">provided a list of addressBookContacts</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void FindAddressBookContacts(
            List<FindAddressBookContactsRequest> findAddressBookContactsRequest, 
            Action<FindAddressBookContactsResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.FindAddressBookContacts();
            JsonConverter<FindAddressBookContactsRequest> jsonConverter = new JsonConverter<FindAddressBookContactsRequest>();
            StringBuilder contacts = new StringBuilder();

            // Each contact is serialised on its own and joined into a JSON array. With no contacts
            // the result is "[]".
            contacts.Append("[");
            foreach (FindAddressBookContactsRequest item in findAddressBookContactsRequest)
            {
                byte[] converted = jsonConverter.Convert(item);
                contacts.Append(Encoding.UTF8.GetString(converted, 0, converted.Length));
                contacts.Append(',');
            }

            if (findAddressBookContactsRequest.Count > 0)
            {
                contacts.Remove(contacts.Length - 1, 1);
            }

            contacts.Append(']');

            // The whole array is URL encoded as a single form value.
            string postBody = "contacts=" + ClientIdentity.ModelHelper.UrlEncodeString(contacts.ToString());
            AsyncHttpJson<FindAddressBookContactsResponse> dataAccess = this.MakeJsonHelper<FindAddressBookContactsResponse>("FindAddressBookContact", uri.OriginalString);
            dataAccess.Post(uri, Encoding.UTF8.GetBytes(postBody), FormContentType, asyncCallback);
        }
        
        /// <summary>
        /// find all the users in a service given the provider email addresses for these users
        /// </summary>
        /// <param name="findAddressBookContactsRequest">provided a list of addressBookContacts</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void NuxFindAddressBookContacts(
            List<FindAddressBookContactsRequest> findAddressBookContactsRequest, 
            Action<NuxFindAddressBookContactsResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            // Same body as FindAddressBookContacts, sent to the new-user endpoint with its own
            // response type.
            Uri uri = UriHelper.FindAddressBookContactsNux();
            JsonConverter<FindAddressBookContactsRequest> jsonConverter = new JsonConverter<FindAddressBookContactsRequest>();
            StringBuilder contacts = new StringBuilder();

            contacts.Append("[");
            foreach (FindAddressBookContactsRequest item in findAddressBookContactsRequest)
            {
                byte[] converted = jsonConverter.Convert(item);
                contacts.Append(Encoding.UTF8.GetString(converted, 0, converted.Length));
                contacts.Append(',');
            }

            if (findAddressBookContactsRequest.Count > 0)
            {
                contacts.Remove(contacts.Length - 1, 1);
            }

            contacts.Append(']');

            string postBody = "contacts=" + ClientIdentity.ModelHelper.UrlEncodeString(contacts.ToString());
            AsyncHttpJson<NuxFindAddressBookContactsResponse> dataAccess = this.MakeJsonHelper<NuxFindAddressBookContactsResponse>("FindAddressBookContact", uri.OriginalString);
            dataAccess.Post(uri, Encoding.UTF8.GetBytes(postBody), FormContentType, asyncCallback);
        }

        /// <summary>
        /// lookup a user in the service given thier username
        /// </summary>
        /// <param name="username">the username of the user to search for in the service</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void LookupUser(string username, Action<LookupUserResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
            
            Uri uri = UriHelper.LookupUser();
            AsyncHttpJson<LookupUserResponse> dataAccess = this.MakeJsonHelper<LookupUserResponse>("LookupUser", uri.OriginalString);
            LookupUserRequest request = new LookupUserRequest { UserName = username };
            dataAccess.PostSigned<LookupUserRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// Instruct the service to send a password reset for the specific user.
        /// </summary>
        /// <param name="userID">the users id</param>
        /// <param name="email">the user email</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SendPasswordReset(string userID, string email, Action<ResponseBase, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }
            // At most one identifier may be given. The branch below demands at least one, so
            // exactly one must be set.
            if (!string.IsNullOrEmpty(userID) && !string.IsNullOrEmpty(email))
            {
                throw new Exception("both values should not be set");
            }
            
            Uri uri = UriHelper.SendPasswordReset();
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("SendPasswordReset", uri.OriginalString);
            SendPasswordResetRequest request = new SendPasswordResetRequest 
            { 
                DeviceID = string.Format(CultureInfo.InvariantCulture, DeviceIdFormat, ClientIdentity.ModelHelper.DeviceID), 
                GUID = ClientIdentity.ModelHelper.DeviceID, 
            };
            if (!string.IsNullOrEmpty(userID))
            {
                request.UserID = userID;
            }
            else if (!string.IsNullOrEmpty(email))
            {
                request.UserEmail = email;
            }
            else
            {
                throw new Exception("no values are set");
            }

            dataAccess.PostSigned<SendPasswordResetRequest>(uri, request, asyncCallback);
        }
        
        /// <summary>
        /// Retrieves a list of suggested friends for a specific user (authenication required)
        /// </summary>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetSuggestedFriends(Action<SuggestedFriendResponse, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetSuggestedFriends();
            AsyncHttpJson<SuggestedFriendResponse> dataAccess = this.MakeJsonHelper<SuggestedFriendResponse>("GetSuggestedFriends", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// Retrieves a list of suggested friends based on the Facebook token retrieved at login (authenication not required)
        /// </summary>
        /// <param name="asyncCallback">Call back when data is obtained</param>
        /// <param name="fbToken">Facebook access token</param>
        public void GetFacebookFriends(Action<FollowListResponse, Exception> asyncCallback, string fbToken)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.GetFacebookFriendsUri();
            // The token is appended without URL encoding.
            string requestBody = "fb_access_token=" + fbToken;
            this.MakeJsonHelper<FollowListResponse>("GetFacebookFriends", uri.OriginalString).Post(uri, requestBody, FormContentType, asyncCallback);
        }

        /// <summary>
        /// Retrieves a list of suggested friends based on the Facebook token retrieved at login (authenication not required)
        /// </summary>
        /// <param name="asyncCallback">Call back when data is obtained</param>
        /// <param name="fbToken">Facebook access token</param>
        public void NuxGetFacebookFriends(Action<NuxFollowListResponse, Exception> asyncCallback, string fbToken)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.NuxGetFacebookFriendsUri();
            string requestBody = "fb_access_token=" + fbToken;
            this.MakeJsonHelper<NuxFollowListResponse>("GetFacebookFriends", uri.OriginalString).Post(uri, requestBody, FormContentType, asyncCallback);
        }

        /// <summary>
        /// log the current user out of the service.
        /// This function makes a call to the server
        /// </summary>
        /// <param name="asyncCallback">callback when complete</param>
        public void Logout(Action<ResponseBase, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            Uri uri = UriHelper.Logout();
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("Logout", uri.OriginalString);
            dataAccess.Get(
                uri, 
                (ResponseBase response, Exception e) =>
                {
                    // A failed logout is only logged. The callback still gets the raw response and
                    // error.
                    if (e != null || response.IsValid != true)
                    {
                        Logger.Error("Logout failed", "Logout", "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\API\\ConcreteRalrazoModel.cs", 1732);
                    }

                    asyncCallback(response, e);
                });
        }

        /// <summary>
        /// logout the user locally.
        /// </summary>
        public void LogoutLocally()
        {
            // clear the current session info 
            // reset the token
            Token = new SessionInfo(ClientIdentity.ModelHelper.DeviceID, ServiceBaseUri);

            // reset the current user id.
            this.currentUserId = 0;

            // clean up the cache completely.
            QueryCacheManager.Instance.CleanAll();

            // completly clear out the user model cache
            this.userModel.ClearAll();

            // clear the tokens
            SettingsModel.Instance.ClearAllTokens();

            // Cleared before the logout event, so handlers already see a logged-out model.
            LoggedIn = false;

            // Call the user logout event if it has been set
            if (this.userLogout != null)
            {
                this.userLogout(this, EventArgs.Empty);
            }

            // Drops the in-memory session after handlers run. The next read of Token loads from
            // storage.
            Token = null;

        }

        /// <summary>
        /// set the current users account to private
        /// </summary>
        /// <param name="asyncCallback">call back to call after the action has been completed</param>
        public void SetPrivate(Action<UserResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.SetPrivateUri();
            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>("SetPrivate", uri.OriginalString);
            dataAccess.Post(
                uri, 
                string.Empty, 
                FormContentType, 
                (UserResponse ur, Exception e) =>
                {
                    if (e == null && ur != null && ur.IsValid)
                    {
                        // The cached privacy flag changes only after the server confirms. It is
                        // keyed by the cached current user id.
                        this.userModel.UpdateUsersCachedPrivacySetting(currentUserId, true, true);
                    }

                    asyncCallback(ur, e);
                });
        }

        /// <summary>
        /// set the current users account to public
        /// </summary>
        /// <param name="asyncCallback">call back to call after the action has been completed</param>
        public void SetPublic(Action<UserResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.SetPublicUri();
            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>("SetPublic", uri.OriginalString);
            dataAccess.Post(
                uri,
                string.Empty,
                FormContentType,
                (UserResponse ur, Exception e) =>
                {
                    if (e == null && ur != null && ur.IsValid)
                    {
                        // Mirror of SetPrivate with the flag set to public.
                        this.userModel.UpdateUsersCachedPrivacySetting(currentUserId, false, true);
                    }

                    asyncCallback(ur, e);
                });
        }

        /// <summary>
        /// launch a webview on the validation end point provided. Intercept the result using the delegate.
        /// </summary>
        /// <param name="validationEndpoint">the endpoint to launch the view in</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void ValidateUser(Uri validationEndpoint, Action<string, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            if (validationEndpoint == null)
            {
                throw new ArgumentNullException("validationEndpoint");
            }

            // Any endpoint passed in is fetched with the session's request function, and the raw
            // text goes back to the caller.
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("ValidateUser", validationEndpoint.OriginalString);
            dataAccess.Get(validationEndpoint, asyncCallback);
        }
        
        /// <summary>
        /// Captcha has a urlencoded response, and postbody will be forwarded.
        /// </summary>
        /// <param name="validationEndpoint">The endpoint for the Captcha, httpsweb.</param>
        /// <param name="postBody">The body must be URL encoded outside the call.</param>
        /// <param name="asyncCallback">Returns the serialised string of the response</param>
        public void PostCaptcha(Uri validationEndpoint, string postBody, Action<string, Exception> asyncCallback)
        {
            if (asyncCallback == null)
            {
                throw new ArgumentNullException("asyncCallback");
            }

            if (validationEndpoint == null)
            {
                throw new ArgumentNullException("validationEndpoint");
            }

            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("PostCaptcha", validationEndpoint.OriginalString);
            // The body is forwarded unchanged, so it must already be URL encoded.
            dataAccess.Post(validationEndpoint, postBody, FormContentType, asyncCallback);
        }

        /// <summary>
        /// given the media id given, get the permalink
        /// </summary>
        /// <param name="mediaId">media id of the photo</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void GetPermalinkUrl(string mediaId, Action<PermalinkResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetPermalinkUri(mediaId);
            // Uses the absolute uri as the query string, where the other calls use the original
            // string.
            AsyncHttpJson<PermalinkResponse> dataAccess = this.MakeJsonHelper<PermalinkResponse>("permalink", uri.AbsoluteUri);
            dataAccess.Get(uri, asyncCallback);
        }

        /// <summary>
        /// Remove this user from intagger
        /// </summary>
        /// <param name="mediaId">media Id</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void RemoveUserTag(string mediaId, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetRemoveTagUri(mediaId);
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("RemoveUserTag", uri.OriginalString);           
            
            // Signs an empty body. The media id travels only in the uri.
            dataAccess.PostSigned<string>(uri, "", asyncCallback);
        }

        public void StoreFacebookToken(string fbToken, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.StoreFacebookTokenUri();

            // The share flags are fixed to 1, and the same body is sent to both store and clear.
            string requestBody = "fb_access_token=" + fbToken + "&share_to_facebook=1&fb_has_publish_actions=1";

            this.MakeJsonHelper<ResponseBase>("StoreFacebookToken", uri.OriginalString)
                .Post(uri, requestBody, FormContentType, asyncCallback);
        }

        public void ClearFacebookToken(string fbToken, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.ClearFacebookTokenUri();

            string requestBody = "fb_access_token=" + fbToken + "&share_to_facebook=1&fb_has_publish_actions=1";

            this.MakeJsonHelper<ResponseBase>("ClearFacebookToken", uri.OriginalString)
                .Post(uri, requestBody, FormContentType, asyncCallback);
        }

        public void FbSignup(IWebClientHelper accessObject, string fbToken, Action<LoginResponse, Exception> asyncCallback)
        {
            FbSignupRequest fbSignupRequest = new FbSignupRequest
            {
                FbAccessToken = fbToken,
                DeviceId = string.Format(CultureInfo.InvariantCulture, "android-{0}", ClientIdentity.ModelHelper.DeviceID),
            };
            JsonConverter<FbSignupRequest> jsonConverter = new JsonConverter<FbSignupRequest>();
            byte[] loginPostBytes = jsonConverter.Convert(fbSignupRequest);

            // Facebook signup goes through LoginAssist, so a successful response saves the session
            // and raises the login event.
            this.LoginAssist(accessObject, loginPostBytes, UriHelper.GetFbSignupUri(), asyncCallback);
        }

        public void EnableShareLikes(string fbToken, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.EnableOpenGraphUri();
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("EnableShareLikes", uri.OriginalString);
            // Enable and disable send the same request and differ only in the uri.
            OpenGraphRequest request = new OpenGraphRequest { FacebookAccessToken = fbToken, ShareToFacebook = "1", HasPublishActions = "1", OpenGraphAction = "0" };
            dataAccess.PostSigned<OpenGraphRequest>(uri, request, asyncCallback);
        }

        public void DisableShareLikes(string fbToken, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.DisableOpenGraphUri();
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>("EnableShareLikes", uri.OriginalString);
            OpenGraphRequest request = new OpenGraphRequest { FacebookAccessToken = fbToken, ShareToFacebook = "1", HasPublishActions = "1", OpenGraphAction = "0" };
            dataAccess.PostSigned<OpenGraphRequest>(uri, request, asyncCallback);
        }

        public void CheckShareLikesStatus(Action<OpenGraphResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.CheckOpenGraphStatus();
            AsyncHttpJson<OpenGraphResponse> dataAccess = this.MakeJsonHelper<OpenGraphResponse>("CheckOpenGraphStatus", uri.OriginalString);
            dataAccess.PostSigned<string>(uri, string.Empty, asyncCallback);
        }

        /// <summary>
        /// Registers the device with the the service for push notifications using the uri provided by the framework
        /// for the current device. Push notifications will be sent to the device using this uri.
        /// </summary>
        /// <param name="asyncCallback">the call back to call on completion</param>
        /// <param name="mpnsPushUri">the Microsoft supplied Uri that applications can use to send push notifications to Windows Phone via the Microsoft Push Service.</param>
        public void RegisterForPushNotifications(Action<string, Exception> asyncCallback, Uri mpnsPushUri)
        {
            Uri uri = UriHelper.PushRegisterUri();
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("RegisterForPush", uri.OriginalString);

            // The push uri is inserted unencoded after device_type=windowsphone.
            string registrationBody = string.Format(CultureInfo.InvariantCulture, "device_type=windowsphone&device_token={0}", mpnsPushUri);
            dataAccess.Post(uri, registrationBody, FormContentType, asyncCallback);
        }

        /// <summary>
        /// invokes the relevant API calls to initiate transfer a Rage shake report to the relevant back end.
        /// </summary>
        /// <param name="asyncCallback">Callback when the submission is complete.</param>
        /// <param name="data">Key-Value pair that contains all the information to be sent to the RageShake server, as was posted by the client in the string format.</param>
        /// <param name="photo">binary of the photo. If photo is null, then sipmly post the text data over</param>
        public void SendRageShakeReport(Action<string, Exception> asyncCallback, Dictionary<string, string> data, byte[] photo)
        {
            Uri uri = new Uri("https://api.facebook.com/restserver.php");
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("RageShakeReport", uri.OriginalString);
            // Multipart body built from the key-value data, plus the photo if one is given.
            byte[] postData = ImageUploader.BuildRageShakePostData(data, photo);
            dataAccess.Post(uri, postData, "multipart/form-data; boundary=" + ImageUploader.BoundaryString, asyncCallback);
        }

        /// <summary>
        /// Gets a list of push notifications settings that the user can set
        /// </summary>
        /// <param name="handleCurrentSettingsResponse">
        /// The settings that the user can change
        /// </param>
        public void GetPushSettings(Action<object, Exception> handleCurrentSettingsResponse)
        {
            Uri uri = UriHelper.EditPushSettings();
            AsyncHttpJson<string> dataAccess = new AsyncHttpJson<string>("PushSettings", uri.OriginalString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, null, this.WebRequestFunc);
            dataAccess.Get(uri, handleCurrentSettingsResponse);
        }

        /// <summary>
        /// Sets the tagging settings for manually adding tags
        /// </summary>
        /// <param name="addTagsManually">Add tags manually if true</param>       
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetTaggingSettings(bool addTagsManually, Action<UserResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetSetTaggingSettingsUri();
            User currentUser = GetCurrentUserInfo();
            if (currentUser == null)
            {
                asyncCallback(null, new InvalidOperationException("current user is not available"));
                return;
            }

            AsyncHttpJson<UserResponse> dataAccess = this.MakeJsonHelper<UserResponse>(CoreConstants.TaggingSettings, uri.OriginalString);        
            SetTaggingSettingsRequest request = new SetTaggingSettingsRequest() 
            { 
               Uid = currentUser.Key.ToString(CultureInfo.InvariantCulture),
               Enabled = addTagsManually ? "1" : "0"
            };
            dataAccess.PostSigned<SetTaggingSettingsRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// Sets the user tag review to approve or reject
        /// </summary>
        /// <param name="approve">Tag is approved if true</param>
        /// <param name="mediaId">Approve/Remove media id</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetUserTagReview(bool approve, string mediaId, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetUserTagReviewUri();
            User currentUser = GetCurrentUserInfo();
            if (currentUser == null)
            {
                asyncCallback(null, new InvalidOperationException("current user is not available"));
                return;
            }

            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>(CoreConstants.TaggingSettings, uri.OriginalString);

            if (approve == true)
            {
                UserTagReviewApproveRequest request = new UserTagReviewApproveRequest()
                {
                    Uid = currentUser.Key.ToString(CultureInfo.InvariantCulture),
                    Approve = mediaId,
                };
                dataAccess.PostSigned<UserTagReviewApproveRequest>(uri, request, asyncCallback);
            }
            else
            {
                UserTagReviewRemoveRequest request = new UserTagReviewRemoveRequest()
                {
                    Uid = currentUser.Key.ToString(CultureInfo.InvariantCulture),
                    Remove = mediaId,
                };
                dataAccess.PostSigned<UserTagReviewRemoveRequest>(uri, request, asyncCallback);
            }
        }

         /// <summary>
        /// invokes the relevant API calls to initiate transfer a Rage shake report to the relevant back end.
        /// </summary>
        /// <param name="asyncCallback">Callback when the submission is complete.</param>
        /// <param name="data">Key-Value pair that contains all the information to be sent to the RageShake server, as was posted by the client in the string format.</param>
        public void SendRageShakeReport(Action<string, Exception> asyncCallback, string data)
        {
            Uri uri = new Uri("https://api.facebook.com/restserver.php");
            AsyncHttpJson<string> dataAccess = this.MakeJsonHelper<string>("RageShakeReport", uri.OriginalString);
            dataAccess.Post(uri, data, FormContentType, asyncCallback);
        }

        /// <summary>
        /// Sets the user tag update
        /// </summary>
        /// <param name="mediaId">Media id</param>
        /// <param name="userTagItems">New user tag items</param>
        /// <param name="removedItems">Clear user tag items</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void SetUserTagUpdate(string mediaId, List<UserTagItemResponse> userTagItems, List<UserTagItemResponse> removedItems, Action<ConfirmTagResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetUserTagUpdateUri(mediaId);
            User currentUser = GetCurrentUserInfo();
            if (currentUser == null)
            {
                asyncCallback(null, new InvalidOperationException("current user is not available"));
                return;
            }

            AsyncHttpJson<ConfirmTagResponse> dataAccess = this.MakeJsonHelper<ConfirmTagResponse>(CoreConstants.TaggingUpdate, uri.OriginalString);
            UserTagData userTagDataInstance = new UserTagData();
            userTagDataInstance.In = new List<UserTagItemRequest>();
 
            // Converts each tag to a request of position and user key. The query runs lazily in
            // the foreach below.
            var tagUpdateRequestList = userTagItems.Select(transformUserTagRequestItem);
            foreach (UserTagItemRequest item in tagUpdateRequestList)
            {
                userTagDataInstance.In.Add(item);
            }
      
            // The Removed list is created only when something was removed, so an empty removal
            // leaves it unset in the JSON.
            if (removedItems.Count != 0)
            {
                userTagDataInstance.Removed = new List<string>();
                foreach (var item in removedItems)
                {
                    userTagDataInstance.Removed.Add(item.User.Key.ToString(CultureInfo.InvariantCulture));
                }
            }

            // The tag data is serialised to compact JSON and sent as one string field inside the
            // signed request.
            string usertags = Newtonsoft.Json.JsonConvert.SerializeObject(userTagDataInstance, Newtonsoft.Json.Formatting.None);

            UserTagsUpdateRequest request = new UserTagsUpdateRequest() 
            { 
               Uid = currentUser.Key.ToString(CultureInfo.InvariantCulture), 
               Usertags = usertags,
            };

            dataAccess.PostSigned<UserTagsUpdateRequest>(uri, request, asyncCallback);
        }

        /// <summary>
        /// Remove the geolocation data for media specified by broken geo code/
        /// </summary>
        /// <param name="mediaToRemove">List of mediaId to remove </param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void RemoveGeoMediaIds(List<string> mediaToRemove, Action<RemoveGeoMediaIdsResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.RemoveGeoMediaUri();

            // Media ids are joined with commas. An empty list sends "media_ids_to_remove=".
            string postText = "media_ids_to_remove=" + string.Join(",", mediaToRemove.ToArray());

            this.MakeJsonHelper<RemoveGeoMediaIdsResponse>("RemoveGeoMediaIds", uri.OriginalString).Post(uri, postText, FormContentType, asyncCallback);
        }

        /// <summary>
        /// Request tickets that is used when doing geolocation. The ticket needs to return quickly.                 
        /// </summary>
        /// <param name="ticket">Tickets type</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void RequestGeoMediaTicket(string ticket, Action<GeoMediaTicketResponse, Exception> asyncCallback)
        {
            Uri uri = UriHelper.RequestTicketUri(ticket);
            AsyncHttpJson<GeoMediaTicketResponse> dataAccess = this.MakeJsonHelper<GeoMediaTicketResponse>("RequestGeoMediaTicket", uri.OriginalString);
            dataAccess.Get(uri, asyncCallback);
        }
        
        /// <summary>
        /// Share the given media  map tagged. This method does not return anything that is useful.                   
        /// </summary>
        /// <param name="mediaId">The media Id param</param>
        /// <param name="postData">The json post that is needed.</param>
        /// <param name="asyncCallback">the call back to call on completion</param>
        public void ShareMedia(string mediaId, string postData, Action<ResponseBase, Exception> asyncCallback)
        {
            Uri uri = UriHelper.GetShareMediaUri(mediaId);
            AsyncHttpJson<ResponseBase> dataAccess = this.MakeJsonHelper<ResponseBase>(CoreConstants.ShareMedia, uri.OriginalString);
            dataAccess.Post(uri, postData, FormContentType, asyncCallback);
        }

        #endregion
        
        #region private utility functions
        
        /// <summary>
        /// given a new ASYNC JSON helper attaching it to the relevant query name and query string
        /// </summary>
        /// <typeparam name="T">the response type of the query</typeparam>
        /// <param name="queryName">the API call name</param>
        /// <param name="queryString">the query string that has been used</param>
        /// <returns>an AsyncHttpJson object attached to the relevant query and query string</returns>
        private AsyncHttpJson<T> MakeJsonHelper<T>(string queryName, string queryString) where T : class
        {
            // Every request built here skips the cache and has no owner view model. Test request
            // factories still apply.
            return new AsyncHttpJson<T>(queryName, queryString, CacheAndCallbackBehaviour.DontCache, CoreConstants.InfiniteAgeThreshold, null, this.WebRequestFunc);
        }

        #endregion
    }
}
