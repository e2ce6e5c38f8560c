/*
 * Wraps a User for display in lists, with four thumbnail slots and three follow-state flags,
 * Following, NotFollowing and WaitingFollow; SetFollowingStatus, SetFollowing and SetNotFollowing
 * each leave exactly one of these true. The follow and unfollow commands first set the expected
 * state on the UI thread and then ask the model to change the relationship. FollowUnfollowReturned
 * then applies the state the server reports and tells UiOperations about the follow or unfollow,
 * so that other lists can update. The navigate command opens the profile page for this user.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.NewCore.ViewModels
{
    /// <summary>
    /// Wrapped UserProfile
    /// </summary>
    public class UserItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Used by the follow and unfollow commands; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly IRalrazoModel apiModel;

        /// <summary>
        /// Navigation to user profile page
        /// </summary>
        private readonly ICommand navigateToUserCommand;

        /// <summary>
        /// Follow button status change
        /// </summary>
        private readonly ICommand followCommand;

        /// <summary>
        /// Unfollow button status change
        /// </summary>
        private readonly ICommand unfollowCommand;

        private bool following;
        private bool notFollowing;
        private bool waitingFollow;

        /// <summary>
        /// First of four thumbnail slots that the Thumbnails setter fills in list order.
        /// </summary>
        private string photoA;

        public string PhotoA
        {
            get { return photoA; }
            set { SetProperty(ref photoA, value, "PhotoA"); }
        }

        private string photoB;

        public string PhotoB
        {
            get { return photoB; }
            set { SetProperty(ref photoB, value, "PhotoB"); }
        }

        private string photoC;

        public string PhotoC
        {
            get { return photoC; }
            set { SetProperty(ref photoC, value, "PhotoC"); }
        }

        private string photoD;

        public string PhotoD
        {
            get { return photoD; }
            set { SetProperty(ref photoD, value, "PhotoD"); }
        }

        private bool isPrivate;
        public bool IsPrivate
        {
            get { return isPrivate; }
            set 
            {
                SetProperty(ref isPrivate, value, "IsPrivate");
            }
        }

        private List<string> thumbnails;

        /// <summary>
        /// Setting a list fills PhotoA to PhotoD from its first four entries, with null for missing
        /// positions. For example, a list of two gives PhotoA and PhotoB, null for PhotoC and
        /// PhotoD, and HasThumbnails true.
        /// </summary>
        public List<string> Thumbnails
        {
            get { return thumbnails; }
            set
            { 
                SetProperty(ref thumbnails, value, "Thumbnails");

                // The check reads the field that was just stored. A null or empty list only clears
                // HasThumbnails and leaves the photo slots as they were.
                if (value != null && thumbnails.Count > 0)
                {
                    PhotoA = GetPhotoAtIndex(0);
                    PhotoB = GetPhotoAtIndex(1);
                    PhotoC = GetPhotoAtIndex(2);
                    PhotoD = GetPhotoAtIndex(3);
                    HasThumbnails = true;
                }
                else
                {
                    HasThumbnails = false;
                }
            }
        }

        private bool hasThumbnails;

        public bool HasThumbnails
        {
            get { return hasThumbnails; }
            set { SetProperty(ref hasThumbnails, value, "HasThumbnails"); }
        }

        private string GetPhotoAtIndex(int index)
        {
            // An index past the end returns null instead of throwing.
            if (Thumbnails != null && Thumbnails.Count > index)
            {
                return Thumbnails[index];
            }
            return null;
        }
        /// <summary>
        /// Leaves User, apiModel and the three command fields null, so the command properties
        /// return null on an instance built this way.
        /// </summary>
        public UserItemViewModel()
        {
        }

        public UserItemViewModel(User item, bool following, bool requested, bool currentUser, IRalrazoModel apiModel, List<string> thumbnails = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Thumbnails is set first because its setter derives the photo slots and
            // HasThumbnails.
            Thumbnails = thumbnails;
            CurrentUser = currentUser;
            IsPrivate = item.Private;
            SetFollowingStatus(following, requested);
            User = item;

            navigateToUserCommand = new DelegateCommand(NavigateToUserAction);
            unfollowCommand = new DelegateCommand(UnfollowAction);
            followCommand = new DelegateCommand(FollowAction);

            this.apiModel = apiModel;
        }

        public User User { get; internal set; }

        public bool CurrentUser { get; internal set; }

        public bool Following
        {
            get
            {
                return following;
            }

            set
            {
                following = value;
                OnPropertyChanged("Following");
            }
        }

        public bool NotFollowing
        {
            get
            {
                return notFollowing;
            }

            set
            {
                notFollowing = value;
                OnPropertyChanged("NotFollowing");
            }
        }

        public bool WaitingFollow
        {
            get
            {
                return waitingFollow;
            }

            set
            {
                waitingFollow = value;
                OnPropertyChanged("WaitingFollow");
            }
        }

        public bool Waiting { get; internal set; }

        public ICommand NavigateToUserCommand
        {
            get
            {
                return navigateToUserCommand;
            }
        }

        public ICommand UnfollowCommand
        {
            get
            {
                return unfollowCommand;
            }
        }

        public ICommand FollowCommand
        {
            get
            {
                return followCommand;
            }
        }

        /// <summary>
        /// Navigating to user page
        /// </summary>
        /// <param name="obj">user model</param>
        private void NavigateToUserAction(object obj)
        {
            // Passes this item as navigation state, together with the username.
            UiOperations.NavigateTo(
                NavigationUtility.GetNavigationUri("/views/profilepage.xaml"),
                this,
                User.Username);
        }

        /// <summary>
        /// unfollow the user and notify the current user model instance
        /// invokes a function which is event based and subscribed at main page level for
        /// synchronizing changes on followers list at main page level and following list
        /// </summary>
        /// <param name="obj">current user profile model</param>
        private void UnfollowAction(object obj)
        {
            // With no network, a message is shown and the follow state is left unchanged.
            if (UiOperations.NetworkAvailable)
            {
                // The state is switched before the server answers; FollowUnfollowReturned then
                // sets it from the reply.
                SetNotFollowing();
                apiModel.SetRelationshipToUser(User.Key, RelationshipAction.Destroy, FollowUnfollowReturned);
            }
            else
            {
                UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
            }
        }

        /// <summary>
        /// follow the user and notify the current user model instance
        /// invokes a function which is event based and subscribed at main page level for
        /// synchronizing changes on followers list at main page level and following list
        /// </summary>
        /// <param name="obj">current user profile model</param>
        private void FollowAction(object obj)
        {
            if (UiOperations.NetworkAvailable)
            {
                SetFollowing();
                apiModel.SetRelationshipToUser(User.Key, RelationshipAction.Create, FollowUnfollowReturned);
            }
            else
            {
                UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
            }
        }

        public void SetFollowing()
        {
            UiOperations.InvokeActionOnUiThread(
                () =>
                {
                    // Following a private account needs approval, so it shows as a pending request
                    // rather than as followed.
                    if (User.Private)
                    {
                        WaitingFollow = true;
                        Following = false;
                    }
                    else
                    {
                        Following = true;
                        WaitingFollow = false;
                    }
                    NotFollowing = false;
                });
            // The timestamp is written on the calling thread right away, while the flags change
            // later on the UI thread. Removing the key first lets Add store a fresh time.
            if (RefreshTimeStamps.ContainsKey("FollowUnFollow"))
            {
                RefreshTimeStamps.Remove("FollowUnFollow");
            }
            RefreshTimeStamps.Add("FollowUnFollow", DateTime.Now);
        }

        public void SetNotFollowing()
        {
            UiOperations.InvokeActionOnUiThread(
                () =>
                {
                    Following = false;
                    NotFollowing = true;
                    WaitingFollow = false;
                });
            if (RefreshTimeStamps.ContainsKey("FollowUnFollow"))
            {
                RefreshTimeStamps.Remove("FollowUnFollow");
            }
            RefreshTimeStamps.Add("FollowUnFollow", DateTime.Now);
        }

        private void FollowUnfollowReturned(FriendshipResponse response, Exception e)
        {
            // On failure only an error is logged, and the state set before the call stays as it
            // was.
            if (e == null && response != null && response.IsValid)
            {
                // The flags change on the UI thread, while the FollowUser and UnfollowUser
                // notifications below run on the callback's thread.
                UiOperations.InvokeActionOnUiThread(() => SetFollowingStatus(response.FriendshipStatus.Following, response.FriendshipStatus.OutgoingRequest));
                // A pending request to a private user reports Following as false, so it takes the
                // UnfollowUser path.
                if (response.FriendshipStatus.Following)
                {
                    UiOperations.FollowUser(User);
                }
                else
                {
                    UiOperations.UnfollowUser(User);
                }
            }
            else
            {
                Logger.Error("Server error not handled");
            }
        }

        /// <summary>
        /// requested takes precedence: for example, (true, true) leaves only WaitingFollow true,
        /// and (false, false) leaves only NotFollowing true.
        /// </summary>
        public void SetFollowingStatus(bool isFollowing, bool requested)
        {
            if (requested)
            {
                Following = false;
                NotFollowing = false;
                WaitingFollow = true;
            }
            else
            {
                Following = isFollowing;
                NotFollowing = !isFollowing;
                WaitingFollow = false;
            }
        }
    }
}
