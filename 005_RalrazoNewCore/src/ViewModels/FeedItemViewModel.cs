/*
 * Wraps one FeedItem for display. It exposes the item's fields as bindable properties, picks photo
 * and video URLs by width, keeps a short list of recent comments, and provides commands that
 * either navigate through UiOperations or call the IRalrazoModel API. The full constructor stores
 * the item and model, then calls Initialise, which creates the commands, subscribes to
 * Item.CommentsChanged and fills the derived content. Liking, tag removal and tag review change
 * Item right away and undo the change in the API callback if the call fails. PhotoDeleted,
 * CommentsChanged and UpdateUiEvent tell the owner about deletions, comment navigation and
 * tag-list changes.
 */
namespace Ralrazo.NewCore.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Contracts.Responses;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.Logging;
    using Ralrazo.NewCore.Navigation;

    public class FeedItemViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Holds pairs of commenter user name and comment content. It starts empty so
        /// RecentComments is never null before SetComments runs, and SetComments replaces the whole
        /// collection rather than editing it.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, object>> comments = new ObservableCollection<KeyValuePair<string, object>>();
        private readonly IRalrazoModel apiModel;
        private bool showComments;

        // Events
        public event EventHandler CommentsChanged;
        /// <summary>
        /// Raised only after the server confirms a deletion started by DeletePhotoAction.
        /// </summary>
        public event EventHandler PhotoDeleted;
        /// <summary>
        /// Raised by UpdateUi, which RemoveTagAction and a failed RemoveTagResponse call after
        /// changing the tag list.
        /// </summary>
        public event EventHandler UpdateUiEvent;

        /// <summary>
        /// Selects the timestamp scale that Age uses for TakenAt.
        /// </summary>
        public bool IsDirectShare;

        private bool isNavigating;

        // bool value indicating whether the user is tagged in the photo or not
        private bool isSelfTagged;

        /// <summary>
        /// Keeps the tag taken out by RemoveTagAction so RemoveTagResponse can add it back if the
        /// server refuses. It is cleared after every response.
        /// </summary>
        private UserTagItemResponse taggedRemoved;

        #endregion

        /// <summary>
        /// Leaves Item, the model and every command null, because Initialise is not called here.
        /// </summary>
        public FeedItemViewModel()
        {
        }

        /// <summary>
        /// Item and apiModel must be assigned before Initialise, because UpdateContent and
        /// SetComments read Item and build CommentViewModels with the model. SetComments later sets
        /// ShowComments again from the comments it finds.
        /// </summary>
        public FeedItemViewModel(IRalrazoModel apiModel, FeedItem item, bool isDirectShare = false)
        {
            Item = item;
            ShowComments = false;
            IsDirectShare = isDirectShare;
            this.apiModel = apiModel;
            Initialise();
        }

        #region Commands

        /// <summary>
        /// Command allowing to navigte to the hashtag items.
        /// </summary>
        public ICommand HashtagCommand { get; private set; }

        /// <summary>
        /// Command allowing to navigte to the user's profile.
        /// </summary>
        public ICommand UserNameCommand { get; private set; }

        /// <summary>
        /// Command allowing to navigte to the comments.
        /// </summary>
        public ICommand CommentsCommand { get; private set; }

        /// <summary>
        /// Command allowing to navigte to the likers of the media.
        /// </summary>
        public ICommand LikersLinkCommand { get; private set; }

        /// <summary>
        /// Command allowing to delete the photo.
        /// </summary>
        public ICommand DeletePhotoCommand { get; private set; }

        /// <summary>
        /// Command allowing toggling of the user like.
        /// </summary>
        public ICommand LikeToggleCommand { get; private set; }

        /// <summary>
        /// Command allowing viewing tagged users of the photo.
        /// </summary>
        public ICommand TaggedUserPressedCommand { get; private set; }

        /// <summary>
        /// Command allowing to share a Media.
        /// </summary>
        public ICommand ShareMediaCommand { get; private set; }

        /// <summary>
        /// Command allowing refresh of the feed.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Command allowing reporting of an inappropriate photo.
        /// </summary>
        public ICommand ReportInappropriateCommand { get; private set; }

        /// <summary>
        /// Command allowing sharing of a photo.
        /// </summary>
        public ICommand ShareCommand { get; private set; }
            
        /// <summary>
        /// Command allowing copying of a photo url.
        /// </summary>
        public ICommand CopyUrlCommand { get; private set; }

        /// <summary>
        /// Command allowing removing of self tag.
        /// </summary>
        public ICommand RemoveTagCommand { get; private set; }

        /// <summary>
        /// Command allowing to perform actions on user's photos
        /// </summary>
        public ICommand PhotoOptionsCommand { get; private set; }

        /// <summary>
        /// Command allowing to tag people in the feed item when logged user is the owner of it
        /// </summary>
        public ICommand TagPeopleCommand { get; private set; }
        
        /// <summary>
        /// Command allowing to navigate to the photo page of the feed item
        /// </summary>
        public ICommand PhotoCommand { get; private set; }

        #endregion

        #region Properties

        public string OwnerProfilePhoto
        {
            get
            {
                // Returns null when the item has no user, so bindings show nothing instead of
                // failing.
                if (Item.User != null)
                {
                    return Item.User.ProfilePicture;
                }

                return null;
            }
        }

        public string PhotoLocationName
        {
            get
            {
                if (Item.Location != null)
                {
                    return Item.Location.Name;
                }

                return null;
            }
        }

        public Location PhotoLocation
        {
            get
            {
                return Item.Location;
            }
        }

        public string OwnerUserName
        {
            get
            {
                if (Item.User != null)
                {
                    return Item.User.Username;
                }

                return null;
            }
        }

        /// <summary>
        /// The ID of the owner of the media
        /// </summary>
        public string OwnerUserId
        {
            get
            {
                if (Item.User != null)
                {
                    // Formats the numeric key with the invariant culture, so the string is the
                    // same whatever the current culture is.
                    return Item.User.Key.ToString(CultureInfo.InvariantCulture);
                }

                return null;
            }
        }

        public TimeSpan Age
        {
            get
            {
                // On direct share the object has another timestamp
                if (IsDirectShare)
                {
                    // DateTime.MinValue means no server time is known. In that case the age falls
                    // back to the device's UtcNow, without the ToLocalTime conversion.
                    if (!SessionInfo.ServerTime.Equals(DateTime.MinValue))
                    {
                        // For direct shares TakenAt is divided by 1,000,000 before conversion. For
                        // example, 1,400,000,000,000,000 becomes 1,400,000,000, and only the
                        // integer part is passed on.
                        return SessionInfo.ServerTime - UnixDateTimeConverter.ToDateTime((long)(Item.TakenAt / 1000000)).ToLocalTime();
                    }

                    return DateTime.UtcNow - UnixDateTimeConverter.ToDateTime((long)(Item.TakenAt / 1000000));
                }

                if (!SessionInfo.ServerTime.Equals(DateTime.MinValue))
                {
                    // Outside direct shares TakenAt is passed to the converter unscaled.
                    return SessionInfo.ServerTime - UnixDateTimeConverter.ToDateTime((long)Item.TakenAt).ToLocalTime();
                }

                return DateTime.UtcNow - UnixDateTimeConverter.ToDateTime((long)Item.TakenAt);
            }
        }

        /// <summary>
        /// Gets the Like Count
        /// </summary>
        public int LikeCount
        {
            get
            {
                return Item.LikeCount;
            }

            // Writes through to Item, so the change outlives this view model. It is also called
            // from the background task and API callbacks in LikeToggleAction.
            private set
            {
                Item.LikeCount = value;
                OnPropertyChanged("LikeCount");
            }
        }

        /// <summary>
        /// Set by UpdateContent from images 612 pixels wide or wider.
        /// </summary>
        public string LargePhoto { get; private set; }

        public string MediumPhoto { get; private set; }

        public string SmallPhoto { get; set; }

        public string LargeVideo { get; private set; }

        public string SmallVideo { get; set; }

        /// <summary>
        /// True only when Likes is non-null and has at least one entry.
        /// </summary>
        public bool ShowLikes
        {
            get
            {
                if (Likes != null && Likes.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public List<User> Likes
        {
            get
            {
                return Item.Likes;
            }
        }

        /// <summary>
        /// Reads the item's own count, which can differ from the number of entries in
        /// Item.Comments.
        /// </summary>
        public int TotalCommentCount
        {
            get
            {
                return Item.CommentCount;
            }
        }

        public bool ShowOwnerComment
        {
            get
            {
                return !string.IsNullOrWhiteSpace(OwnerComment);
            }
        }

        public string OwnerComment
        {
            get
            {
                if (Item.Caption != null)
                {
                    return Item.Caption.Text;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Matches SetComments, which shows only three comments when there are more than five. For
        /// example, 6 gives true and 5 gives false.
        /// </summary>
        public bool ShowCommentCount
        {
            get
            {
                return Item.CommentCount > 5;
            }
        }

        public bool ShowComments
        {
            get
            {
                return this.showComments;
            }
            set
            {
                SetProperty(ref this.showComments, value, "ShowComments");
            }
        }

        /// <summary>
        /// Bool stating if camera roll item is posted by current user.
        /// </summary>
        public bool PostedByCurrentUser
        {
            get
            {
                // Compares user names, not keys. Unlike the owner properties above, it reads
                // Item.User without a null check.
                return Item.User.Username == apiModel.GetCurrentUserInfo().Username;
            }
        }

        /// <summary>
        /// Bool stating whether the owner of the photo is private or not
        /// </summary>
        public bool OwnerIsPrivate
        {
            get
            {
                return Item.User.Private;
            }
        }

        public bool IsNavigating
        {
            get
            {
                return this.isNavigating;
            }

            set
            {
                SetProperty(ref this.isNavigating, value, "IsNavigating");
            }
        }

        /// <summary>
        /// Gets a bool indicating whether the logged user is tagged in the current feed item
        /// </summary>
        public bool IsSelfTagged
        {
            get
            {
                // False when there are no tags, which also avoids reading In on a null UserTags.
                if (Item.UserTags == null || Item.UserTags.In.Count == 0)
                {
                    return false;
                }
               
                long currentUser = apiModel.GetCurrentUserInfo().Key;
                // Recomputed from Item.UserTags.In on every read, so a value given to the setter
                // lasts only for its change notification. RemoveTagAction and RemoveTagResponse
                // change the tag list first, so the recomputed value agrees with what they set.
                this.isSelfTagged = Item.UserTags.In.Any(tag => tag.User.Key == currentUser);
                return this.isSelfTagged;
            }

            set
            {
               // Used by the tag removal code mainly to raise the IsSelfTagged notification.
               SetProperty(ref this.isSelfTagged, value, "IsSelfTagged");
            }
        }

        /// <summary>
        /// Returns a list of all comments for a given photo
        /// </summary>
        public List<Caption> Comments
        {
            get
            {
                // A new empty list is returned on each read when Item.Comments is null, so
                // anything added to that list is not kept.
                return Item.Comments ?? new List<Caption>();
            }
        }

        /// <summary>
        /// Returns a bool indicating whether the user likes the photo or not
        /// </summary>
        public bool Liked
        {
            get
            {
                return Item.HasLiked;
            }

            private set
            {
                Item.HasLiked = value;
                OnPropertyChanged("Liked");
            }
        }

        /// <summary>
        /// Returns the photo's ID as a string
        /// </summary>
        public string MediaId
        {
            get
            {
                return Item.Id;
            }
        }

        /// <summary>
        /// Returns the media type
        /// </summary>
        public int MediaType 
        {
            get
            {
                return Item.MediaType;
            }
        }

        /// <summary>
        /// Gets a IEnumerable object of KeyValuePairs which contains the User Name and the content of the comment
        /// </summary>
        public ObservableCollection<KeyValuePair<String, object>> RecentComments
        {
            get
            {
                return this.comments;
            }

            // Replacing the instance raises RecentComments, so bindings switch to the new
            // collection as a whole.
            private set
            {
                SetProperty(ref this.comments, value, "RecentComments");
            }
        }

        public UserTags UserTags
        {
            get
            {
                return Item.UserTags;
            }
        }

        public FeedItem Item { get; private set; }

        public bool UpdateUiHandlerAdded { get; set; }

        #endregion

        /// <summary>
        /// Every command is created before UpdateContent runs.
        /// </summary>
        private void Initialise()
        {
            UserNameCommand = new DelegateCommand(UserNameAction);
            HashtagCommand = new DelegateCommand(HashtagAction);
            LikersLinkCommand = new DelegateCommand(LikersLinkSelectedAction);
            LikeToggleCommand = new DelegateCommand(LikeToggleAction);
            TaggedUserPressedCommand = new DelegateCommand(UserTagPressedAction);
            this.PhotoCommand = new DelegateCommand(this.NavigateToPhotoAction);
            this.RefreshCommand = new DelegateCommand(this.Refresh);
            this.ReportInappropriateCommand = new DelegateCommand(this.ReportInappropriateAction);
            this.ShareCommand = new DelegateCommand(this.ShareAction);
            this.CopyUrlCommand = new DelegateCommand(this.CopyUrlAction);
            this.RemoveTagCommand = new DelegateCommand(this.RemoveTagAction);
            this.CommentsCommand = new DelegateCommand(this.CommentsAction);
            this.DeletePhotoCommand = new DelegateCommand(this.DeletePhotoAction);
            this.PhotoOptionsCommand = new DelegateCommand(PhotoOptionsAction);
            this.TagPeopleCommand = new DelegateCommand(TagPeopleAction);
            this.ShareMediaCommand = new DelegateCommand(this.ShareMediaAction);
            // Rebuilds the recent comments whenever the item reports a change. The lambda captures
            // this, so the item keeps this view model reachable for as long as the item lives.
            Item.CommentsChanged += (sender, args) => SetComments();
            UpdateContent();
        }

        private void ShareMediaAction(object obj)
        {
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/ShareMediaPage.xaml"), this.Item, null);
        }

        private void TagPeopleAction(object obj)
        {
            // The tag page needs a file name alongside the item; any other parameter type does
            // nothing.
            var fileName = obj as string;
            if (fileName == null)
            {
                return;
            }

            var parameters = new FeedItemWithFileName { FeedItem = Item, FileName = fileName };
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/TagPeoplePage.xaml"), parameters, null);
        }

        private void PhotoOptionsAction(object obj)
        {
            // A parameter that is not an IFeedItemPresenter is passed on as null.
            UiOperations.ShowPhotoOfYouOptions(obj as IFeedItemPresenter, this);
        }

        /// <summary>
        /// Method allowing to navigate to a user's profile page from a photo's tagged user list
        /// </summary>
        /// <param name="obj">object containing the user's username</param>
        private void UserTagPressedAction(object obj)
        {
            if (obj is string)
            {
                // The same user name string is used as both the navigation parameter and the third
                // argument.
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), (string)obj, (string)obj);
            }
        }

        /// <summary>
        /// Sets PhotoOfYou before the request and flips it back if the request fails, so the UI
        /// reflects the choice without waiting.
        /// </summary>
        public void SetUserTagReview(bool approve)
        {
            Item.PhotoOfYou = approve;
            ExecuteModelAction<ResponseBase>(
                response => this.apiModel.SetUserTagReview(approve, this.MediaId, response), 
                result => Logger.Info("Successfully Updated"),
                (result, exception) =>
                {
                    // The failure handler checks the result itself, treating a null or invalid
                    // response the same as an exception.
                    if (exception != null || result == null || !result.IsValid)
                    {
                        Logger.Error(exception != null ? exception.Message : "Error on setting tag review");
                        Item.PhotoOfYou = !approve;
                    }

                    return true;
                });
        }
        
        /// <summary>
        /// Method updating the enclosed photo 
        /// </summary>
        private void UpdateContent()
        {
            // Sorts image URLs into three width buckets: 612 and wider is large, 306 to 611 is
            // medium, and narrower is small. If two images fall in one bucket, the later one wins.
            // For example, widths 150, 306 and 640 fill small, medium and large in that order.
            if (Item.Images != null && Item.Images.Count > 0)
            {
                foreach (var im in Item.Images)
                {
                    if (im.Width >= 612)
                    {
                        LargePhoto = im.ImageUrl;
                    }
                    else if (im.Width >= 306)
                    {
                        MediumPhoto = im.ImageUrl;
                    }
                    else
                    {
                        SmallPhoto = im.ImageUrl;
                    }
                }
            }

            // Videos 640 pixels wide or wider go to LargeVideo and the rest to SmallVideo. A
            // bucket with no matching entry keeps whatever value it had before, including on
            // Refresh.
            if (Item.Videos != null && Item.Videos.Count > 0)
            {
                foreach (var im in Item.Videos)
                {
                    if (im.Width >= 640)
                    {
                        LargeVideo = im.VideoUrl;
                    }
                    else 
                    {
                        SmallVideo = im.VideoUrl;
                    }
                }
            }

            // Comments are rebuilt last, after the media URLs are set.
            SetComments();
        }

        /// <summary>
        /// Executes navigation when a user name from a user's feed is pressed
        /// </summary>
        /// <param name="obj">either a user name as a string, or a full user object, or a photo owner object</param>
        private void UserNameAction(object obj)
        {
            // Checks a User object first, then a plain user name, and falls back to the item's
            // owner for any other parameter, including null.
            if (obj is User)
            {
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), obj, ((User)obj).Username);
                return;
            }

            if (obj is string)
            {
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), obj, (string)obj);
                return;
            }

            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), Item.User, Item.User.Username);
        }

        /// <summary>
        /// Executed on hashtag press
        /// </summary>
        /// <param name="obj">hashtag as an object</param>
        private void HashtagAction(object obj)
        {
            // A parameter that is not a string is passed as the navigation object with a null
            // third argument.
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/tagsearchresultspage.xaml"), obj, obj as string);
        }

        /// <summary>
        /// Executed on LikersLink pressed
        /// </summary>
        /// <param name="obj">object</param>
        private void LikersLinkSelectedAction(object obj)
        {
            // The likers page receives only the media id, not the item.
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/likerspage.xaml"), Item.Id);
        }

        /// <summary>
        /// Action handler to delete a photo.
        /// </summary>
        /// <param name="obj">Photo object to be deleted</param>
        private void DeletePhotoAction(object obj)
        {
            bool deleteConfirm = false;
            // Confirmation is asked only when the network is available. Otherwise an error message
            // is shown and nothing is deleted.
            if (UiOperations.NetworkAvailable)
            {
                deleteConfirm = UiOperations.ShowDeleteMessage();
            }
            else
            {
                UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
            }

            if (deleteConfirm)
            {
                // The view model is added to DeletedPhotos before the request, so it is tracked as
                // deleted while the call is in flight. It is removed again only on failure and
                // stays on success.
                IncrementRunningOperationCount();
                DeletedPhotos.Add(this);
                this.apiModel.DeletePhoto(MediaId, (state, e) =>
                    {
                        // The running-operation count is decremented first in the callback, so it
                        // is balanced on both success and failure.
                        DecrementRunningOperationCount();
                        if (e != null || state == null || !state.IsValid || !state.Deleted)
                        {
                            // NOTE: Consciously NOT reporting this error, I don't care if it failed
                            Logger.Error("Server error not handled");
                            DeletedPhotos.Remove(this);
                            return;
                        }

                        if (PhotoDeleted != null)
                        {
                            PhotoDeleted(this, EventArgs.Empty);
                        }
                    });
            }
        }

        /// <summary>
        /// Action handler for Like toggling that takes a boolean, false for UnLike
        /// </summary>
        /// <param name="obj">boolean object</param>
        private void LikeToggleAction(object obj)
        {
            // Ignore toggles that do not change the current like state
            if (!(obj is KeyValuePair<bool, bool>) || ((KeyValuePair<bool, bool>)obj).Key == Liked)
            {
                return;
            }

            // Liked is set on the calling thread before the background task starts, so a second
            // identical toggle is ignored at once. Liked is read again inside the task to choose
            // between liking and unliking.
            Liked = ((KeyValuePair<bool, bool>)obj).Key;

            // Do this on a background thread, the Linq operation below is too intensive for the UI thread
            Task.Run(() =>
            {
                User likingUser = this.apiModel.GetCurrentUserInfo();
                if (Likes != null)
                {
                    // Optimistically update the view so the user does not notice latancy issues
                    IEnumerable<User> usersInList = Likes.Where(liker => liker.Username == likingUser.Username);
                    // Null when no liker has the current user's name. In that case the like branch
                    // inserts the user at position 0 and the unlike branch removes nothing.
                    User userToRemove = usersInList.FirstOrDefault();
                    
                    if (Liked)
                    {
                        if (!Likes.Contains(userToRemove))
                        {
                            Likes.Insert(0, likingUser);
                        }
                        
                        // Example: LikeCount 10 becomes 11. If the server fails, it goes back to
                        // 10, the user is removed from Likes and Liked returns to false.
                        LikeCount++;
                        OnPropertyChanged("Likes");
                        this.apiModel.SetLikesForMedia(Item.Id, ((KeyValuePair<bool, bool>)obj).Value, (status, e) =>
                        {
                            if (e != null || status == null || !status.IsValid)
                            {
                                Logger.Error("Server error not handled");
                                LikeCount--;
                                Likes.Remove(likingUser);
                                OnPropertyChanged("Likes");
                                Liked = false;
                            }
                        });
                    }
                    else
                    {
                        // Removes the existing entry that matches by user name. On failure, the
                        // likingUser object is added back at the end of the list rather than at
                        // its old position.
                        if (Likes.Contains(userToRemove))
                        {
                            Likes.Remove(userToRemove);
                        }

                        LikeCount--;
                        OnPropertyChanged("Likes");
                        this.apiModel.DeleteLikesForMedia(Item.Id, (status, e) =>
                        {
                            if (e != null || status == null || !status.IsValid)
                            {
                                Logger.Error("Server error not handled");
                                LikeCount++;
                                Likes.Add(likingUser);
                                OnPropertyChanged("Likes");
                                Liked = true;
                            }
                        });
                    }
                }
                else
                {
                    // Optimistically update the view so the user does not notice latancy issues
                    if (Liked)
                    {
                        // Without a Likes list only the count changes. The like path uses
                        // ExecuteModelAction, whose error handler undoes the count and the Liked
                        // state.
                        LikeCount++;
                        OnPropertyChanged("Likes");
                        ExecuteModelAction<ResponseBase>(
                            response => this.apiModel.SetLikesForMedia(Item.Id, ((KeyValuePair<bool, bool>)obj).Value, response),
                            status =>
                                {
                                },
                            (status, e) =>
                                {
                                    Logger.Error("Server error not handled");
                                    LikeCount--;
                                    OnPropertyChanged("Likes");
                                    Liked = false;
                                    return true;
                                },
                            false);
                    }
                    else
                    {
                        LikeCount--;
                        OnPropertyChanged("Likes");
                        // The unlike path calls the model directly and checks the status itself,
                        // undoing the decrement on failure.
                        this.apiModel.DeleteLikesForMedia(
                            Item.Id, (status, e) =>
                                {
                                    if (e != null || status == null || !status.IsValid)
                                    {
                                        Logger.Error("Server error not handled");
                                        LikeCount++;
                                        OnPropertyChanged("Likes");
                                        Liked = true;
                                    }
                                });
                    }
                }
            });
        }

        /// <summary>
        /// Reloads the enclosed feed item.
        /// </summary>
        /// <param name="callback">Callback to be invoked with the new feed item. Will be null if the media does not exist any more</param>
        public async void ReloadItem(Action<FeedItem> callback)
        {
            // Nothing is requested without a callback. Item itself is never replaced; the caller
            // decides what to do with the fresh item.
            if (callback != null)
            {
                await Task.Run(() =>
                {
                    this.apiModel.GetMediaByMediaId(
                        Item.Id,
                        (feedItem, ex) => UiOperations.InvokeActionOnUiThread(
                            () =>
                            {
                                // The callback always runs on the UI thread. It receives the first
                                // returned item, or null when there is an exception, an invalid
                                // response or zero results.
                                if (ex == null && feedItem != null && feedItem.IsValid && feedItem.ResultCount > 0)
                                {
                                    callback(feedItem.Items[0]);
                                    return;
                                }

                                // NOTE: Consciously NOT reporting this error, I don't care
                                Logger.Error("Server error not handled");

                                callback(null);
                            }));
                });
            }
        }

        private void CommentsAction(object obj)
        {
            if (CommentsChanged != null)
            {
                // CommentsChanged is raised before navigation, whatever the parameter is.
                CommentsChanged(this, EventArgs.Empty);
            }

            // A dictionary parameter only selects this form. Its contents are ignored, and a new
            // dictionary carrying the item and the source "button" is sent instead.
            if (obj is Dictionary<string, object>)
            {
                var dictionary = new Dictionary<string, object>()
                {
                    { "item", Item },
                    { "src", "button" }
                };

                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/commentspage.xaml"), dictionary, null);
                return;
            }

            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/commentspage.xaml"), Item);
        }

        public void SetComments()
        {
            // Counts the comments plus, in most cases, the caption. This total chooses how many
            // recent comments to show.
            var commentCount = Item.Comments != null ? Item.Comments.Count() : 0;

            // When there is no caption and the first comment is by the owner (an ordinal,
            // case-sensitive name match), that comment becomes the caption and is removed from
            // Comments. It still counts in commentCount. When a caption is present, or there are
            // no comments, the caption is added to the count instead.
            if (string.IsNullOrEmpty(OwnerComment) && Item.Comments != null && Item.Comments.Any())
            {
                if (Item.Comments[0].User.Username.Equals(Item.User.Username))
                {
                    Item.Caption = Item.Comments[0];
                    Item.Comments.RemoveAt(0);
                }
            }
            else
            {
                commentCount++;
            }

            // More than five in total shows only three. Otherwise everything counted is shown,
            // limited by how many comments actually exist.
            var count = commentCount > 5
                            ? 3
                            : commentCount;

            var tempComments = new List<CommentViewModel>();

            if (Item.Comments != null && Item.Comments.Count > 0)
            {
                // Walks from the newest end backwards and inserts at the front, so the last count
                // comments keep their original order. For example, 8 comments plus a caption gives
                // 9 and then 3, so comments 5, 6 and 7 are shown. 4 comments plus a caption gives
                // 5, and the loop stops after all 4.
                for (int i = 0, j = Item.Comments.Count() - 1; j >= 0 && i < count; i++, j--)
                {
                    tempComments.Insert(0, new CommentViewModel(Item.Comments[j], this.apiModel));
                }
            }

            //// Add the new comments
            var internalComments = new ObservableCollection<KeyValuePair<string, object>>();

            foreach (var comment in tempComments)
            {
                internalComments.Add(new KeyValuePair<string, object>(comment.UserName, comment.Comment));
            }

            // The collection is replaced rather than edited. Notifications follow for the count
            // and caption properties, because the caption may have just changed.
            ShowComments = internalComments.Count > 0;
            RecentComments = internalComments;
            OnPropertyChanged("ShowCommentCount");
            OnPropertyChanged("TotalCommentCount");
            OnPropertyChanged("OwnerComment");
            OnPropertyChanged("ShowOwnerComment");
        }

        private void Refresh(object obj)
        {
            // Runs the full URL and comment rebuild again. A promoted caption is not promoted
            // twice, because the caption is no longer empty.
            this.UpdateContent();
        }

        private void ReportInappropriateAction(object obj)
        {
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/reportinappropriatepage.xaml"), this.Item);
        }

        private void ShareAction(object obj)
        {
            // Shares the large photo of the view model passed as the parameter, not necessarily
            // this one.
            var feedItemViewModel = obj as FeedItemViewModel;
            if (feedItemViewModel == null)
            {
                return;
            }

            // LargePhoto must hold an absolute URI string, because new Uri throws on null or
            // relative input.
            var shareLargePhotoUri = new Uri(feedItemViewModel.LargePhoto);
            UiOperations.InvokeSharePhoto(shareLargePhotoUri);
        }

        private void CopyUrlAction(object obj)
        {
            apiModel.GetPermalinkUrl(
                Item.Id,
                (response, exception) =>
                {
                    // Post back to the UI Thread
                    if (exception != null || response == null || !response.IsValid)
                    {
                        // The callback may arrive off the UI thread, so both the error message and
                        // the clipboard copy are sent back to it.
                        UiOperations.InvokeActionOnUiThread(() => ShowMessageControl(MessageDisplayType.Error, UiOperations.GetMessageText(DisplayMessages.SorryError)));
                        return;
                    }

                    // Captured into a local before marshalling, so the UI action does not hold on
                    // to the response.
                    string permalinkUrl = response.Permalink;
                    UiOperations.InvokeActionOnUiThread(
                        () =>
                            {
                                UiOperations.CopyToClipboard(permalinkUrl);
                                ShowMessageControl(MessageDisplayType.Success, UiOperations.GetMessageText(DisplayMessages.PhotoLinkCopiedToClipboard));
                            });
                });
        }

        private void RemoveTagAction(object obj)
        {
            // Nothing changes unless the user confirms.
            bool show = UiOperations.ShowRemoveTagMessage();
            if (!show)
            {
                return;
            }

            User currentUser = apiModel.GetCurrentUserInfo();
            // Only the first tag for the current user is removed. The break also stops the foreach
            // before it can continue over the list it just changed.
            foreach (var tag in Item.UserTags.In.Where(tag => tag.User.Key == currentUser.Key))
            {
                // Backup the tag
                taggedRemoved = tag;
                Item.UserTags.In.Remove(tag);
                UpdateUi();
                break;
            }

            // The local change and the notification come before the server call, so the tag
            // disappears at once.
            IsSelfTagged = false;
            this.apiModel.RemoveUserTag(Item.Id, RemoveTagResponse);
        }

        private void RemoveTagResponse(ResponseBase response, Exception e)
        {
            // On failure (an exception or a refusal), show an error and restore the tag
            if (e != null || response == null || !response.IsValid)
            {
                // On failure the saved tag is added back, IsSelfTagged is raised again and
                // UpdateUi refreshes the display.
                Logger.Error("An error occured while removing tag: " + (e != null ? e.Message : "refused"));
                UiOperations.ShowGenericError();
                Item.UserTags.In.Add(taggedRemoved);
                IsSelfTagged = true;
                UpdateUi();
            }

            // Cleared on both outcomes, so a later removal starts with no saved tag.
            taggedRemoved = null;
        }

        private void NavigateToPhotoAction(object obj)
        {
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/photopage.xaml"), this.Item);
        }

        /// <summary>
        /// Override the object name.
        /// </summary>
        /// <returns>object name string</returns>
        public override string ToString()
        {
            // Reads Item.User without a null check. Item.Videos is appended through the
            // collection's own ToString.
            return "FeedItemViewModel: Username: "
                    + Item.User.Username +
                    " MediaType: " + Item.GetFeedItemType() +
                    " LikeCount: " + LikeCount +
                    " Videos: " + Item.Videos;
        }

        /// <summary>
        /// Raises UpdateUiEvent only when at least one handler is attached.
        /// </summary>
        public void UpdateUi()
        {
            if (UpdateUiEvent != null)
            {
                UpdateUiEvent(this, new EventArgs());
            }
        }
    }
}
