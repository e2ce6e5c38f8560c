/*
 * The base page for the app's phone pages, implementing IUiOperations so view models can drive
 * navigation, dialogs, the clipboard and the application bar through the page shown. When a page
 * is navigated to, it registers itself as the current page and records its URI parameter. It then
 * builds the application bar once, inserts the error toast and calls the OnPageNavigated hook.
 * Parameters in NavigationExtension are kept in step with the phone back stack: added on forward
 * navigation, deleted on back, and removed or cleared together with back entries. Calls that touch
 * the UI mostly go through InvokeActionOnUiThread, so view models may call from background
 * threads.
 */
namespace Ralrazo.Views
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.Tasks;
    using Ralrazo.Localization;
    using Ralrazo.Navigation;
    using Ralrazo.Utilities;
    using Ralrazo.NewCore;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.Navigation;
    using Ralrazo.NewCore.ViewModels;

    /// <summary>
    /// Base of the app's pages: keeps the page parameters, hands the view models the page as their
    /// IUiOperations, builds the application bar and shows messages.
    /// </summary>
    public class RalrazoPage : PhoneApplicationPage, IUiOperations
    {
        /// <summary>
        /// Fixed for the page's life; only the derived page's constructor sets it.
        /// </summary>
        private readonly bool hasPhotoHeader;
        private ViewModelBase viewModel;

        /// <summary>
        /// Protected, so only derived pages construct it.
        /// </summary>
        protected RalrazoPage(bool hasPhotoHeader)
        {
            this.hasPhotoHeader = hasPhotoHeader;
        }

        public event NetworkStateChangeHandler NetworkChanged;

        /// <summary>
        /// Static, so code without a page instance can reach the deployment's dispatcher.
        /// </summary>
        public static Dispatcher CurrentDispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        public ViewModelBase ViewModel
        {
            get
            {
                return this.viewModel;
            }

            set
            {
                // Keeping the field and DataContext in step happens only here; setting DataContext
                // directly would leave ViewModel pointing at the old model.
                this.viewModel = value;
                this.DataContext = value;
            }
        }

        public bool NetworkAvailable
        {
            // Returns true whatever the actual connectivity.
            get { return true; }
        }

        protected Grid ErrorToast { get; set; }

        protected TextBlock ErrorToastTextBlock { get; set; }

        protected bool IsPopupShowing
        {
            // Reads the app-wide flag, so a popup opened by any page counts.
            get { return App.IsPopupActive; }
        }

        public static ApplicationBarMenuItem CreateApplicationBarMenuItem(string text)
        {
            return new ApplicationBarMenuItem(text);
        }

        protected static ApplicationBarIconButton CreateApplicationBarIconButton(string text, Uri icon)
        {
            return new ApplicationBarIconButton(icon) { Text = text };
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The base call runs first; the steps below rely on the navigation having completed.
            base.OnNavigatedTo(e);

            // The view models reach the page that is shown through CurrentPage.
            CurrentPage.SetCurrentPage(this);

            // The page's entry holds the param it was opened with, so it has it again when shown
            // by back; a deep link's page, with none, takes the one its URI carries.
            if (e.NavigationMode == NavigationMode.New)
            {
                NavigationExtension.AddPage(this, e.Uri);
            }

            // Read for every navigation mode, New or Back, so OnPageNavigated receives the
            // parameter either way.
            object param = NavigationExtension.GetParam(e.Uri);

            // The bar is built only once per page instance, so a second OnNavigatedTo on the same
            // instance does not add its buttons again.
            if (this.ApplicationBar == null)
            {
                this.ApplicationBar = new ApplicationBar();
                // Derived pages add their items first; the search button is appended after them.
                this.CreateApplicationBarItems();
                if (this.ShouldShowSearch())
                {
                    ApplicationBarIconButton search = CreateApplicationBarIconButton(StringLibrary.AppBar_Search, new Uri("/Assets/AppBar/search.png", UriKind.Relative));
                    // Going through NavigateTo stores a null parameter for the search page's URI.
                    search.Click += (sender, args) => this.NavigateTo(NavigationUtility.GetNavigationUri("/views/searchpage.xaml"));
                    this.ApplicationBar.Buttons.Add(search);
                }
            }

            // Called on every navigation and its result ignored; a derived page that sets
            // ErrorToast and ErrorToastTextBlock here makes ShowErrorMessage use the inline toast.
            this.InsertErrorToast();
            // Runs last, so overrides find the application bar and the toast already in place.
            this.OnPageNavigated(e, param);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // A page left by the back key is gone; its parameters go with it.
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Only the back key deletes; a forward navigation leaves the page in the back
                // stack, so its parameter must stay.
                NavigationExtension.DeleteParam();
            }
        }

        protected virtual void OnPageNavigated(NavigationEventArgs e, object param)
        {
        }

        protected virtual void CreateApplicationBarItems()
        {
        }

        protected virtual void RefreshPage()
        {
        }

        protected virtual bool InsertErrorToast()
        {
            return false;
        }

        protected virtual bool ShouldShowSearch()
        {
            return false;
        }

        protected void ClearPhoneBackStack()
        {
            // RemoveBackEntry returns null once the stack is empty, so the loop pops every entry.
            while (this.NavigationService.RemoveBackEntry() != null)
            {
            }

            // The parameter store is emptied afterwards, so it matches the now-empty back stack.
            NavigationExtension.ClearParams();
        }

        protected void RemoveBackEntry()
        {
            // One phone entry and its parameter are removed together, keeping the two stacks
            // aligned.
            this.NavigationService.RemoveBackEntry();
            NavigationExtension.RemoveBackEntry();
        }

        public void ClearImages()
        {
        }

        public virtual void ReceivedBackParam(object param)
        {
        }

        public virtual void ReceivedMessageToDisplay(string message, MessageType type)
        {
            // Messages from view models go to ShowMessage, so every type shows as a plain message
            // box.
            this.ShowMessage(message, type);
        }

        public virtual void ScrollToBottom()
        {
        }

        public virtual void FeedLoadingStarted(MainPageFeeds feed = MainPageFeeds.None)
        {
        }

        public virtual void FeedLoadingFinished(MainPageFeeds feed = MainPageFeeds.None)
        {
        }

        public virtual void EnableAppBar()
        {
            // Marshalled because view models may call this from a background thread, such as a
            // request callback.
            this.InvokeActionOnUiThread(() => this.SetAppBarEnabled(true));
        }

        public virtual void DisableAppBar()
        {
            this.InvokeActionOnUiThread(() => this.SetAppBarEnabled(false));
        }

        public void EnableApplicationBar()
        {
            // Alias of EnableAppBar, so overrides of EnableAppBar apply here too.
            this.EnableAppBar();
        }

        public void DisableApplicationBar()
        {
            this.DisableAppBar();
        }

        public void NavigateTo(Uri uri, object queryParams = null, string differentiator = null)
        {
            this.InvokeActionOnUiThread(() =>
            {
                // The parameter is registered before Navigate, so the target page's OnNavigatedTo
                // can find it by URI; both steps run in the one UI action to keep that order.
                NavigationExtension.AddParam(queryParams, uri);
                this.NavigationService.Navigate(uri);
            });
        }

        public bool GoBack()
        {
            // CanGoBack is checked on the calling thread; true means only that the back navigation
            // was scheduled, not that it has happened.
            if (!this.NavigationService.CanGoBack)
            {
                return false;
            }

            this.InvokeActionOnUiThread(() => this.NavigationService.GoBack());
            return true;
        }

        public void GoToHome(bool showAnimation = false)
        {
            // Navigates forward to the main page, adding a back entry rather than going back to
            // it.
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/mainpage.xaml"));
        }

        public void NavigateToWelcome()
        {
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/welcomepage.xaml"));
        }

        public void ClearEntireBackStack()
        {
            this.InvokeActionOnUiThread(() => this.ClearPhoneBackStack());
        }

        public void EndSession()
        {
            // The local session is cleared before navigation; the back stack is left as it is.
            App.ApiModel.LogoutLocally();
            this.NavigateToWelcome();
        }

        public void InvokeWebBrowser(string uri)
        {
            // The string must be an absolute URI; otherwise the Uri constructor throws inside the
            // UI action.
            this.InvokeActionOnUiThread(() => new WebBrowserTask { Uri = new Uri(uri, UriKind.Absolute) }.Show());
        }

        /// <summary>
        /// Offers the photo to the phone's share sheet.
        /// </summary>
        public void InvokeSharePhoto(Uri photoUri)
        {
            this.InvokeActionOnUiThread(() => new PhotoSharer().SharePhoto(photoUri));
        }

        public void InvokeActionOnUiThread(Action action)
        {
            // On the UI thread the action runs synchronously, so its effect is visible before this
            // returns; otherwise it is queued and this returns at once.
            if (this.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread once the delay has passed.
        /// </summary>
        public void InvokeActionOnUiThread(Action action, double delaySeconds)
        {
            // Always queued through BeginInvoke, even from the UI thread; for example, 1.5 becomes
            // a 1.5-second delay, after which the action is queued.
            Task.Delay(TimeSpan.FromSeconds(delaySeconds)).ContinueWith(delay => this.Dispatcher.BeginInvoke(action));
        }

        public void InvokeActionOnUiThread(Task task)
        {
            // Only the Start call is marshalled; the task's body runs wherever its scheduler
            // places it.
            this.InvokeActionOnUiThread(() => task.Start());
        }

        public void FocusView()
        {
            this.InvokeActionOnUiThread(() => this.Focus());
        }

        public void ShowMessage(string message, MessageType type = MessageType.Notification)
        {
            this.InvokeActionOnUiThread(() => MessageBox.Show(message));
        }

        public void ShowMessage(DisplayErrors errorNumber)
        {
            // The error number is turned into text by GetErrorText.
            this.ShowMessage(GetErrorText(errorNumber), MessageType.Error);
        }

        public void ShowErrorMessage(string message)
        {
            this.InvokeActionOnUiThread(() =>
            {
                // The toast is used only when a derived page set the text block; such a page must
                // also set ErrorToast, which is shown here.
                if (this.ErrorToastTextBlock != null)
                {
                    this.ErrorToastTextBlock.Text = message;
                    this.ErrorToast.Visibility = Visibility.Visible;
                }
                else
                {
                    // Without a toast, the error appears as a titled dialog.
                    MessageBox.Show(message, StringLibrary.ERROR_ErrorTitle, MessageBoxButton.OK);
                }
            });
        }

        public void ShowGenericError()
        {
            this.ShowMessage(DisplayErrors.GenericError);
        }

        public void HandleGenericError(Exception ex)
        {
            this.ShowMessage(DisplayErrors.GenericError);
        }

        public bool ShowMessageWithButtons(string message, string caption, object buttons)
        {
            // buttons must be a boxed MessageBoxButton, or the cast throws; this runs on the
            // calling thread and returns true only for OK.
            return MessageBox.Show(message, caption, (MessageBoxButton)buttons) == MessageBoxResult.OK;
        }

        public bool ShowRegisterEmailMessage(string emailAddress)
        {
            // The dialog shows the check-email text, a line break, then the address.
            return this.Confirm(string.Format("{0}\n{1}", StringLibrary.Register_CheckEmailDialog, emailAddress), StringLibrary.Register_CheckEmailDialogTitle);
        }

        public void ShowPasswordResetConfirmationMessage()
        {
            this.ShowMessage(StringLibrary.ResetPassword_Button_ResetEmailSentDescription);
        }

        public void EmailNotSentMessageBox()
        {
            this.ShowMessage(StringLibrary.Reset_Password_Not_Sent_Message);
        }

        public string GetMessageText(DisplayMessages displayMessage)
        {
            // Some values share a text, such as the two password-length cases and the two
            // server-error cases; any value not listed gets the default message.
            switch (displayMessage)
            {
                case DisplayMessages.FeedLoadFailed:
                    return StringLibrary.ERROR_FeedLoadFailed;
                case DisplayMessages.ChangePasswordFailed:
                    return StringLibrary.ERROR_ChangePassword_Failed;
                case DisplayMessages.ChangePasswordOldPasswordMissing:
                    return StringLibrary.ERROR_ChangePassword_OldPasswordMissing;
                case DisplayMessages.ChangePasswordNoNetwork:
                    return StringLibrary.ERROR_ChangePassword_NoNetwork;
                case DisplayMessages.ChangePasswordNewPasswordMatchesOld:
                    return StringLibrary.ERROR_ChangePassword_NewPasswordMatchesOld;
                case DisplayMessages.ChangePasswordPasswordTooShort:
                case DisplayMessages.InvalidPasswordLength:
                    return StringLibrary.ERROR_ChangePassword_PasswordTooShort;
                case DisplayMessages.ChangePasswordPasswordsDoNotMatch:
                    return StringLibrary.ERROR_ChangePassword_PasswordsDoNotMatch;
                case DisplayMessages.ChangePasswordPreviousPasswordSpecified:
                    return StringLibrary.ERROR_ChangePassword_PreviousPasswordSpecified;
                case DisplayMessages.ChangePasswordSuccess:
                    return StringLibrary.ERROR_ChangePassword_Success;
                case DisplayMessages.PasswordError:
                    return StringLibrary.ERROR_EditProfile_PasswordErrorMessage;
                case DisplayMessages.UsernameExists:
                    return StringLibrary.ERROR_EditProfile_UsernameExistsErrorMessage;
                case DisplayMessages.UsernameAllNumbersError:
                    return StringLibrary.ERROR_EditProfile_UsernameNumberErrorMessage;
                case DisplayMessages.UsernameAlphanumericError:
                    return StringLibrary.ERROR_EditProfile_UsernameAlphanumericErrorMessage;
                case DisplayMessages.EmailExists:
                    return StringLibrary.ERROR_EditProfile_EmailExistsErrorMessage;
                case DisplayMessages.EmailError:
                    return StringLibrary.ERROR_EditProfile_EmailErrorMessage;
                case DisplayMessages.PhoneError:
                    return StringLibrary.ERROR_EditProfile_PhoneErrorMessage;
                case DisplayMessages.UrlError:
                    return StringLibrary.ERROR_EditProfile_UrlErrorMessage;
                case DisplayMessages.ImageFailedError:
                    return StringLibrary.ERROR_EditProfile_ImageFailedText;
                case DisplayMessages.CommentsLoadFailed:
                    return StringLibrary.ERROR_Comments_LoadFailed;
                case DisplayMessages.CommentsCantDelete:
                    return StringLibrary.ERROR_Comments_CantDelete;
                case DisplayMessages.FollowingLoadUsersFailed:
                    return StringLibrary.ERROR_Following_LoadUsersFailed;
                case DisplayMessages.ResetPasswordNoResults:
                    return StringLibrary.ERROR_ResetPassword_NoResults;
                case DisplayMessages.CouldntLoadPhoto:
                    return StringLibrary.ERROR_Photos_Error;
                case DisplayMessages.NoInternetConnection:
                    return StringLibrary.ERROR_NoInternetConnection;
                case DisplayMessages.CouldntLoadSearchResults:
                    return StringLibrary.ERROR_Explore_Search_Error;
                case DisplayMessages.PhotoLinkCopiedToClipboard:
                    return StringLibrary.PhotoLinkCopiedToClipboard;
                case DisplayMessages.Register_ServerError:
                case DisplayMessages.ServerErrorMessage:
                    return StringLibrary.ERROR_RequestFailed;
                default:
                    return StringLibrary.ERROR_Default_Message;
            }
        }

        public string GetFriendRequestsHeader()
        {
            return StringLibrary.News_Friend_Requests;
        }

        public string GetActivityHeader()
        {
            return StringLibrary.News_Activity;
        }

        public void CopyToClipboard(string text)
        {
            this.InvokeActionOnUiThread(() => Clipboard.SetText(text));
        }

        /// <summary>
        /// The people one follows are the ones the @-mention autocomplete offers.
        /// </summary>
        public void FollowUser(User user)
        {
            // user must not be null; the user is added only if no cached entry found by the
            // username filter has the same id, so following twice adds no duplicate.
            if (!AutocompleteUserCacheManager.Instance.FilterAutocompleteUsers(user.Username).Any(known => known.UserId == user.Key))
            {
                AutocompleteUserCacheManager.Instance.AddUser(user);
            }
        }

        public void UnfollowUser(User user)
        {
            // Unfollowing removes the user from the autocomplete cache again.
            AutocompleteUserCacheManager.Instance.DeleteUser(user);
        }

        /// <summary>
        /// A photo was posted: the page shows its data again, with the new post in it.
        /// </summary>
        public void OnUploadSuccess()
        {
            // Queued on the UI thread because the upload may finish on a background thread.
            this.InvokeActionOnUiThread(() => this.RefreshPage());
        }

        /// <summary>
        /// A photo one is tagged in: offers to hide it from one's profile, or to show it again.
        /// </summary>
        public void ShowPhotoOfYouOptions(IFeedItemPresenter feedItemPresenter, ViewModelBase viewModel)
        {
            // Anything other than a feed item view model is ignored without a dialog.
            var item = viewModel as FeedItemViewModel;
            if (item == null)
            {
                return;
            }

            // The current state chooses the offer: for example, shown true asks to hide, and
            // accepting sets the review to false.
            bool shown = item.Item.PhotoOfYou;
            if (this.Confirm(shown ? StringLibrary.Photo_of_You_Options_Hide_from_my_Profile : StringLibrary.Photo_of_You_Options_Show_in_my_Profile, StringLibrary.Photo_Of_You_Options))
            {
                item.SetUserTagReview(!shown);
                // The presenter is optional; it is updated only after the user accepts.
                if (feedItemPresenter != null)
                {
                    feedItemPresenter.UpdateTagUi();
                }
            }
        }

        public bool ShowDeleteMessage()
        {
            return this.Confirm(StringLibrary.Delete_Message_Content, StringLibrary.Delete_Message_Title);
        }

        public bool ShowDeleteCommentMessage()
        {
            return this.Confirm(StringLibrary.Delete_Comment_Message, StringLibrary.Delete_Message_Title);
        }

        public bool ShowCommentPostFailedMessage()
        {
            return this.Confirm(StringLibrary.ERROR_RequestFailed, StringLibrary.ERROR_ErrorTitle);
        }

        public bool ShowBlockUserMessage()
        {
            return this.Confirm(StringLibrary.BlockUserCheck, StringLibrary.BlockUser_Block);
        }

        public bool ShowUnblockUserMessage()
        {
            return this.Confirm(StringLibrary.BlockUserCheck, StringLibrary.BlockUser_Unblock);
        }

        public void ShowBlockConfirmation()
        {
            this.ShowMessage(StringLibrary.BlockUser_UserBlocked_Message);
        }

        public void ShowUnblockConfirmation()
        {
            this.ShowMessage(StringLibrary.BlockUser_UserUnblocked_Message);
        }

        public bool ShowRemoveTagMessage()
        {
            return this.Confirm(StringLibrary.Remove_Tag_Dialog_Message, StringLibrary.Remove_Tag_Dialog_Caption);
        }

        private static string GetErrorText(DisplayErrors errorNumber)
        {
            // The two network-unavailable values share one text; any value not listed gets the
            // default message.
            switch (errorNumber)
            {
                case DisplayErrors.NetworkUnavailable:
                case DisplayErrors.RegisterNetworkUnavailable:
                    return StringLibrary.ERROR_NoInternetConnection;
                case DisplayErrors.SignInNetworkUnavailable:
                    return StringLibrary.ERROR_SignIn_NoNetworkMessage;
                case DisplayErrors.NotFound:
                    return StringLibrary.ERROR_NotFound_Message;
                case DisplayErrors.NotImplemented:
                    return StringLibrary.ERROR_NotImplemented_Message;
                case DisplayErrors.SearchResultError:
                    return StringLibrary.ERROR_Explore_Search_Error;
                case DisplayErrors.NoUsername:
                    return StringLibrary.SignInNative_Dialog_NoUsername;
                case DisplayErrors.NoPassword:
                    return StringLibrary.SignInNative_Dialog_NoPassword;
                case DisplayErrors.NoEmail:
                    return StringLibrary.Register_NoEmailDialog;
                default:
                    return StringLibrary.ERROR_Default_Message;
            }
        }

        private bool Confirm(string message, string caption)
        {
            // A blocking OK/Cancel dialog; Cancel or dismissing it yields false.
            return MessageBox.Show(message, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }

        private void SetAppBarEnabled(bool enabled)
        {
            // A page whose bar was never built is left alone.
            if (this.ApplicationBar == null)
            {
                return;
            }

            // Every button must be an ApplicationBarIconButton; menu items are not changed.
            foreach (object button in this.ApplicationBar.Buttons)
            {
                ((ApplicationBarIconButton)button).IsEnabled = enabled;
            }
        }
    }
}
