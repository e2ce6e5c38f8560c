/*
 * Base class for view models that pushes property-change notifications to the UI thread and counts
 * running operations per instance and across all instances. The counts drive IsLoading, and
 * GlobalOperationsFinished is raised when the shared count returns to zero. ExecuteModelAction
 * wraps an asynchronous model call: it counts the operation, passes in a callback that undoes the
 * count, and checks the response. The callback then calls success, or routes the failure to a
 * checkpoint validation page, the caller's error handler, or generic error display. Static
 * collections of refresh times, deleted photos and actioned friend requests are shared by every
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.NewCore.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// These statics are shared by every view model. The properties below create them on first
        /// read, and again on the next read after a setter assigns null.
        /// </summary>
        private static Dictionary<string, DateTime> refreshTimeStamps;
        private static List<FeedItemViewModel> deletedPhotos;
        private static List<string> actionedFriendRequests;
        private readonly ICommand backCommand;

        #region Private Fields

        private bool feedLoadingFailed;
        /// <summary>
        /// Shared by all instances and changed only through Interlocked in the increment and
        /// decrement methods.
        /// </summary>
        private static int globalRunningOperationsCount;
        private bool initialLoad;
        private bool loading;
        private string messageText;
        private MessageDisplayType messageType;
        private bool navigating;
        private ICommand retryCommand;
        /// <summary>
        /// Counts only this instance's operations, so IsLoading reflects this view model alone.
        /// </summary>
        private int runningOperationCount;
        private bool showMessage;

        #endregion

        #region Public Properties
        public static Dictionary<string, DateTime> RefreshTimeStamps
        {
            // The null-coalescing assignment creates the dictionary the first time it is read.
            get { return refreshTimeStamps ?? (refreshTimeStamps = new Dictionary<string, DateTime>()); }
            set { refreshTimeStamps = value; }
        }
        public static List<FeedItemViewModel> DeletedPhotos
        {
            get { return deletedPhotos ?? (deletedPhotos = new List<FeedItemViewModel>()); }
            set { deletedPhotos = value; }
        }

        public static List<string> ActionedFriendRequests
        {
            get { return actionedFriendRequests ?? (actionedFriendRequests = new List<string>()); }
            set { actionedFriendRequests = value; }
        }

        public static int GlobalRunningOperationsCount
        {
            get
            {
                return globalRunningOperationsCount;
            }
        }

        public bool ShowMessage
        {
            get { return showMessage; }
            protected set { this.SetProperty(ref showMessage, value); }
        }

        public MessageDisplayType MessageType
        {
            get { return messageType; }
            protected set { SetProperty(ref messageType, value); }
        }

        public string MessageText
        {
            get { return messageText; }
            protected set { this.SetProperty(ref messageText, value); }
        }

        public bool FeedLoadingFailed
        {
            get { return feedLoadingFailed; }
            protected set { SetProperty(ref feedLoadingFailed, value); }
        }

        public bool Navigating
        {
            get { return navigating; }
            set { SetProperty(ref navigating, value); }
        }

        public int RunningOperationCount
        {
            get { return runningOperationCount; }
        }

        public bool IsLoading
        {
            // A HomeViewModel whose UploadRefresh is set reports false whatever the stored flag
            // is. The setter still stores the value, so it shows again once UploadRefresh clears.
            get { return this is HomeViewModel && (this as HomeViewModel).UploadRefresh ? false : loading; }
            set { SetProperty(ref loading, value); }
        }

        public bool DataContext
        {
            // Always false; there is no backing state.
            get { return false; }
        }

        public bool InitialLoad
        {
            get { return initialLoad; }
            set { SetProperty(ref initialLoad, value); }
        }

        public IUiOperations UiOperations
        {
            // This is fetched again on every access, so it can differ between two reads. Most
            // methods check it for null and then do nothing.
            get { return CurrentPage.GetCurrentPage(); }
        }

        public ICommand GoBack
        {
            get { return backCommand; }
        }

        public ICommand RetryCommand
        {
            get { return retryCommand; }
            set { SetProperty(ref retryCommand, value); }
        }

        #endregion

        public event EventHandler EnableAppBar;
        public event PropertyChangedEventHandler PropertyChanged;

        #region events
        public static event EventHandler GlobalOperationsFinished;
        #endregion

        public ViewModelBase()
        {
            // The back command is created once per instance and reused by the GoBack property.
            backCommand = new DelegateCommand(GoBackAction);
        }

        #region Internals
        /// <summary>
        /// Resolves the enum message to text through UiOperations. CommentsLoadFailed counts as an
        /// error even when the display type is not Error. Unlike the string overload, nothing is
        /// set when UiOperations is null.
        /// </summary>
        public void ShowMessageControl(MessageDisplayType showMessageType, DisplayMessages displayMessage)
        {
            if (UiOperations == null)
            {
                return;
            }

            bool isError = displayMessage == DisplayMessages.CommentsLoadFailed || showMessageType == MessageDisplayType.Error;
            ShowMessageControl(showMessageType, UiOperations.GetMessageText(displayMessage), isError);
        }

        public void ShowMessageControl(MessageDisplayType showMessageType, string displayMessage, bool isError = false)
        {
            // The bound properties are set before the null check, so the message state changes
            // even when no page is available to show it.
            MessageType = showMessageType;
            MessageText = displayMessage;
            ShowMessage = true;
            if (UiOperations == null)
            {
                return;
            }
            if (isError)
            {
                UiOperations.ShowErrorMessage(displayMessage);
            }
            else
            {
                UiOperations.ShowMessage(displayMessage, Interfaces.MessageType.Notification);
            }
        }

        /// <summary>
        /// The caller parameters are filled in automatically with the calling member and source
        /// position, and are used only in the log line.
        /// </summary>
        public int IncrementRunningOperationCount([CallerMemberName] string callerName = null, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string callerFilePath = "")
        {
            // Interlocked keeps the counts consistent when model callbacks finish on other
            // threads.
            int runCount = Interlocked.Increment(ref runningOperationCount);
            int globalRunCount = Interlocked.Increment(ref globalRunningOperationsCount);
            if (UiOperations != null)
            {
                // IsLoading is only touched when a page is available. After an increment runCount
                // is at least 1 unless the count started negative.
                IsLoading = runCount > 0;
            }

            Logger.Info(String.Format("GlobalRunningOperationsCount INC {0}@{1} {2} {3} ", globalRunCount, callerName, lineNumber, callerFilePath));

            return runCount;
        }

        public int DecrementRunningOperationCount([CallerMemberName] string callerName = null, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string callerFilePath = "")
        {
            int runCount = Interlocked.Decrement(ref runningOperationCount);
            int afterDecrement = Interlocked.Decrement(ref globalRunningOperationsCount);
            if (UiOperations != null)
            {
                IsLoading = runCount > 0;
            }
            // If decrements outnumber increments, the shared field goes below zero. For example,
            // from 0 it goes to -1: the error is logged and only the local copy is treated as 0,
            // so the event still fires. The field stays at -1, so the next increment yields 0.
            if (afterDecrement < 0)
            {
                Logger.Error(String.Format("ERROR OUT OF RANGE {0} {1} {2} ", callerName, lineNumber, callerFilePath));
                afterDecrement = 0;
            }
            // The sender is null because the event is static and not tied to an instance.
            if (afterDecrement == 0 && GlobalOperationsFinished != null)
            {
                GlobalOperationsFinished(null, EventArgs.Empty);
            }

            Logger.Info(String.Format("GlobalRunningOperationsCount DEC:{0}@{1} {2} {3} ", afterDecrement, callerName, lineNumber, callerFilePath));

            return runCount;
        }

        /// <summary>
        /// Pairs every deleted photo with every feed group and keeps the groups holding an item
        /// with the same MediaId. The whole group is removed, not just the item.
        /// </summary>
        protected virtual void RemoveDeletedPhotos(ObservableCollection<FeedItemGroup<FeedItemViewModel>> feedItems)
        {
            if (DeletedPhotos.Any())
            {
                var oldPics = from pair in DeletedPhotos.SelectMany(item => feedItems, (item, feedGroup) => new { item, feedGroup })
                              from groupItem in pair.feedGroup
                              where groupItem.MediaId == pair.item.MediaId
                              select pair.feedGroup;

                // ToList fixes the matches before any removal, so Remove cannot change the
                // sequence being enumerated. A group matching two deleted photos appears twice,
                // and the second Remove finds nothing.
                foreach (FeedItemGroup<FeedItemViewModel> toDelete in oldPics.ToList())
                {
                    // Removal is marshalled to the UI thread because the collection may be bound
                    // to the view.
                    UiOperations.InvokeActionOnUiThread(() =>
                    {
                        feedItems.Remove(toDelete);
                    });
                }
            }
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local so the check and the call use the same delegate.
            // With no subscriber or no UiOperations, the notification is dropped.
            PropertyChangedEventHandler eventHandler = PropertyChanged;
            if (eventHandler != null && UiOperations != null)
            {
                UiOperations.InvokeActionOnUiThread(() => eventHandler(this, new PropertyChangedEventArgs(propertyName)));
            }
        }

        /// <summary>
        /// The type constraint restricts this overload to ResponseBase responses. The string
        /// overload below feeds the same internal routine.
        /// </summary>
        public void ExecuteModelAction<TResponse>(Action<Action<TResponse, Exception>> action,
                                                  Action<TResponse> success,
                                                  Func<TResponse, Exception, bool> error,
                                                  bool deferredOperation = false) where TResponse : ResponseBase
        {
            ExecuteModelActionInternal(action, success, error, deferredOperation);
        }

        public void ExecuteModelAction(Action<Action<string, Exception>> action, Action<string> success, Func<string, Exception, bool> error, bool deferredOperation = false)
        {
            ExecuteModelActionInternal(action, success, error, deferredOperation);
        }

        internal void HandleGenericError(Exception exception)
        {
            // Web errors are examined before the UiOperations check; HandleWebExceptionError does
            // its own null check.
            var error = false;
            if (exception is WebException)
            {
                error = HandleWebExceptionError(exception as WebException);
            }
            if (UiOperations == null)
            {
                return;
            }
            if (exception is NotImplementedException)
            {
                UiOperations.InvokeActionOnUiThread(() => UiOperations.ShowMessage(DisplayErrors.NotImplemented));
                error = true;
            }
            if (error)
            {
                return;
            }
            // Reached when nothing earlier handled the exception, including null exceptions and
            // web errors that HandleWebExceptionError declined.
            UiOperations.InvokeActionOnUiThread(() => UiOperations.ShowMessage(DisplayErrors.NotFound));
        }

        public void HandleLoginRequiredError()
        {
            if (UiOperations == null)
            {
                return;
            }
            UiOperations.EndSession();
        }

        /// <summary>
        /// Equals compares by value or by overridden equality. forceChange raises the notification
        /// even when the value is unchanged. Returns true only when the value was stored.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = null, bool forceChange = false)
        {
            if (Equals(storage, value) && !forceChange)
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void ExecuteModelActionInternal<TResponse>(Action<Action<TResponse, Exception>> action,
                                                   Action<TResponse> success, Func<TResponse, Exception, bool> error,
                                                   bool deferredOperation = false)
        {
            // With deferredOperation set, both the increment here and the decrement in the
            // callback are skipped, so the pair stays balanced.
            if (!deferredOperation)
                IncrementRunningOperationCount();
            action(delegate(TResponse response, Exception exception)
            {
                if (!deferredOperation)
                    DecrementRunningOperationCount();
                // A response is valid if it is a ResponseBase with IsValid, or a non-empty string.
                // An empty string counts as invalid and goes down the error path.
                var validResponse = (response is ResponseBase && (response as ResponseBase).IsValid) ||
                                    (response is string && !string.IsNullOrEmpty(response.ToString()));
                // Success requires no exception, a non-null response and validity; the early
                // return keeps the error routing below from running.
                if (exception == null && response != null)
                {
                    if (validResponse)
                    {
                        success(response);
                        return;
                    }
                }

                // Without UiOperations, failures are ignored entirely and the caller's error
                // callback is never invoked.
                if (UiOperations != null)
                {
                    // A checkpoint can be signalled either by a ServerException message or by the
                    // Message of an invalid response. Both lead to the same validation page with
                    // their checkpoint URL.
                    if (exception is ServerException && exception.Message == "checkpoint_required")
                    {
                        var url = (exception as ServerException).CheckPointUrl;
                        ShowValidationUserPage(action, success, error, url, response, exception);
                    }
                    else if (response != null && !validResponse && response is ResponseBase && (response as ResponseBase).Message == "checkpoint_required")
                    {
                        var url = (response as ResponseBase).CheckPointUrl;
                        ShowValidationUserPage(action, success, error, url, response, exception);
                    }
                    else if (error == null || !error(response, exception))
                    {
                        UiOperations.HandleGenericError(exception);
                    }
                }
            });
        }

        /// <summary>
        /// Navigates to the validation page, passing the checkpoint URL and a completion callback.
        /// </summary>
        private void ShowValidationUserPage<TResponse>(Action<Action<TResponse, Exception>> action, Action<TResponse> success, Func<TResponse, Exception, bool> error, string url, TResponse response, Exception exception)
        {
            if (UiOperations == null)
            {
                return;
            }

            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/validateuserpage.xaml"), new Tuple<string, Action<bool>>(url, (canceled) =>
            {
                if (!canceled)
                {
                    // If the user did not cancel, the whole action is run again. The deferred flag
                    // is not passed, so the retry increments the counters even when the first call
                    // was deferred.
                    ExecuteModelActionInternal(action, success, error);
                    return;
                }

                // On cancel, the original response and exception go to the caller's error
                // callback, then to generic handling if the callback did not handle them.
                if (error == null || !error(response, exception))
                {
                    UiOperations.HandleGenericError(exception);
                }
            }));
        }

        private void GoBackAction(object obj)
        {
            if (UiOperations == null)
            {
                return;
            }
            // Navigating is set on the UI thread before GoBack so bindings can react to the
            // navigation.
            UiOperations.InvokeActionOnUiThread(() => Navigating = true);
            UiOperations.GoBack();
        }

        /// <summary>
        /// Returns true only when it has shown the not-found message. That happens for protocol
        /// errors with an HttpWebResponse whose status is 404, 500, 502, 503 or 504. For anything
        /// else HandleGenericError shows its own message.
        /// </summary>
        private bool HandleWebExceptionError(WebException error)
        {
            var handled = false;
            switch (error.Status)
            {
                case WebExceptionStatus.ProtocolError:
                    var response = error.Response as HttpWebResponse;
                    if (response != null)
                    {
                        switch (response.StatusCode)
                        {
                            case HttpStatusCode.NotFound:
                            case HttpStatusCode.InternalServerError:
                            case HttpStatusCode.BadGateway:
                            case HttpStatusCode.ServiceUnavailable:
                            case HttpStatusCode.GatewayTimeout:
                                if (UiOperations != null)
                                {
                                    UiOperations.InvokeActionOnUiThread(() => UiOperations.ShowMessage(DisplayErrors.NotFound));
                                    handled = true;
                                }
                                break;
                        }
                    }
                    break;
            }
            return handled;
        }

        protected void SendEnableAppBar()
        {
            // The null check avoids invoking an event with no subscribers; the sender is this view
            // model.
            if (EnableAppBar != null)
            {
                EnableAppBar(this, new EventArgs());
            }
        }

        #endregion
    }
}
