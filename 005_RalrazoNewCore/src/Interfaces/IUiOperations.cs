/*
 * Declares what view models ask of the page on screen. Navigation and network state come from the
 * two base interfaces. The rest covers message boxes, application-bar control, running work on the
 * UI thread, follow actions and feed-loading signals. The message members that return bool hand
 * the caller a yes-or-no result. The enums at the end name the feeds passed to the loading signals
 * and the kinds of message for ShowMessage.
 */
using System;
using System.Threading.Tasks;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.Interfaces
{
    public interface IUiOperations : INavigationService, IDeviceOperations
    {
        void ShowPhotoOfYouOptions(IFeedItemPresenter feedItemPresenter, ViewModelBase viewModel);
        void DisableApplicationBar();
        void EnableApplicationBar();
        
        /// <summary>
        /// type defaults to Notification.
        /// </summary>
        void ShowMessage(string message, MessageType type = MessageType.Notification);
        bool ShowMessageWithButtons(string message, string caption, object buttons);
        void ShowMessage(DisplayErrors errorNumber);
        void ShowErrorMessage(string message);

        bool ShowDeleteMessage();
        bool ShowDeleteCommentMessage();
        bool ShowCommentPostFailedMessage();
        bool ShowRegisterEmailMessage(string emailAddress);
        bool ShowBlockUserMessage();
        bool ShowUnblockUserMessage();
        void ShowBlockConfirmation();
        void EmailNotSentMessageBox();
        void ShowUnblockConfirmation();
        void ShowPasswordResetConfirmationMessage();
        bool ShowRemoveTagMessage();
        
        void ClearEntireBackStack();
        void InvokeSharePhoto(Uri photoUri);
        void FocusView();
        void InvokeActionOnUiThread(Action action);
        /// <summary>
        /// Two overloads, taking an Action or a Task; ValidateUserViewModel passes an Action that
        /// calls GoBack.
        /// </summary>
        void InvokeActionOnUiThread(Task task);

        void HandleGenericError(Exception ex);
        string GetFriendRequestsHeader();
        string GetActivityHeader();
        string GetMessageText(DisplayMessages displayMessage);
        void NavigateToWelcome();
        /// <summary>
        /// These are separate members from EnableApplicationBar and DisableApplicationBar above.
        /// </summary>
        void EnableAppBar();
        void DisableAppBar();
        void GoToHome(bool showAnimation = false);

        void CopyToClipboard(string text);

        // Follow User
        void FollowUser(Contracts.DTOs.User user);
        void UnfollowUser(Contracts.DTOs.User user);

        void ScrollToBottom();

        /// <summary>
        /// feed defaults to None when the caller names no feed.
        /// </summary>
        void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.None);
        void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.None);

        void EndSession();

        void OnUploadSuccess();
        void ShowGenericError();
    }

    public enum MainPageFeeds
    {
        Home,
        Explore,
        News,
        Profile,
        None,
        Me,
        All,
        LocationSearchResults,
        Photos
    }

    
    public enum MessageType
    {
        Error,
        Notification,
        Confirm,
        InfoMessage,
        ReportPageMessage,
        Warning
    }
}
