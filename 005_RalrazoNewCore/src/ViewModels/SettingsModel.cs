using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralrazo.NewCore.ViewModels
{
    /// <summary>
    /// Primary settings model that stores the apps settings and synchronizes with the backend where needed
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Backing store for every read and write in this class.
        /// </summary>
        private readonly ILocalStorage localStorage;

        public SettingsModel(ILocalStorage localStorage)
        {
            this.localStorage = localStorage;

            // Only the first instance becomes Instance and loads stored values. Later instances
            // keep default fields but still persist through their setters.
            if (Instance == null)
            {
                Instance = this;
                // Writes are off while loading. The first-run defaults below are written to
                // storage as soon as they are applied.
                saveToIsolatedStorage = false;
                ReadSettingsFromIsolatedStorage();
                // Defaults apply only when no key at all was loaded with the expected type. If
                // even one stored setting exists, every missing bool stays false.
                if (!ReadSettingsFromIsolatedStorage())
                {
                    // settings are first time only
                    saveToIsolatedStorage = true;
                    SaveOriginalPhotos = true;
                    LiveTileEnabled = true;
                    SoundEnabled = true;
                }

                // From here on every setter writes straight to storage.
                saveToIsolatedStorage = true;
            }
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static SettingsModel Instance { get; private set; }

        /// <summary>
        /// Whether the live tile is enabled
        /// </summary>
        public bool LiveTileEnabled
        {
            get
            {
                return liveTileEnabled;
            }

            set
            {
                liveTileEnabled = value;
                // Each setter stores under its own property name. These keys must match the ones
                // read in ReadSettingsFromIsolatedStorage, or the value is lost on the next
                // launch.
                SaveValue("LiveTileEnabled", value);
            }
        }

        /// <summary>
        /// True if we should play sounds in camera 
        /// </summary>
        public bool SoundEnabled
        {
            get
            {
                return soundEnabled;
            }

            set
            {
                soundEnabled = value;
                SaveValue("SoundEnabled", value);
            }
        }
        
        /// <summary>
        /// True iff raw photos should be saved locally
        /// </summary>
        public bool SaveOriginalPhotos
        {
            get
            {
                return saveOriginalPhotos;
            }

            set
            {
                saveOriginalPhotos = value;
                SaveValue("SaveOriginalPhotos", value);
            }
        }

        /// <summary>
        /// Facebook access token
        /// </summary>
        public string FacebookAccessToken
        {
            get
            {
                return facebookAccessToken;
            }

            set
            {
                facebookAccessToken = value;
                SaveValue("FacebookAccessToken", value);
            }
        }

        /// <summary>
        /// Twitter access token
        /// </summary>
        public string TwitterAccessToken
        {
            get
            {
                return twitterAccessToken;
            }

            set
            {
                twitterAccessToken = value;
                SaveValue("TwitterAccessToken", value);
            }
        }

        /// <summary>
        /// Twitter access token secret
        /// </summary>
        public string TwitterTokenSecret
        {
            get
            {
                return twitterTokenSecret;
            }

            set
            {
                twitterTokenSecret = value;
                SaveValue("TwitterTokenSecret", value);
            }
        }

        /// <summary>
        /// Twitter username
        /// </summary>
        public string TwitterUserName
        {
            get
            {
                return twitterUserName;
            }

            set
            {
                twitterUserName = value;
                SaveValue("TwitterUserName", value);
            }
        }

        /// <summary>
        /// Tumblr access token
        /// </summary>
        public string TumblrAccessToken
        {
            get
            {
                return tumblrAccessToken;
            }

            set
            {
                tumblrAccessToken = value;
                SaveValue("TumblrAccessToken", value);
            }
        }

        /// <summary>
        /// Tumblr access token secret
        /// </summary>
        public string TumblrTokenSecret
        {
            get
            {
                return tumblrTokenSecret;
            }

            set
            {
                tumblrTokenSecret = value;
                SaveValue("TumblrTokenSecret", value);
            }
        }

        /// <summary>
        /// Tumblr username
        /// </summary>
        public string TumblrUserName
        {
            get
            {
                return tumblrUserName;
            }

            set
            {
                tumblrUserName = value;
                SaveValue("TumblrUserName", value);
            }
        }

        /// <summary>
        /// Foursquare access token
        /// </summary>
        public string FoursquareAccessToken
        {
            get
            {
                return foursquareAccessToken;
            }

            set
            {
                foursquareAccessToken = value;
                SaveValue("FoursquareAccessToken", value);
            }
        }

        /// <summary>
        /// Flickr access token
        /// </summary>
        public string FlickrAccessToken
        {
            get
            {
                return flickrAccessToken;
            }

            set
            {
                flickrAccessToken = value;
                SaveValue("FlickrAccessToken", value);
            }
        }

        /// <summary>
        /// Flickr access token secret
        /// </summary>
        public string FlickrAccessTokenSecret
        {
            get
            {
                return flickrAccessTokenSecret;
            }

            set
            {
                flickrAccessTokenSecret = value;
                SaveValue("FlickrAccessTokenSecret", value);
            }
        }

        /// <summary>
        /// VKontakte access token
        /// </summary>
        public string VKontakteAccessToken
        {
            get
            {
                return vKontakteAccessToken;
            }

            set
            {
                vKontakteAccessToken = value;
                SaveValue("VKontakteAccessToken", value);
            }
        }

        /// <summary>
        /// The Facebook Username.  May not be the logged in user, or even on the friends list.
        /// </summary>
        public string FacebookUserName
        {
            get
            {
                return facebookUserName;
            }

            set
            {
                facebookUserName = value;
                SaveValue("FacebookUserName", value);
            }
        }
        
        /// <summary>
        /// The facebook email
        /// </summary>
        public string FacebookEmail
        {
            get
            {
                return facebookEmail;
            }

            set
            {
                facebookEmail = value;
                SaveValue("FacebookEmail", value);
            }
        }

        /// <summary>
        /// Facebook Access token for the user that we share to, which may be delegated to multiple different users, or just a user if no page selected
        /// </summary>
        public string FacebookPageAccessToken
        {
            get
            {
                return facebookPageAccessToken;
            }

            set
            {
                facebookPageAccessToken = value;
                SaveValue("FacebookPageAccessToken", value);
            }
        }

        /// <summary>
        /// The ID of the selected Facebook page, null if user is selected
        /// </summary>
        public string FacebookPageId
        {
            get
            {
                return facebookPageId;
            }

            set
            {
                facebookPageId = value;
                SaveValue("FacebookPageId", value);
            }
        }

        /// <summary>
        /// The name of the selected Facebook page, null if user is selected
        /// </summary>
        public string FacebookPageName
        {
            get
            {
                return facebookPageName;
            }

            set
            {
                facebookPageName = value;
                SaveValue("FacebookPageName", value);
            }
        }

        /// <summary>
        /// True if the user wants to synchronize likes on ralrazo to the shared page on facebook
        /// </summary>
        public bool FacebookShareLikes
        {
            get
            {
                return facebookShareLikes;
            }
            set
            {
                facebookShareLikes = value;
                SaveValue("FacebookShareLikes", value);
            }
        }

        /// <summary>
        /// The date on the local copy of the auto search users expires
        /// </summary>
        public DateTime AutocompleteUserListExpiryDate
        {
            get
            {
                return autocompleteUserListExpiryDate;
            }

            set
            {
                autocompleteUserListExpiryDate = value;
                // DateTime.MinValue until a value has been stored or loaded.
                SaveValue("AutocompleteUserListExpiryDate", value);
            }
        }        

        /// <summary>
        /// True iff the rage shake is active
        /// </summary>
        public bool RageShakeEnabled
        {
            get
            {
                return rageShakeEnabled;
            }
            set
            {
                rageShakeEnabled = value;
                SaveValue("RageShakeEnabled", value);
            }
        }

        /// <summary>
        /// True iff the user has accepted the terms of photomap
        /// </summary>
        public bool PhotoMapTermsAccepted
        {
            get
            {
                return photoMapTermsAccepted;
            }
            set
            {
                photoMapTermsAccepted = value;
                SaveValue("PhotoMapTermsAccepted", value);
            }
        }

        /// <summary>
        /// True iff the user wants to enable photomap
        /// </summary>
        public bool PhotoMapEnabled
        {
            get
            {
                return photoMapEnabled;
            }
            set
            {
                photoMapEnabled = value;
                SaveValue("PhotoMapEnabled", value);
            }
        }

        /// <summary>
        /// The last version (formatted YYYY.MM.DD.buildnum) of the app the user either rated, or denied their desire to rate.
        /// </summary>
        public string LastAppVersionRatedOrDeclined
        {
            get
            {
                return lastAppVersionRatedOrDeclined;
            }

            set
            {
                lastAppVersionRatedOrDeclined = value;
                SaveValue("LastAppVersionRatedOrDeclined", value);
            }
        }

        /// <summary>
        /// The last version the user launched
        /// </summary>
        public string LastAppVersionSeen
        {
            get
            {
                return lastAppVersionSeen;
            }
            set
            {
                lastAppVersionSeen = value;
                SaveValue("LastAppVersionSeen", value);
            }
        }

        /// <summary>
        /// The number of significant events since we have asked the user to rate the app
        /// </summary>
        public int SignificantEventCount
        {
            get
            {
                return significantEventCount;
            }
            set
            {
                significantEventCount = value;
                SaveValue("SignificantEventCount", value);
            }
        }

        /// <summary>
        /// The media info that the user is currently editing, so that they can be resumed if the app suddenly closes or dies
        /// </summary>
        public List<IncompleteMediaUpload> IncompleteMediaUploads
        {
            get
            {
                // Bullet-proof against accidentally saving null object to isolated storage
                return incompleteMediaUploads ?? (incompleteMediaUploads = new List<IncompleteMediaUpload>());
            }
            // Assigning the list does not persist it. Only AddOrUpdateIncompleteMediaUpload,
            // ClearIncompleteMediaUploads and RemoveIncompleteUpload write it to storage.
            set
            {
                incompleteMediaUploads = value;
            }
        }

        /// <summary>
        /// Always appends, with no check for an existing entry. The whole list is rewritten to
        /// storage on each call.
        /// </summary>
        public void AddOrUpdateIncompleteMediaUpload(IncompleteMediaUpload incompleteMediaUpload)
        {
            IncompleteMediaUploads.Add(incompleteMediaUpload);
            SaveValue("IncompleteMediaUploads", IncompleteMediaUploads);
        }

        public void ClearIncompleteMediaUploads()
        {
            // Skips the storage write when the list is already empty.
            if (IncompleteMediaUploads.Any())
            {
                IncompleteMediaUploads.Clear();
                SaveValue("IncompleteMediaUploads", IncompleteMediaUploads);
            }
        }

        /// <summary>
        /// Leaves value untouched when the key is missing or holds null. A value of the wrong type
        /// is removed so the same mismatch does not recur on the next launch.
        /// </summary>
        private void FetchValue<T>(string key, ref T value)
        {
            if (localStorage.ContainsKey(key))
            {
                var loadedValue = localStorage.GetValue(key);
                if (loadedValue != null)
                {
                    // Bullet-proof against someone else writing the wrong type to the isolated storage, which would otherwise cause an exception later
                    if (loadedValue is T)
                    {
                        // For value types the boxed type must match exactly, so a stored long is
                        // rejected for an int setting. Any accepted key marks settings as found.
                        value = (T)loadedValue;
                        foundExistingSettings = true;
                    }
                    else
                    {
                        Logger.Critical("SettingsModel wrong type in local storage. Key = " + key + ", Expected Type = " + typeof(T) + ", Found Type = " + localStorage.GetValue(key).GetType());
                        localStorage.RemoveValue(key);
                    }
                }
            }
        }

        /// <summary>
        /// No-op only while the first instance is loading. Every other time the value is written
        /// immediately.
        /// </summary>
        private void SaveValue<T>(string key, T value)
        {
            if (saveToIsolatedStorage)
            {
                localStorage.SetValue(key, value);
            }
        }

        /// <summary>
        /// Returns true if at least one key was loaded with the expected type.
        /// </summary>
        private bool ReadSettingsFromIsolatedStorage()
        {
            foundExistingSettings = false;

            FetchValue("SaveOriginalPhotos", ref saveOriginalPhotos);            

            // Facebook Tokens & Access
            FetchValue("FacebookAccessToken", ref facebookAccessToken);
            FetchValue("FacebookPageAccessToken", ref facebookPageAccessToken);
            FetchValue("FacebookPageId", ref facebookPageId);
            FetchValue("FacebookUserName", ref facebookUserName);
            FetchValue("FacebookEmail", ref facebookEmail);
            FetchValue("FacebookPageName", ref facebookPageName);
            FetchValue("FacebookShareLikes", ref facebookShareLikes);

            // Twitter
            FetchValue("TwitterUserName", ref twitterUserName);
            FetchValue("TwitterAccessToken", ref twitterAccessToken);
            FetchValue("TwitterTokenSecret", ref twitterTokenSecret);

            // Tumblr
            FetchValue("TumblrAccessToken", ref tumblrAccessToken);
            FetchValue("TumblrTokenSecret", ref tumblrTokenSecret);
            FetchValue("TumblrUserName", ref tumblrUserName);

            // Flickr
            FetchValue("FlickrAccessToken", ref flickrAccessToken);
            FetchValue("FlickrAccessTokenSecret", ref flickrAccessTokenSecret);

            // VKontakte
            FetchValue("VKontakteAccessToken", ref vKontakteAccessToken);

            // Foursquare
            FetchValue("FoursquareAccessToken", ref foursquareAccessToken);
            // Fields for keys that are absent keep their current in-memory value.
            FetchValue("AutocompleteUserListExpiryDate", ref autocompleteUserListExpiryDate);

            FetchValue("LiveTileEnabled", ref liveTileEnabled);
            FetchValue("RageShakeEnabled", ref rageShakeEnabled);

            FetchValue("PhotoMapTermsAccepted", ref photoMapTermsAccepted);
            FetchValue("PhotoMapEnabled", ref photoMapEnabled);

            FetchValue(CoreConstants.UserSearchHistory, ref userSearchHistoryList);
            FetchValue(CoreConstants.TagSearchHistory, ref tagSearchHistoryList);

            FetchValue("LastAppVersionRatedOrDeclined", ref lastAppVersionRatedOrDeclined);
            FetchValue("LastAppVersionSeen", ref lastAppVersionSeen);
            FetchValue("SignificantEventCount", ref significantEventCount);

            FetchValue("SoundEnabled", ref soundEnabled);

            //We need to keep the previous incomplete uploads stored after signing out of Ralrazo
            FetchValue("IncompleteMediaUploads", ref incompleteMediaUploads);

            FetchValue("LockScreenFeed", ref lockScreenFeed);
            FetchValue("LockScreenHashtag", ref lockScreenHashtag);

            return foundExistingSettings;
        }

        /// <summary>
        /// Holds recent user search history
        /// </summary>
        public List<User> UserSearchHistoryList
        {
            // May be null until a search is added or a list is loaded from storage.
            get
            {
                return userSearchHistoryList;
            }

            set
            {
                userSearchHistoryList = value;
                SaveValue(CoreConstants.UserSearchHistory, value);
            }
        }

        /// <summary>
        /// Holds recent tag search history
        /// </summary>
        public List<TagInfoResponse> TagSearchHistoryList
        {
            get
            {
                return tagSearchHistoryList;
            }

            set
            {
                tagSearchHistoryList = value;
                SaveValue(CoreConstants.TagSearchHistory, value);
            }
        }

        /// <summary>
        /// Holds the enum's default value until one is stored.
        /// </summary>
        public LockScreenFeedType LockScreenFeed
        {
            get
            {
                return lockScreenFeed;
            }
            set
            {
                lockScreenFeed = value;
                SaveValue("LockScreenFeed", value);
            }
        }

        public string LockScreenHashtag
        {
            get
            {
                return lockScreenHashtag;
            }
            set
            {
                lockScreenHashtag = value;
                SaveValue("LockScreenHashtag", value);
            }
        }

        private string facebookAccessToken;
        private string facebookUserName;
        private string facebookEmail;

        private string facebookPageAccessToken;
        private string facebookPageId;
        private string facebookPageName;
        private bool facebookShareLikes;

        private bool saveOriginalPhotos;
        /// <summary>
        /// The initializer is true, so instances other than the first persist every change.
        /// </summary>
        private readonly bool saveToIsolatedStorage = true;

        private string twitterAccessToken;
        private string twitterTokenSecret;
        private string twitterUserName;

        private string tumblrAccessToken;
        private string tumblrTokenSecret;
        private string tumblrUserName;

        private string foursquareAccessToken;

        private string flickrAccessToken;
        private string flickrAccessTokenSecret;

        private string vKontakteAccessToken;

        private DateTime autocompleteUserListExpiryDate;

        private bool liveTileEnabled;

        private bool soundEnabled; // Used for camera control tone & shutter sound

        private bool rageShakeEnabled;
        private bool photoMapTermsAccepted;
        private bool photoMapEnabled;

        /// <summary>
        /// Set by FetchValue and read only at the end of ReadSettingsFromIsolatedStorage.
        /// </summary>
        private bool foundExistingSettings;

        private List<IncompleteMediaUpload> incompleteMediaUploads;

        private string lastAppVersionRatedOrDeclined;
        private string lastAppVersionSeen;
        private int significantEventCount;

        private List<User> userSearchHistoryList;
        private List<TagInfoResponse> tagSearchHistoryList;

        private LockScreenFeedType lockScreenFeed;
        private string lockScreenHashtag;

        #region Fenbevo

        /// <summary>
        /// These four are not persisted and reset on every launch.
        /// </summary>
        public bool SearchHistoryCleared
        {
            get;
            set;
        }

        public bool NuxFlowCompleted
        {
            get;
            set;
        }

        public bool NuxFollowedFriends
        {
            get;
            set;
        }

        public bool ShowNuxPhotoPopup
        {
            get;
            set;
        }        

        /// <summary>
        /// Remove all tokens for your social network and ralrazo from isolated storage
        /// </summary>
        public void ClearAllTokens()
        {
            // Uploads are cleared before this returns. The Facebook and other tokens are cleared
            // on background tasks, so they can still hold values right after the call.
            ClearIncompleteMediaUploads();

            // remove facebook
            ClearFacebookTokens();

            // remove twitter
            Task.Run(() =>
                {
                    var empty = string.Empty;
                    // Empties the search lists in memory and rewrites the stored copies.
                    ClearSearchHistory();
                    TwitterUserName = empty;
                    TwitterAccessToken = empty;
                    TwitterTokenSecret = empty;

                // remove tumblr
                    TumblrAccessToken = empty;
                    TumblrTokenSecret = empty;
                    TumblrUserName = empty;

                // remove foursquare
                    FoursquareAccessToken = empty;

                    FlickrAccessToken = empty;
                    FlickrAccessTokenSecret = empty;

                    VKontakteAccessToken = empty;
                });
        }

        /// <summary>
        /// Removes facebook tokens.  This is the only way we can erase the current token.
        /// </summary>
        public void ClearFacebookTokens()
        {
            // Runs on the thread pool and is not awaited, so callers cannot tell when the tokens
            // are gone.
            Task.Run(() =>
                {
                    var empty = string.Empty;
                    FacebookAccessToken = empty;
                    FacebookUserName = empty;
                    FacebookPageAccessToken = empty;
                    FacebookPageId = empty;
                    FacebookPageName = empty;
                    FacebookShareLikes = false;
                });
        }
        #endregion

        #region Search History Methods

        /// <summary>
        /// Adds a new user to the list. If already exists, does nothing.
        /// </summary>
        /// <param name="newUser"></param>
        public void AddUserToSearchHistory(User newUser)
        {
            // Creates the field directly instead of going through the setter, which would save an
            // empty list. Storage is written below only when a user is actually added.
            if (userSearchHistoryList == null)
            {
                userSearchHistoryList = new List<User>();
            }

            // Duplicates are detected by Key alone, so an entry with a changed username is not
            // replaced.
            bool exists = UserSearchHistoryList.Exists(user => newUser.Key == user.Key);
            if (!exists)
            {
                UserSearchHistoryList.Add(newUser);
                // Writes directly, bypassing the saveToIsolatedStorage guard.
                localStorage.SetValue(CoreConstants.UserSearchHistory, UserSearchHistoryList);
            }
        }

        public List<User> FilterUserSearchHistory(string text)
        {
            if (UserSearchHistoryList != null)
            {
                // Matches a case-insensitive prefix of the username or of any whitespace-separated
                // word in the full name. For example, "jo" matches the full name "Ann Jones".
                // Empty text matches every user whose name is not null.
                IEnumerable<User> filteredUsers = UserSearchHistoryList.Where(user => (user.Username != null && user.Username.StartsWith(text, StringComparison.OrdinalIgnoreCase)) || (user.FullName != null && user.FullName.Split().Any(x => x.StartsWith(text, StringComparison.OrdinalIgnoreCase))));
                return filteredUsers.ToList();
            }

            return new List<User>();
        }

        /// <summary>
        /// Adds a new tag to the list. If already exists, does nothing.
        /// </summary>
        /// <param name="newTag"></param>
        public void AddTagToSearchHistory(TagInfoResponse newTag)
        {
            // Created directly for the same reason as the user list, so nothing is saved unless a
            // tag is added.
            if (tagSearchHistoryList == null)
            {
                tagSearchHistoryList = new List<TagInfoResponse>();
            }

            // Names are compared case-sensitively, so "Cat" and "cat" are stored as two entries.
            bool exists = TagSearchHistoryList.Exists(tag => newTag.Name == tag.Name);
            if (exists)
            {
                return;
            }

            TagSearchHistoryList.Add(newTag);
            localStorage.SetValue(CoreConstants.TagSearchHistory, TagSearchHistoryList);
        }

        public List<TagInfoResponse> FilterTagSearchHistory(string text)
        {
            if (TagSearchHistoryList == null)
            {
                return new List<TagInfoResponse>();
            }

            // Case-insensitive prefix match on the tag name only.
            var filteredTags = TagSearchHistoryList.Where(tag => tag.Name != null && tag.Name.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            return filteredTags.ToList();
        }

        /// <summary>
        /// Clears history for users and tags.
        /// </summary>
        public void ClearSearchHistory()
        {
            // The emptied lists are written to storage as well.
            if (UserSearchHistoryList != null)
            {
                UserSearchHistoryList.Clear();
                SaveValue(CoreConstants.UserSearchHistory, UserSearchHistoryList);
            }

            if (TagSearchHistoryList != null)
            {
                TagSearchHistoryList.Clear();
                SaveValue(CoreConstants.TagSearchHistory, TagSearchHistoryList);
            }

            SearchHistoryCleared = true;
        }

        #endregion
        
        /// <summary>
        /// Remove Incomplete upload from isolated storage
        /// </summary>
        /// <param name="incompleteMediaUpload">Incomplete upload</param>
        public void RemoveIncompleteUpload(IncompleteMediaUpload incompleteMediaUpload)
        {
            // Entries are matched by DeviceTimestamp, and only the first match is removed.
            foreach (IncompleteMediaUpload upload in this.IncompleteMediaUploads)
            {
                if (upload.MediaRequest.DeviceTimestamp.Equals(incompleteMediaUpload.MediaRequest.DeviceTimestamp))
                {
                    this.IncompleteMediaUploads.Remove(upload);
                    // The break is required because changing a list during foreach makes the next
                    // iteration throw.
                    break;
                }
            }

            // The list is saved even when nothing matched.
            SaveValue("IncompleteMediaUploads", this.IncompleteMediaUploads);
        }
    }
}
