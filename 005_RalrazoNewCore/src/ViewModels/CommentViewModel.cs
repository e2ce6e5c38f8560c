using System;
using System.Collections.Generic;
using Ralrazo.NewCore.API;
using System.Threading;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using System.Windows.Input;
using Ralrazo.NewCore.Logging;
using System.Windows;
using System.Threading.Tasks;

namespace Ralrazo.NewCore.ViewModels
{
   /// <summary>
    /// Providers a model for an individual comment for display to the user.
    /// </summary>
    public class CommentViewModel : ViewModelBase, IEquatable<CommentViewModel>, IComparable
    {
        private readonly IRalrazoModel apiModel;

        private readonly ViewModelBase parent;

        private ICommand deleteCommentCommand;

        private ICommand hashtagCommand;

        private string mediaID;

        private ICommand reportCommentCommand;

        private ICommand retryPostCommentCommand;

        /// <summary>
        /// Gets a value indicating whether the comment can be deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can delete; otherwise, <c>false</c>.
        /// </value>
        public bool CanDelete
        {
            // A comment can be deleted by its author or by the owner of the photo.
            get { return this.PostedByCurrentUser || this.ItemOwnedByCurrentUser; }
        }

        /// <summary>
        /// Gets a value indicating whether [item owned by current user].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [item owned by current user]; otherwise, <c>false</c>.
        /// </value>
        public bool ItemOwnedByCurrentUser
        {
            get
            {
                // Only a CommentsViewModel parent carries the photo item. Under any other parent
                // this is false, so ownership of the photo can never grant delete or report
                // rights.
                return this.parent is CommentsViewModel && ((this.parent as CommentsViewModel).Item.User.Key == this.apiModel.GetCurrentUserInfo().Key);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [allow report and delete].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow report and delete]; otherwise, <c>false</c>.
        /// </value>
        public bool CanReportAndDelete
        {
            // This is true only for comments written by someone else on the current user's own
            // photo. The user's own comments are deleted, not reported.
            get { return ItemOwnedByCurrentUser && !PostedByCurrentUser; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommentViewModel" /> class.
        /// </summary>
        /// <param name="commentToDisplay">The comment to be displayed.</param>
        /// <param name="apiModel">The API model.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="ownerComment">if set to <c>true</c> [owner comment].</param>
        public CommentViewModel(Caption commentToDisplay, IRalrazoModel apiModel, ViewModelBase parent = null, bool ownerComment = false)
            : base()
        {
            // CanDelete is read each time the command is queried, so the enabled state follows the
            // current user and parent. It is not fixed at construction.
            this.DeleteCommentCommand = new DelegateCommand((p) => this.DeleteCommentAction(), (p) => { return this.CanDelete; });
            this.ReportCommentCommand = new DelegateCommand((p) => this.ReportCommentAction(p));
            this.RetryPostCommentCommand = new DelegateCommand((p) => this.RetryPostCommentAction(p));
            this.UserNameCommand = new DelegateCommand(p => this.UserNameAction(p));
            this.HashTagCommand = new DelegateCommand(p => this.HashTagAction(p));

            this.apiModel = apiModel;
            this.parent = parent;
            this.OwnerComment = ownerComment;

            // mediaID stays null unless the parent is a CommentsViewModel. Post, report and delete
            // all use it.
            if (this.parent is CommentsViewModel)
            {
                this.mediaID = (this.parent as CommentsViewModel).Item.Id;
            }

            // Comment is assigned last. Every computed property reads through it, so none of them
            // can be used before this point.
            this.Comment = commentToDisplay;
        }

        /// <summary>
        /// Gets "UserID" for comment view model.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public long UserId 
        { 
            get 
            { 
                return this.Comment.User.Key; 
            } 
        }

        /// <summary>
        /// Gets "the User Full Name for Comment view model.
        /// </summary>
        /// <value>
        /// The user full name.
        /// </value>
        public string UserFullName
        {
            get
            {
                return this.Comment.User.FullName;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [owner comment].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [owner comment]; otherwise, <c>false</c>.
        /// </value>
        public bool OwnerComment { get; set; }

        /// <summary>
        /// Gets the owner of the comment.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public Ralrazo.NewCore.Contracts.DTOs.User Owner { get; internal set; }

        /// <summary>
        /// Gets the creation date/time of the comment.
        /// </summary>
        /// <value>
        /// The created time.
        /// </value>
        public TimeSpan CreatedTime
        {
            get
            {
                // The age is measured against the server's clock, not the device clock, so a
                // skewed phone clock does not distort it. For example, a server time of 12:10 and
                // a creation time of 12:00 give 10 minutes. A comment stamped later than the
                // server time gives a negative span.
                return (SessionInfo.ServerTime.ToLocalTime() - (UnixDateTimeConverter.ToDateTime(this.Comment.CreatedUnixTime)).ToLocalTime());
            }
        }

        /// <summary>
        /// Gets the profile picture URL of the user the who posted this comment.
        /// </summary>
        /// <value>
        /// The user profile picture URL.
        /// </value>
        public string UserProfilePictureUrl
        {
            get
            {
                return this.Comment.User.ProfilePicture;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the comment was posted by the current authenticated user.
        /// </summary>
        /// <value>
        /// <c>true</c> if [posted by current user] otherwise, <c>false</c>.
        /// </value>
        public bool PostedByCurrentUser
        {
            get
            {
                return this.Comment.User.Key == this.apiModel.GetCurrentUserInfo().Key;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pending upload].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pending upload]; otherwise, <c>false</c>.
        /// </value>
        public bool PendingUpload
        {
            get
            {
                return this.Comment.IsPending;
            }
            set
            {
                this.Comment.IsPending = value;

                this.OnPropertyChanged("PendingUpload");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show failed upload indication].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show failed upload indication]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowFailedUploadIndication
        {
            get
            {
                return this.Comment.FailedUpload;
            }
            set
            {
                this.Comment.FailedUpload = value;

                this.OnPropertyChanged("ShowFailedUploadIndication");
            }
        }

        /// <summary>
        /// Gets or sets the hash tag command.
        /// </summary>
        /// <value>
        /// The hash tag command.
        /// </value>
        public ICommand HashTagCommand
        {
            get
            {
                return this.hashtagCommand;
            }
            set
            {
                this.SetProperty(ref this.hashtagCommand, value, "HashTagCommand");
            }
        }

        /// <summary>
        /// Gets or sets the command to delete the comment.
        /// </summary>
        /// <value>The command to delete the comment.</value>
        public ICommand DeleteCommentCommand
        {
            get
            {
                return this.deleteCommentCommand;
            }
            set
            {
                this.SetProperty(ref this.deleteCommentCommand, value, "DeleteCommentCommand");
            }
        }

        /// <summary>
        /// Gets or sets the command to invoke when reporting an abusive comment.
        /// </summary>
        /// <value>The command to report and abusive comment.</value>
        public ICommand ReportCommentCommand
        {
            get
            {
                return this.reportCommentCommand;
            }
            set
            {
                this.SetProperty(ref this.reportCommentCommand, value, "ReportCommentCommand");
            }
        }

        /// <summary>
        /// Gets or sets the retry post comment command.
        /// </summary>
        /// <value>
        /// The retry post comment command.
        /// </value>
        public ICommand RetryPostCommentCommand
        {
            get { return this.retryPostCommentCommand; }
            set { this.SetProperty(ref retryPostCommentCommand, value, "RetryPostCommentCommand"); }
        }

        /// <summary>
        /// Gets the command to invoke when the username linkis clicked.
        /// </summary>
        /// <value>The command to invoke when the username linkis clicked.</value>
        public ICommand UserNameCommand { get; internal set; }

        /// <summary>
        /// Gets the username that posted the comment.
        /// </summary>
        /// <value>The username that posted the comment.</value>
        public string UserName
        {
            get
            {
                return this.Comment.User.Username;
            }
        }

        /// <summary>
        /// Gets the comment that was posted.
        /// </summary>
        /// <value>The posted comment.</value>
        public string Text
        {
            get
            {
                return this.Comment.Text;
            }
        }

        /// <summary>
        /// Gets the comment id.
        /// </summary>
        /// <value>The comment id.</value>
        public string Id
        {
            get
            {
                return this.Comment.Key;
            }
        }

        /// <summary>
        /// Gets or sets the media ID that the comment belongs to.
        /// </summary>
        /// <value>The media ID.</value>
        public string MediaID
        {
            get { return this.mediaID; }
            set { this.SetProperty(ref this.mediaID, value, "MediaID"); }
        }

        /// <summary>
        /// Gets the comment information.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public Caption Comment { get; internal set; }

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object is less than the <paramref name="other" /> parameter.Zero This object is equal to <paramref name="other" />. Greater than zero This object is greater than <paramref name="other" />.
        /// </returns>
        public int CompareTo(object obj)
        {
            int compareValue = 0;
            // An object of any other type always sorts after this one. A null obj throws here.
            if (obj.GetType() != typeof(CommentViewModel))
            {
                return 1;
            }

            CommentViewModel other = (CommentViewModel)obj;

            // A larger CreatedTime means an older comment, so this orders the newest comments
            // first. Comments with equal ages compare as 0.
            if (other.CreatedTime > this.CreatedTime)
            {
                compareValue = -1;
            }
            else if (other.CreatedTime < this.CreatedTime)
            {
                compareValue = 1;
            }

            return compareValue;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(CommentViewModel other)
        {
            // Two comments are equals if they have the same id.
            if (other.Id == this.Id)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Posts the current comment to the MediaViewModel belonging to the API.
        /// </summary>
        /// <param name="postComplete">The operation to perform once the operation has completed.</param>
        /// <returns>
        /// A Task representing the posting of the Comment.
        /// </returns>
        public async Task Post(System.Action postComplete)
        {
            // Create an auto reset event that will notify when the server has returned a response.
            var postBarrier = new AutoResetEvent(false);

            // The wait on postBarrier below is blocking, so the whole post runs on a pool thread
            // rather than on the caller's thread.
            await Task.Run(() =>
            {
                if (this.PendingUpload)
                {
                    this.ExecuteModelAction<SetCommentResponse>(response =>
                    {
                        this.apiModel.SetCommentsForMedia(this.MediaID, this.Text, response);
                    },
                    response =>
                    {
                        this.UiOperations.InvokeActionOnUiThread(() =>
                        {
                            // The server's copy of the comment replaces the local fields,
                            // including Key and CreatedUnixTime. Equals and CompareTo depend on
                            // those values, so they change once a post succeeds.
                            this.CopyComment(response.Comment);

                            // postComplete runs on the UI thread before the pending and failed
                            // flags are cleared, so the handler still sees PendingUpload as true.
                            postComplete.Invoke();

                            this.PendingUpload = false;

                            this.ShowFailedUploadIndication = false;
                        });

                        // Set is called straight after the UI work is queued, so the awaiting
                        // caller may resume before the flags above have been cleared.
                        postBarrier.Set();
                    },
                    (response, e) =>
                    {
                        this.UiOperations.InvokeActionOnUiThread(() =>
                        {
                            Logger.Error("Server error not handled");

                            // If the upload fails set below properties for comment control.
                            this.PendingUpload = true;
                            this.ShowFailedUploadIndication = true;
                        });

                        postBarrier.Set();
                        // Returning true marks the error as handled here. The comment stays
                        // pending and shows the failed indication so that a retry can be offered.
                        return true;
                    });
                }

                // Blocks this worker thread until the success or error callback signals, so the
                // returned Task only completes after the server has answered. If PendingUpload is
                // false, no request is sent and nothing will ever signal, so this wait never
                // returns and neither does the Task.
                postBarrier.WaitOne();
            });
        }

        /// <summary>
        /// Updates the comment information of this comment view model with the given comment information.
        /// </summary>
        /// <param name="caption">The comment information to assiociate with this comment view model.</param>
        private void CopyComment(Caption caption)
        {
            this.Comment.ContentType = caption.ContentType;
            this.Comment.CreatedUnixTime = caption.CreatedUnixTime;
            this.Comment.Key = caption.Key;
            this.Comment.MediaID = caption.MediaID;
            this.Comment.Status = caption.Status;
            this.Comment.Text = caption.Text;
            this.Comment.Type = caption.Type;
        }

        /// <summary>
        /// Invokes the operations to do when the RetryPostCommentCommand is invoked.
        /// </summary>
        /// <param name="obj">The operation to invoke.</param>
        private async void RetryPostCommentAction(object obj)
        {
            // The retry only goes ahead if the user accepts the post-failed prompt.
            if (this.UiOperations.ShowCommentPostFailedMessage())
            {
                this.ShowFailedUploadIndication = false;

                // The running-operation count is raised before the background work starts. It is
                // lowered only after Post has finished.
                this.parent.IncrementRunningOperationCount("RetryPostCommentAction");

                await Task.Run(async () =>
                {
                    if (this.parent is CommentsViewModel)
                    {
                        this.PendingUpload = true;

                        // Post only sends a request when PendingUpload is true, so the flag has to
                        // be set first. Without it, Post would wait forever.
                        await this.Post((this.parent as CommentsViewModel).CommentUploadSucceededHandler);

                        // The count is only decremented when the parent is a CommentsViewModel.
                        // With any other parent, the increment above is never balanced.
                        this.parent.DecrementRunningOperationCount("RetryPostCommentAction");
                    }
                });
            }
        }

        /// <summary>
        /// Invokes the operations to do when the ReportCommentCommand is invoked.
        /// </summary>
        /// <param name="obj">The operation to invoke.</param>
        private void ReportCommentAction(object obj)
        {
            // The photo owner reporting someone else's comment records the comment key and media
            // ID on the parent. This allows the comment to be deleted after the report.
            if (this.ItemOwnedByCurrentUser && this.parent is CommentsViewModel)
            {
                CommentsViewModel commentsViewModel = this.parent as CommentsViewModel;
                Dictionary<string, string> commentToDelete = new Dictionary<string, string>();
                // The comment's own MediaID is used here, while the report URI below uses the view
                // model's MediaID.
                commentToDelete.Add("mediaId", this.Comment.MediaID);
                commentToDelete.Add("commentId", this.Comment.Key);
                commentsViewModel.CommentToDelete = commentToDelete;
            }

            Uri uri = UriHelper.GetCommentReportUri(this.MediaID, this.Id);
            this.UiOperations.NavigateTo(
                NavigationUtility.GetNavigationUri("/views/reportinappropriatepage.xaml"),
                uri.AbsoluteUri);
        }

        /// <summary>
        /// Deletes the comment.
        /// </summary>
        /// <param name="commentsViewModel">The comments view model associated with this comment.</param>
        private void DeleteComment(CommentsViewModel commentsViewModel)
        {
            // This CommentControl is not associated with any CommentsView
            if (commentsViewModel == null)
            {
                return;
            }

            // If the comment is still pending upload then remove it, from the item too so that the
            // feed does not show it again
            if (this.PendingUpload)
            {
                commentsViewModel.Comments.Remove(this);
                commentsViewModel.Item.Comments.Remove(this.Comment);
                commentsViewModel.Item.OnCommentsChanged();
                return;
            }

            commentsViewModel.IncrementRunningOperationCount("DeleteComment");

            // Delete the comment
            this.apiModel.DeleteCommentForMedia(
                this.mediaID,
                this.Id,
                (response, e) =>
                {
                    // The delete is treated as failed if there is no response, the response is not
                    // valid, or an exception is passed back. Any one of these keeps the comment in
                    // the list.
                    if (response == null || !response.IsValid || e != null)
                    {
                        // Server operation failed, but the client logic did operate and succeed.
                        Logger.Error("Server error not handled");

                        // 11.1. Delete comment - failed display error
                        this.UiOperations.InvokeActionOnUiThread(() => this.parent.ShowMessageControl(MessageDisplayType.Error, DisplayMessages.CommentsCantDelete));
                    }
                    else
                    {
                        // Logic and Server success
                        commentsViewModel.RemoveComment(this);
                    }

                    // This runs on both the success and failure paths, which balances the
                    // increment made before the call.
                    commentsViewModel.DecrementRunningOperationCount("DeleteComment");
                });
        }

        /// <summary>
        /// Deletes the comment action.
        /// </summary>
        private void DeleteCommentAction()
        {
            // Nothing is deleted unless the user confirms the prompt.
            if (!this.UiOperations.ShowDeleteCommentMessage())
            {
                return;
            }

            // The parent may not be a CommentsViewModel. In that case null is passed and
            // DeleteComment does nothing.
            this.DeleteComment(this.parent as CommentsViewModel);
        }

        /// <summary>
        /// Users the name action.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void UserNameAction(object obj)
        {
            // If the link supplies no string, the comment's author is used.
            string username = obj as string ?? this.UserName;

            // Navigation is skipped when no UI operations are available.
            if (this.UiOperations != null)
            {
                this.UiOperations.NavigateTo(
                    NavigationUtility.GetNavigationUri("/views/profilepage.xaml"),
                    username);
            }
        }

        /// <summary>
        /// Hashes the tag action.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HashTagAction(object obj)
        {
            if (this.UiOperations != null)
            {
                // A non-string parameter navigates with a null tag.
                this.UiOperations.NavigateTo(
                    NavigationUtility.GetNavigationUri("/views/tagsearchresultspage.xaml"),
                    obj as string);
            }
        }
    }
}
