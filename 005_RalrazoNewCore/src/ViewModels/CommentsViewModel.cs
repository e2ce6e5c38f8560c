/*
 * Holds the comment list shown for one feed item and keeps it in step with the item and the
 * server. The item is either passed in or fetched by media id, after which Refresh builds
 * CommentViewModel entries from the item's comments or, when forced, reloads every comment from
 * the server. Posting adds a pending comment to the item and the list at once, then uploads it on
 * a background task; removal updates the list, the item's comments and its count. Changes to
 * Comments are made on the UI thread through UiOperations, and server work is tracked with the
 * running-operation counter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;

namespace Ralrazo.NewCore.ViewModels
{
    public class CommentsViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private ObservableCollection<CommentViewModel> comments;
        private bool allCommentsLoaded;
        private FeedItem item;
        /// <summary>
        /// Set only by the second constructor; while item is still null, Refresh uses it to fetch
        /// the item again.
        /// </summary>
        private readonly string mediaId;

        private ICommand loadAllCommentsCommand;
        private ICommand postCommentCommand;

        private EventHandler commentLoadCompleted;

        private bool loadingAll;

        private bool isPosting;

        public CommentsViewModel(IRalrazoModel apiModel, FeedItem item)
        {
            this.item = item;
            this.apiModel = apiModel;

            LoadAllCommentsCommand = new DelegateCommand(LoadAllComments);
            PostCommentCommand = new DelegateCommand(PostCommentAction);
        }

        /// <summary>
        /// Starts fetching the feed item straight away; item stays null until FeedItemLoaded
        /// receives it, so LoadAllComments and PostCommentAction do nothing before then.
        /// </summary>
        public CommentsViewModel(IRalrazoModel apiModel, string mediaId)
        {
            this.apiModel = apiModel;
            this.mediaId = mediaId;

            LoadAllCommentsCommand = new DelegateCommand(LoadAllComments);
            PostCommentCommand = new DelegateCommand(PostCommentAction);

            apiModel.GetMediaByMediaId(mediaId, FeedItemLoaded);
        }

        /// <summary>
        /// An exception, a null or invalid response, or zero results shows FeedLoadFailed;
        /// otherwise the first returned item becomes item and Refresh builds the comment list, all
        /// on the UI thread.
        /// </summary>
        private void FeedItemLoaded(ItemListResponse response, Exception exception)
        {
            DecrementRunningOperationCount();
            UiOperations.InvokeActionOnUiThread(() =>
            {
                if (exception != null || response == null || !response.IsValid || response.ResultCount == 0)
                {
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                    return;
                }

                item = response.Items.First();
                Refresh();
            });
        }

        #region Events

        /// <summary>
        /// The accessors update the delegate without a lock: each pass combines or removes the
        /// handler against a snapshot, and CompareExchange stores the result only if the field
        /// still holds that snapshot, retrying when another thread changed it in between.
        /// </summary>
        public event EventHandler CommentLoadCompleted
        {
            add
            {
                EventHandler prevHandler;
                EventHandler currentHandler = commentLoadCompleted;
                do
                {
                    prevHandler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref commentLoadCompleted, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler currentHandler = commentLoadCompleted;
                do
                {
                    prevHandler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref commentLoadCompleted, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        #endregion

        public bool AllCommentsLoaded
        {
            get
            {
                return allCommentsLoaded;
            }
            set
            {
                SetProperty(ref allCommentsLoaded, value);
            }
        }

        public bool LoadingAll
        {
            get
            {
                return loadingAll;
            }
            set
            {
                SetProperty(ref loadingAll, value);
            }
        }

        public ICommand LoadAllCommentsCommand
        {
            get
            {
                return loadAllCommentsCommand;
            }
            set
            {
                SetProperty(ref loadAllCommentsCommand, value);
            }
        }

        public ICommand PostCommentCommand
        {
            get
            {
                return postCommentCommand;
            }
            set
            {
                SetProperty(ref postCommentCommand, value);
            }
        }

        public FeedItem Item
        {
            get
            {
                return item;
            }
            set
            {
                SetProperty(ref item, value);
            }
        }

        public bool IsPosting
        {
            get
            {
                return isPosting;
            }

            set
            {
                SetProperty(ref isPosting, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of Comments
        /// </summary>
        public ObservableCollection<CommentViewModel> Comments
        {
            get
            {
                // Created on first read, so callers get an empty collection rather than null
                // before any comments are generated.
                if (comments == null)
                {
                    comments = new ObservableCollection<CommentViewModel>();
                }

                return comments;
            }
            set
            {
                SetProperty(ref comments, value);
            }
        }

        public IRalrazoModel ApiModel
        {
            get { return apiModel; }
        }

        public Dictionary<string, string> CommentToDelete { get; set; }

        /// <summary>
        /// Three cases: item not loaded but a media id known, which fetches the item and returns;
        /// forceRefresh, which reloads all comments from the server when item exists and the
        /// network is up, otherwise shows FeedLoadFailed; and the default, which rebuilds the list
        /// from the comments already on item.
        /// </summary>
        public void Refresh(bool forceRefresh = false)
        {
            if (item == null && mediaId != null)
            {
                apiModel.GetMediaByMediaId(mediaId, FeedItemLoaded);
                return;
            }

            if (forceRefresh)
            {
                if (item != null && UiOperations.NetworkAvailable)
                {
                    LoadAllComments(null);
                }
                else
                {
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.FeedLoadFailed);
                }
            }
            else
            {
                if (item != null)
                {
                    // AllCommentsLoaded is the inverse of MoreComments, e.g. MoreComments true
                    // leaves AllCommentsLoaded false.
                    AllCommentsLoaded = !item.MoreComments;
                }

                GenerateCommentViewModels();
            }
        }

        /// <summary>
        /// Handed to comment.Post in PostCommentAction as its callback; it adds one to the item's
        /// CommentCount.
        /// </summary>
        public void CommentUploadSucceededHandler()
        {
            item.CommentCount += 1;
        }

        /// <summary>
        /// Drops a comment from three places: the caption when its key matches, the displayed
        /// Comments list on the UI thread, and the first entry of item.Comments whose Key equals
        /// comment.Id, lowering CommentCount by one for that entry only.
        /// </summary>
        public void RemoveComment(CommentViewModel comment)
        {
            if (item.Caption != null && item.Caption.Key.Equals(comment.Comment.Key))
            {
                item.Caption = null;
            }

            UiOperations.InvokeActionOnUiThread(() =>
            {
                Comments.Remove(comment);
            });

            foreach (var c in item.Comments)
            {
                if (c.Key.Equals(comment.Id))
                {
                    item.Comments.Remove(c);
                    item.CommentCount -= 1;
                    // Stopping right after Remove keeps the foreach from moving on over a
                    // collection it has just changed.
                    break;
                }
            }

            item.OnCommentsChanged();
        }

        /// <summary>
        /// Works from CommentToDelete, which must hold "mediaId" and "commentId" keys, since the
        /// dictionary indexer throws when either is missing. It is cleared before the server call
        /// so a second call does not repeat the deletion.
        /// </summary>
        public void RemoveReportedComment()
        {
            if (CommentToDelete == null)
            {
                return;
            }

            var media = CommentToDelete["mediaId"];
            var commentId = CommentToDelete["commentId"];

            CommentToDelete = null;

            // Only the first comment matching both ids is deleted, because the loop breaks after
            // starting one request; the running-operation count rises before the call and falls in
            // its callback on both outcomes.
            foreach (var model in comments.Where(commentVm => commentVm.Comment.MediaID.Equals(media) && commentVm.Comment.Key.Equals(commentId)))
            {
                IncrementRunningOperationCount();
                apiModel.DeleteCommentForMedia(media, commentId, (response, e) =>
                {
                    if (e != null || response == null || !response.IsValid)
                    {
                        Logger.Error("Server error not handled");
                        UiOperations.InvokeActionOnUiThread(() =>
                        {
                            ShowMessageControl(MessageDisplayType.Error, DisplayMessages.CommentsCantDelete);
                        });
                    }
                    else
                    {
                        RemoveComment(model);
                    }

                    DecrementRunningOperationCount();
                });
                break;
            }
        }

        /// <summary>
        /// On failure it logs, shows CommentsLoadFailed and clears LoadingAll. When comments come
        /// back, they and the caption are wrapped in a temporary FeedItem and shown without raising
        /// CommentLoadCompleted; item keeps its own Comments and Caption.
        /// </summary>
        private void LoadAllComments(object obj)
        {
            if (item == null)
            {
                return;
            }

            LoadingAll = true;
            apiModel.GetCommentsForMedia(item.Id, (CommentResponse response, Exception ex) =>
            {
                if (ex != null || response == null || !response.IsValid)
                {
                    Logger.Error("Server error not handled");

                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.CommentsLoadFailed);

                    LoadingAll = false;
                    return;
                }

                if (response.Comments.Count > 0)
                {
                    AllCommentsLoaded = true;
                    LoadingAll = false;

                    var tempItem = new FeedItem
                                   {
                                       Comments = response.Comments,
                                       Caption = response.Caption
                                   };

                    GenerateCommentViewModels(false, tempItem);
                }
            });
        }

        /// <summary>
        /// Builds a fresh collection and swaps it in whole: confirmed comments first, then pending
        /// ones, each group in source order, with the caption at index 0. For source comments A
        /// (pending), B, C and caption K the result is K, B, C, A. When the source has no Comments,
        /// only the optional notification is sent.
        /// </summary>
        private void GenerateCommentViewModels(bool notify = true, FeedItem itemToUse = null)
        {
            var finalItem = itemToUse ?? item;

            if (finalItem.Comments != null)
            {
                var tempComments = new ObservableCollection<CommentViewModel>();

                foreach (var commentVm in finalItem.Comments.Where(cap => !cap.IsPending).Select(MapCommentViewModel))
                {
                    tempComments.Add(commentVm);
                }

                foreach (var commentVm in finalItem.Comments.Where(cap => cap.IsPending).Select(MapCommentViewModel))
                {
                    tempComments.Add(commentVm);
                }


                if (finalItem.Caption != null)
                {
                    var caption = MapCommentViewModel(finalItem.Caption);
                    tempComments.Insert(0, caption);
                }

                UiOperations.InvokeActionOnUiThread(() =>
                {
                    // Runs on the UI thread so bound views see the clear and replacement there;
                    // notify is false when called from LoadAllComments.
                    Comments.Clear();
                    Comments = tempComments;

                    if (notify)
                    {
                        NotifyLoadComplete();
                    }
                });
            }
            else
            {
                UiOperations.InvokeActionOnUiThread(() =>
                {
                    if (notify)
                    {
                        NotifyLoadComplete();
                    }
                });
            }
        }

        /// <summary>
        /// The null check skips raising the event when no handler is attached.
        /// </summary>
        private void NotifyLoadComplete()
        {
            if (commentLoadCompleted != null)
            {
                commentLoadCompleted(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns early unless the command parameter is a string and item is loaded. The new
        /// comment is marked pending, with a fresh GUID key and a creation time in Unix seconds
        /// from the server clock, and is added to item.Comments and the visible list before any
        /// upload, so it shows at once.
        /// </summary>
        private void PostCommentAction(object obj)
        {
            var text = obj as string;
            if (text == null || item == null)
            {
                return;
            }

            IsPosting = true;
            var currentUser = ApiModel.GetCurrentUserInfo();
            var newComment = new Caption
                             {
                                 CreatedUnixTime = UnixDateTimeConverter.ToUnixTimeAsSeconds(SessionInfo.ServerTime.ToUniversalTime()),
                                 User = currentUser,
                                 Text = obj as string,
                                 IsPending = true,
                                 FailedUpload = false,
                                 Key = Guid.NewGuid().ToString(),
                             };

            var comment = MapCommentViewModel(newComment);
            item.Comments.Add(newComment);
            item.OnCommentsChanged();

            IncrementRunningOperationCount();

            UiOperations.InvokeActionOnUiThread(() =>
            {
                Comments.Add(comment);
                UiOperations.ScrollToBottom();
            });

            // The upload runs off the UI thread; IsPosting and the running-operation count are
            // reset only after Post's task finishes.
            Task.Run(async () =>
            {
                await comment.Post(CommentUploadSucceededHandler);

                IsPosting = false;
                DecrementRunningOperationCount();
            });
        }

        /// <summary>
        /// Wraps a Caption in a CommentViewModel that also receives apiModel and this view model.
        /// </summary>
        private CommentViewModel MapCommentViewModel(Caption commentModel)
        {
            var vm = new CommentViewModel(commentModel, apiModel,
                this);
            return vm;
        }
    }
}
