using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Phone.Tasks;
using Ralrazo.NewCore;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// One user's profile: the user, the viewer's relationship to them and their photos, paged
    /// like the other feeds. The same view model edits the signed-in user's profile, password,
    /// privacy and picture.
    /// </summary>
    public class ProfileViewModel : UsernameViewModel
    {
        /// <summary>
        /// Edge of the square the photo chooser crops a new profile picture to, as on sign-up.
        /// </summary>
        private const int ProfilePictureSize = 615;

        private readonly IWebClientHelper clientHelper;
        private readonly bool multiThreaded;
        private readonly ICommand followCommand;
        private readonly ICommand unfollowCommand;
        private readonly ICommand followersCommand;
        private readonly ICommand followingCommand;
        private readonly ICommand approveCommand;
        private readonly ICommand ignoreCommand;

        private ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems;
        private IQuery<ItemListResponse> feedLoader;
        private bool photoQueryActive;
        private Action actionAfterMediaRefresh;
        private bool noPosts;

        private User user;
        private string username;
        private bool currentUser;
        private bool following;
        private bool notFollowing;
        private bool waitingFollow;
        private bool incomingRequest;

        /// <summary>
        /// Time of the last full refresh; MinValue until the first one, so CheckRefresh loads.
        /// </summary>
        private DateTime lastRefresh = DateTime.MinValue;

        private string website;
        private string biography;
        private int gender;
        private bool privateUserToggle;
        private bool isSaving;
        private int runningSaves;
        private bool saveFailed;

        public event EventHandler<ProfileLoadedEventArgs> ProfileLoadedEvent;
        public event EventHandler<PictureChangedEventArgs> PictureChanged;

        /// <summary>
        /// multiThreaded tells that this view model's model callbacks arrive on worker threads, so
        /// they may wait for a blocking model call; without it such calls go to a worker.
        /// </summary>
        public ProfileViewModel(IWebClientHelper clientHelper, IRalrazoModel apiModel, ILocalStorage localStorage, bool multiThreaded, IUiOperations uiOperations = null)
            : base(apiModel)
        {
            this.clientHelper = clientHelper;
            this.multiThreaded = multiThreaded;
            this.FeedItems = new ObservableCollection<FeedItemGroup<FeedItemViewModel>>();
            this.followCommand = new DelegateCommand(this.FollowAction);
            this.unfollowCommand = new DelegateCommand(this.UnfollowAction);
            this.followersCommand = new DelegateCommand(obj => this.ShowFollowersFollowing(FollowersFollowingViewModel.Followers));
            this.followingCommand = new DelegateCommand(obj => this.ShowFollowersFollowing(FollowersFollowingViewModel.Following));
            this.approveCommand = new DelegateCommand(obj => this.AnswerRequest(RelationshipAction.Approve));
            this.ignoreCommand = new DelegateCommand(obj => this.AnswerRequest(RelationshipAction.Ignore));
            this.RetryCommand = new DelegateCommand(obj => this.Refresh());
        }

        #region Profile

        public User User
        {
            get { return this.user; }
            private set
            {
                this.SetProperty(ref this.user, value, "User");
                this.OnPropertyChanged("UserId");
                this.OnPropertyChanged("HasPhotosOfYou");
                this.OnPropertyChanged("HasPhotoMaps");
            }
        }

        /// <summary>
        /// The user's key as an invariant string, the form the photo map page takes.
        /// </summary>
        public string UserId
        {
            get { return this.User != null ? this.User.Key.ToString(CultureInfo.InvariantCulture) : null; }
        }

        /// <summary>
        /// True when the profile shown is the signed-in user's own.
        /// </summary>
        public bool CurrentUser
        {
            get { return this.currentUser; }
            private set { this.SetProperty(ref this.currentUser, value, "CurrentUser"); }
        }

        public bool HasPhotosOfYou
        {
            get { return this.User != null && this.User.UserTagCount > 0; }
        }

        public bool HasPhotoMaps
        {
            get { return this.User != null && this.User.GeoMediaCount > 0; }
        }

        public bool Following
        {
            get { return this.following; }
            private set { this.SetProperty(ref this.following, value, "Following"); }
        }

        public bool NotFollowing
        {
            get { return this.notFollowing; }
            private set { this.SetProperty(ref this.notFollowing, value, "NotFollowing"); }
        }

        public bool WaitingFollow
        {
            get { return this.waitingFollow; }
            private set { this.SetProperty(ref this.waitingFollow, value, "WaitingFollow"); }
        }

        /// <summary>
        /// True while the user shown waits for the signed-in user to answer their request to follow.
        /// </summary>
        public bool IncomingRequest
        {
            get { return this.incomingRequest; }
            private set { this.SetProperty(ref this.incomingRequest, value, "IncomingRequest"); }
        }

        public ICommand ApproveCommand
        {
            get { return this.approveCommand; }
        }

        public ICommand IgnoreCommand
        {
            get { return this.ignoreCommand; }
        }

        public ICommand FollowCommand
        {
            get { return this.followCommand; }
        }

        public ICommand UnfollowCommand
        {
            get { return this.unfollowCommand; }
        }

        public ICommand FollowersCommand
        {
            get { return this.followersCommand; }
        }

        public ICommand FollowingCommand
        {
            get { return this.followingCommand; }
        }

        /// <summary>
        /// With a user the profile shows at once; with only a username it waits for the lookup.
        /// editProfile also fills the editable fields from the user. Nothing is loaded here:
        /// CheckRefresh or Refresh does that.
        /// </summary>
        public void Initialise(User user, string username = null, bool editProfile = false)
        {
            this.username = user != null ? user.Username : username;
            if (user != null)
            {
                this.SetUser(user);
            }

            if (editProfile && user != null)
            {
                this.FullName = user.FullName;
                this.UserName = user.Username;
                this.Email = user.Email;
                this.Phone = user.PhoneNumber;
                this.Website = user.ExternalUrl;
                this.Biography = user.Biography;
                this.Gender = this.InvertGenderId(user.Gender);
                this.PrivateUserToggle = user.Private;
            }
        }

        /// <summary>
        /// Takes the user from a user list, with the follow state that list already knows.
        /// </summary>
        public void Initialise(UserItemViewModel userItem)
        {
            this.Initialise(userItem.User);
            this.SetFollowingStatus(userItem.Following, userItem.WaitingFollow);
        }

        /// <summary>
        /// Reloads when nothing is loaded yet, when a picture, photo or follow change is newer than
        /// the last load, or when the refresh interval has passed; otherwise only reads the
        /// signed-in user's details and counts again and drops deleted photos.
        /// </summary>
        public void CheckRefresh()
        {
            if (this.lastRefresh == DateTime.MinValue
                || this.IsStampNewer("UploadProfilePhoto")
                || this.IsStampNewer("UploadPhoto")
                || this.IsStampNewer("FollowUnFollow")
                || DateTime.Now - CoreConstants.RefreshInterval > this.lastRefresh)
            {
                this.Refresh();
                return;
            }

            if (this.CurrentUser)
            {
                this.ExecuteModelAction<UserResponse>(
                    response => this.ApiModel.GetUserInfo(this.User.Key, response),
                    this.UserInfoLoaded,
                    null);
            }

            this.RemoveDeletedPhotos(this.FeedItems);
        }

        /// <summary>
        /// Reloads the user, the relationship and the first page of photos. A profile opened by
        /// username looks the user up first and loads the rest once it is known.
        /// </summary>
        public void Refresh()
        {
            this.lastRefresh = DateTime.Now;
            if (this.User == null)
            {
                if (string.IsNullOrEmpty(this.username))
                {
                    return;
                }

                // Not counted as a running operation: this lookup may answer twice.
                this.ExecuteModelAction<UserResponse>(
                    response => this.ApiModel.GetUserNameInfo(this.username, this, response),
                    this.UserInfoLoaded,
                    null,
                    true);
                return;
            }

            this.ExecuteModelAction<UserResponse>(
                response => this.ApiModel.GetUserInfo(this.User.Key, response),
                this.UserInfoLoaded,
                null);
            this.LoadRelationship();
            this.UpdateMedia();
        }

        private bool IsStampNewer(string key)
        {
            return RefreshTimeStamps.ContainsKey(key) && RefreshTimeStamps[key] > this.lastRefresh;
        }

        private void SetUser(User newUser)
        {
            User signedIn = this.ApiModel.GetCurrentUserInfo(false);
            this.User = newUser;
            this.CurrentUser = signedIn != null && signedIn.Key == newUser.Key;
        }

        /// <summary>
        /// The lookup by username may answer twice (cache, then server); only the first answer
        /// that brings the user starts the relationship and photo loads.
        /// </summary>
        private void UserInfoLoaded(UserResponse response)
        {
            if (response.UserDetails == null)
            {
                return;
            }

            bool firstLoad = this.User == null;
            this.SetUser(response.UserDetails);
            this.username = response.UserDetails.Username;
            if (this.ProfileLoadedEvent != null)
            {
                this.ProfileLoadedEvent(this, new ProfileLoadedEventArgs(response.UserDetails));
            }

            if (firstLoad)
            {
                this.LoadRelationship();
                this.UpdateMedia();
            }
        }

        private void LoadRelationship()
        {
            if (this.CurrentUser)
            {
                return;
            }

            this.ExecuteModelAction<Friendship>(
                response => this.ApiModel.GetRelationshipToUser(this.User.Key, this, response),
                friendship =>
                {
                    this.SetFollowingStatus(friendship.Following, friendship.OutgoingRequest);
                    this.IncomingRequest = friendship.IncomingRequest;
                },
                null);
        }

        /// <summary>
        /// A pending request wins over following, as in the user lists.
        /// </summary>
        private void SetFollowingStatus(bool isFollowing, bool requested)
        {
            this.Following = !requested && isFollowing;
            this.NotFollowing = !requested && !isFollowing;
            this.WaitingFollow = requested;
        }

        /// <summary>
        /// The button changes at once (a private account shows as requested) and the server's
        /// answer then sets the real state.
        /// </summary>
        private void FollowAction(object obj)
        {
            if (!this.UiOperations.NetworkAvailable)
            {
                this.UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
                return;
            }

            this.SetFollowingStatus(!this.User.Private, this.User.Private);
            RefreshTimeStamps["FollowUnFollow"] = DateTime.Now;
            this.ApiModel.SetRelationshipToUser(this.User.Key, RelationshipAction.Create, this.FollowUnfollowReturned);
        }

        private void UnfollowAction(object obj)
        {
            if (!this.UiOperations.NetworkAvailable)
            {
                this.UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
                return;
            }

            this.SetFollowingStatus(false, false);
            RefreshTimeStamps["FollowUnFollow"] = DateTime.Now;
            this.ApiModel.SetRelationshipToUser(this.User.Key, RelationshipAction.Destroy, this.FollowUnfollowReturned);
        }

        private void FollowUnfollowReturned(FriendshipResponse response, Exception e)
        {
            if (e != null || response == null || !response.IsValid || response.FriendshipStatus == null)
            {
                return;
            }

            this.SetFollowingStatus(response.FriendshipStatus.Following, response.FriendshipStatus.OutgoingRequest);
            if (response.FriendshipStatus.Following)
            {
                this.UiOperations.FollowUser(this.User);
            }
            else
            {
                this.UiOperations.UnfollowUser(this.User);
            }

            // The counts (and a private user's photos) follow the new relationship.
            this.Refresh();
        }

        /// <summary>
        /// Approves or ignores the user's request to follow the signed-in user; the answer's status
        /// then shows, and the counts follow.
        /// </summary>
        private void AnswerRequest(RelationshipAction action)
        {
            if (!this.UiOperations.NetworkAvailable)
            {
                this.UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
                return;
            }

            this.IncomingRequest = false;
            this.ApiModel.SetRelationshipToUser(this.User.Key, action, (response, e) =>
            {
                if (e != null || response == null || !response.IsValid || response.FriendshipStatus == null)
                {
                    return;
                }

                this.IncomingRequest = response.FriendshipStatus.IncomingRequest;
                this.Refresh();
            });
        }

        private void ShowFollowersFollowing(string followersFollowingType)
        {
            if (this.User == null)
            {
                return;
            }

            var parameters = new Dictionary<string, string>
            {
                { "userId", this.UserId },
                { "followersFollowingType", followersFollowingType },
                { "username", this.User.Username }
            };
            this.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri(RalrazoBaseUris.FollowersFollowingPage), parameters, this.User.Username + followersFollowingType);
        }

        #endregion

        #region Photos

        public ObservableCollection<FeedItemGroup<FeedItemViewModel>> FeedItems
        {
            get { return this.feedItems; }
            internal set { this.SetProperty(ref this.feedItems, value, "FeedItems"); }
        }

        public bool IsFeedLoading
        {
            get { return this.photoQueryActive; }
            set
            {
                if (value)
                {
                    this.FeedLoadingFailed = false;
                }

                this.SetProperty(ref this.photoQueryActive, value, "IsFeedLoading");
            }
        }

        public bool NoPosts
        {
            get { return this.noPosts; }
            set { this.SetProperty(ref this.noPosts, value, "NoPosts"); }
        }

        public bool AllFeedItemsLoaded { get; private set; }

        public void LoadNextFeedPage(bool force = false)
        {
            if (this.CheckForLoadNextFeedPage(force))
            {
                this.IsFeedLoading = true;
                this.UiOperations.FeedLoadingStarted(MainPageFeeds.Profile);
                this.feedLoader.Execute(this, this.PhotosReturnedNext, CacheAndCallbackBehaviour.CallWhenDifferent);
            }
        }

        /// <summary>
        /// force skips every check but the one for a loader, which exists once the user is known.
        /// </summary>
        private bool CheckForLoadNextFeedPage(bool force)
        {
            return this.feedLoader != null
                && (force || (!this.AllFeedItemsLoaded && !this.IsFeedLoading && !this.IsLoading
                    && (!this.FeedLoadingFailed || this.UiOperations.NetworkAvailable)));
        }

        /// <summary>
        /// Starts the user's photos from the first page with a new loader. Only one load runs at a
        /// time; a refresh asked for during a load runs when that load returns.
        /// </summary>
        private void UpdateMedia()
        {
            Action getMediaAction = () =>
            {
                if (this.feedLoader != null)
                {
                    this.feedLoader.Deactivate();
                }

                this.feedLoader = this.ApiModel.GetUserRecentMediaFeed(this.User.Key);
                this.UiOperations.FeedLoadingStarted(MainPageFeeds.Profile);
                this.feedLoader.Execute(this, this.PhotosReturned, CacheAndCallbackBehaviour.CallWhenDifferent);
            };

            if (!this.IsFeedLoading)
            {
                this.IsFeedLoading = true;
                this.UiOperations.InvokeActionOnUiThread(getMediaAction);
            }
            else
            {
                this.actionAfterMediaRefresh = getMediaAction;
            }
        }

        private void PhotosReturned(ItemListResponse response, Exception e)
        {
            this.PhotosReturnedAction(response, e, true);
        }

        private void PhotosReturnedNext(ItemListResponse response, Exception e)
        {
            this.PhotosReturnedAction(response, e, false);
        }

        /// <summary>
        /// The first page replaces the photos, later pages add to them. A response made stale by a
        /// queued refresh is dropped and the refresh runs instead.
        /// </summary>
        private void PhotosReturnedAction(ItemListResponse response, Exception e, bool clearFeed)
        {
            if (this.UiOperations == null)
            {
                return;
            }

            this.UiOperations.FeedLoadingFinished(MainPageFeeds.Profile);
            if (response != null && response.IsValid && this.actionAfterMediaRefresh == null)
            {
                this.FeedLoadingFailed = false;
                this.UiOperations.InvokeActionOnUiThread(() =>
                {
                    if (clearFeed)
                    {
                        this.FeedItems.Clear();
                    }

                    this.MapPhotos(response);
                    this.NoPosts = this.FeedItems.Count == 0;
                });
            }
            else if (e != null)
            {
                this.FeedLoadingFailed = true;
            }

            bool refreshStarted = false;
            while (this.actionAfterMediaRefresh != null)
            {
                Action actionToRun = this.actionAfterMediaRefresh;
                this.actionAfterMediaRefresh = null;
                refreshStarted = true;
                actionToRun();
            }

            // A queued refresh that has started keeps the flag set until its own response.
            if (!refreshStarted)
            {
                this.IsFeedLoading = false;
            }
        }

        /// <summary>
        /// One group per photo, keyed by media id; a photo that comes again replaces its group.
        /// </summary>
        private void MapPhotos(ItemListResponse response)
        {
            lock (this.FeedItems)
            {
                foreach (FeedItem item in response.Items)
                {
                    var photo = new FeedItemViewModel(this.ApiModel, item);
                    photo.PhotoDeleted += this.PhotoDeleted;
                    FeedItemGroup<FeedItemViewModel> existingGroup = this.FeedItems.FirstOrDefault(i =>
                    {
                        FeedItemViewModel existingItem = i.FirstOrDefault();
                        return existingItem != null && string.CompareOrdinal(item.Id, existingItem.MediaId) == 0;
                    });
                    if (existingGroup != null)
                    {
                        existingGroup.Clear();
                        existingGroup.Add(photo);
                    }
                    else
                    {
                        this.FeedItems.Add(new FeedItemGroup<FeedItemViewModel>(photo.MediaId) { photo });
                    }
                }

                this.AllFeedItemsLoaded = !response.MoreAvailable;
            }
        }

        private void PhotoDeleted(object sender, EventArgs e)
        {
            var deleted = sender as FeedItemViewModel;
            if (deleted == null)
            {
                return;
            }

            this.UiOperations.InvokeActionOnUiThread(() =>
            {
                foreach (FeedItemGroup<FeedItemViewModel> group in this.FeedItems.Where(g => g.Any(i => i.MediaId == deleted.MediaId)).ToList())
                {
                    this.FeedItems.Remove(group);
                }

                this.NoPosts = this.FeedItems.Count == 0;
            });
        }

        #endregion

        #region Edit profile

        public string Website
        {
            get { return this.website; }
            set { this.SetProperty(ref this.website, value, "Website"); }
        }

        public string Biography
        {
            get { return this.biography; }
            set { this.SetProperty(ref this.biography, value, "Biography"); }
        }

        /// <summary>
        /// The gender picker's index (see InvertGenderId), not the stored gender id.
        /// </summary>
        public int Gender
        {
            get { return this.gender; }
            set { this.SetProperty(ref this.gender, value, "Gender"); }
        }

        public bool PrivateUserToggle
        {
            get { return this.privateUserToggle; }
            set { this.SetProperty(ref this.privateUserToggle, value, "PrivateUserToggle"); }
        }

        public bool IsSaving
        {
            get { return this.isSaving; }
            set { this.SetProperty(ref this.isSaving, value, "IsSaving"); }
        }

        /// <summary>
        /// Stored gender id to picker index. The picker lists Not specified, Male, Female; the
        /// stored ids are 1 male, 2 female, 3 not specified, so 1 and 2 keep their number and any
        /// other id shows as Not specified.
        /// </summary>
        public int InvertGenderId(int gender)
        {
            return gender == 1 || gender == 2 ? gender : 0;
        }

        /// <summary>
        /// True when the fields can be saved; the first failing check shows its message.
        /// </summary>
        public bool CheckErrors()
        {
            return !(this.CheckUsernameError() || this.CheckEmailError() || this.CheckPhoneError() || this.CheckWebsiteError());
        }

        /// <summary>
        /// The website is optional; without a scheme it is read as http ("example.com").
        /// </summary>
        private bool CheckWebsiteError()
        {
            Uri uri;
            if (!string.IsNullOrEmpty(this.Website)
                && !Uri.TryCreate(this.Website.Contains("://") ? this.Website : "http://" + this.Website, UriKind.Absolute, out uri))
            {
                this.ShowMessageControl(MessageDisplayType.Error, DisplayMessages.UrlError);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the name, username, e-mail, phone, bio, website and gender.
        /// </summary>
        public void SaveProfileAction(object obj)
        {
            var profile = new CoreProfile
            {
                Username = this.UserName,
                FirstName = this.FullName,
                Email = this.Email,
                PhoneNumber = this.Phone,
                Biography = this.Biography,
                ExternalUrl = this.Website,
                Gender = this.Gender == 1 || this.Gender == 2 ? this.Gender : 3
            };

            this.SaveStarted();
            this.ExecuteModelAction<UserResponse>(
                response => this.ApiModel.UpdateProfile(profile, response),
                response => this.RefreshCurrentUser(() => this.SaveEnded(true)),
                (response, exception) =>
                {
                    this.SaveEnded(false);
                    if (exception == null && response != null && !string.IsNullOrEmpty(response.Message))
                    {
                        this.ShowMessageControl(MessageDisplayType.Error, response.Message, true);
                        return true;
                    }

                    return false;
                });
        }

        /// <summary>
        /// Checks the three fields as the change-password screen does, then sends them.
        /// </summary>
        public void ChangePassword(string currentPassword, string newPassword1, string newPassword2)
        {
            DisplayMessages? error = null;
            if (string.IsNullOrEmpty(currentPassword))
            {
                error = DisplayMessages.ChangePasswordOldPasswordMissing;
            }
            else if (currentPassword == newPassword1)
            {
                error = DisplayMessages.ChangePasswordNewPasswordMatchesOld;
            }
            else if (string.IsNullOrEmpty(newPassword1) || newPassword1.Length < 6)
            {
                error = DisplayMessages.ChangePasswordPasswordTooShort;
            }
            else if (newPassword1 != newPassword2)
            {
                error = DisplayMessages.ChangePasswordPasswordsDoNotMatch;
            }
            else if (!this.UiOperations.NetworkAvailable)
            {
                error = DisplayMessages.ChangePasswordNoNetwork;
            }

            // Like a field the page itself rejects, a rejected password is not sent and Done
            // comes back; a profile save started beside it still runs.
            if (error != null)
            {
                this.ShowMessageControl(MessageDisplayType.Error, error.Value);
                this.UiOperations.EnableAppBar();
                return;
            }

            this.SaveStarted();
            this.ExecuteModelAction<ResponseBase>(
                response => this.ApiModel.ChangePassword(this.clientHelper, currentPassword, newPassword1, newPassword2, response),
                response =>
                {
                    this.ShowMessageControl(MessageDisplayType.Message, DisplayMessages.ChangePasswordSuccess);
                    this.SaveEnded(true);
                },
                (response, exception) =>
                {
                    if (exception != null && !string.IsNullOrEmpty(exception.Message))
                    {
                        this.ShowMessageControl(MessageDisplayType.Error, exception.Message, true);
                    }
                    else if (response != null && !string.IsNullOrEmpty(response.Message))
                    {
                        this.ShowMessageControl(MessageDisplayType.Error, response.Message, true);
                    }
                    else
                    {
                        this.ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordFailed);
                    }

                    this.SaveEnded(false);
                    return true;
                });
        }

        /// <summary>
        /// Makes the account private or public as PrivateUserToggle says; a failure turns the
        /// toggle back.
        /// </summary>
        public void SetPrivacy()
        {
            bool makePrivate = this.PrivateUserToggle;
            this.ExecuteModelAction<UserResponse>(
                response =>
                {
                    if (makePrivate)
                    {
                        this.ApiModel.SetPrivate(response);
                    }
                    else
                    {
                        this.ApiModel.SetPublic(response);
                    }
                },
                response =>
                {
                    if (response.UserDetails != null)
                    {
                        this.User = response.UserDetails;
                    }
                },
                (response, exception) =>
                {
                    this.PrivateUserToggle = !makePrivate;
                    return false;
                });
        }

        /// <summary>
        /// The password change and the profile save may run together: the page is left when the
        /// last one ends and all succeeded, otherwise its Done button comes back.
        /// </summary>
        private void SaveStarted()
        {
            Interlocked.Increment(ref this.runningSaves);
            this.IsSaving = true;
        }

        private void SaveEnded(bool succeeded)
        {
            if (!succeeded)
            {
                this.saveFailed = true;
            }

            if (Interlocked.Decrement(ref this.runningSaves) > 0)
            {
                return;
            }

            this.IsSaving = false;
            if (this.saveFailed)
            {
                this.saveFailed = false;
                this.UiOperations.EnableAppBar();
            }
            else
            {
                this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
            }
        }

        /// <summary>
        /// Re-reads the signed-in user from the server, so the cached copy that other pages read
        /// matches a change, then runs next.
        /// </summary>
        private void RefreshCurrentUser(Action next)
        {
            Action read = () =>
            {
                User refreshed = this.ApiModel.GetCurrentUserInfo(true);
                if (refreshed != null)
                {
                    this.User = refreshed;
                }

                next();
            };

            if (this.multiThreaded)
            {
                read();
            }
            else
            {
                Task.Run(read);
            }
        }

        #endregion

        #region Profile picture

        public void TakePhotoAction()
        {
            var task = new CameraCaptureTask();
            task.Completed += this.PhotoTaskCompleted;
            task.Show();
        }

        public void ChoosePhotoAction()
        {
            // Equal pixel sizes make the chooser offer a square crop.
            var task = new PhotoChooserTask { PixelHeight = ProfilePictureSize, PixelWidth = ProfilePictureSize };
            task.Completed += this.PhotoTaskCompleted;
            task.Show();
        }

        /// <summary>
        /// Hands the picture's bytes to the page through PictureChanged; the page sends them back
        /// to UpdateProfilePicture.
        /// </summary>
        private void PhotoTaskCompleted(object sender, PhotoResult e)
        {
            if (e.TaskResult != TaskResult.OK || e.ChosenPhoto == null)
            {
                return;
            }

            byte[] picture;
            using (var copy = new MemoryStream())
            {
                e.ChosenPhoto.CopyTo(copy);
                picture = copy.ToArray();
            }

            if (this.PictureChanged != null)
            {
                this.PictureChanged(this, new PictureChangedEventArgs(picture));
            }
        }

        /// <summary>
        /// Uploads the new picture; no picture removes the current one.
        /// </summary>
        public void UpdateProfilePicture(Stream pictureStream)
        {
            if (pictureStream == null)
            {
                this.RemovePictureAction();
                return;
            }

            byte[] picture;
            using (var copy = new MemoryStream())
            {
                pictureStream.CopyTo(copy);
                picture = copy.ToArray();
            }

            this.ExecuteModelAction<UserResponse>(
                response => this.ApiModel.UpdateProfilePicture(picture, response),
                this.ProfilePictureChanged,
                (response, exception) =>
                {
                    this.ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ImageFailedError);
                    return true;
                });
        }

        public void RemovePictureAction()
        {
            this.ExecuteModelAction<UserResponse>(
                response => this.ApiModel.DeleteProfilePhoto(response),
                this.ProfilePictureChanged,
                null);
        }

        /// <summary>
        /// The stamp makes the home feed and the profile reload, so they show the new picture.
        /// </summary>
        private void ProfilePictureChanged(UserResponse response)
        {
            RefreshTimeStamps["UploadProfilePhoto"] = DateTime.Now;
            if (response.UserDetails != null)
            {
                this.User = response.UserDetails;
            }

            this.RefreshCurrentUser(() => this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack()));
        }

        #endregion

        /// <summary>
        /// Raised each time the user's details arrive from the server.
        /// </summary>
        public class ProfileLoadedEventArgs : EventArgs
        {
            public ProfileLoadedEventArgs(User user)
            {
                this.User = user;
            }

            public User User { get; private set; }
        }
    }
}
