/*
 * Drives the sign-in screen. The sign-in command checks that a username and a password are filled
 * in, closes any existing session through the server, and then submits the credentials through the
 * base class's ExecuteModelAction with success and error callbacks. Rejected attempts are counted
 * so that the password visibility flag flips after the second rejection, and the password is
 * cleared each time. On success and on every error path, a first-seen notification timestamp is
 * written to local storage if none is stored yet.
 */
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.Logging;
using System;
using System.Windows.Input;

namespace Ralrazo.NewCore.ViewModels
{
    public class SignInViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private readonly ICommand backCommand;
        private readonly IWebClientHelper clientHelper;
        private readonly ILocalStorage localStorage;
        private readonly ICommand signInCommand;
        private string password;
        private string username;
        private bool passwordInvisible;
        /// <summary>
        /// Counts attempts the server rejected with a message. It only increments in
        /// HandleSignInError's first branch, and nothing shown resets it, so it spans the life of
        /// this view model.
        /// </summary>
        private int loginAttemptCount;
        private readonly ICommand forgotPasswordCommand;

        public bool PasswordInvisible
        {
            get { return this.passwordInvisible; }
            set { SetProperty(ref this.passwordInvisible, value, "PasswordInvisible"); }
        }

        public SignInViewModel(IWebClientHelper clientHelper, IRalrazoModel apiModel, ILocalStorage localStorage)
        {
            signInCommand = new DelegateCommand(SignInAction);
            backCommand = new DelegateCommand(GoBackAction);
            forgotPasswordCommand = new DelegateCommand(ForgotPasswordAction);
            this.clientHelper = clientHelper;
            this.apiModel = apiModel;
            this.localStorage = localStorage;
            this.PasswordInvisible = true;
            loginAttemptCount = 0;
        }

        private void ForgotPasswordAction(object obj)
        {
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/forgotpasswordpage.xaml"));
        }

        public ICommand SignInCommand
        {
            get { return signInCommand; }
        }

        public ICommand GoBackCommand
        {
            get { return backCommand; }
        }

        public ICommand ForgotPasswordCommand
        {
            get { return forgotPasswordCommand; }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value, "Password"); }
        }

        public string UserName
        {
            get { return username; }
            set { SetProperty(ref username, value, "UserName"); }
        }

        internal void SignInAction(object obj)
        {
            // Each validation failure re-enables the app bar before showing its message, so the
            // user can try again.
            if (string.IsNullOrEmpty(UserName))
            {
                this.UiOperations.EnableAppBar();

                this.UiOperations.ShowMessage(DisplayErrors.NoUsername);
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                this.UiOperations.EnableAppBar();

                this.UiOperations.ShowMessage(DisplayErrors.NoPassword);
                return;
            }

            // When already logged in, Login is called from the logout success callback, so
            // credentials are only sent after the previous session has closed. If the logout
            // fails, the app bar is re-enabled, a no-connection message is shown and no login is
            // attempted.
            if (apiModel.LoggedIn)
            {
                ExecuteModelAction<ResponseBase>(response =>
                    {
                        this.apiModel.Logout(response);
                    },
                    response =>
                    {
                        this.apiModel.LoggedIn = false;
                        Login();
                    }, (response, exception) =>
                    {
                        this.UiOperations.EnableAppBar();
                        ShowMessageControl(MessageDisplayType.Error, DisplayMessages.NoInternetConnection);
                        return true;
                    }, false);
            }
            else
            {
                Login();
            }
        }

        internal void GoBackAction(object obj)
        {
        }

        private void Login()
        {
            ExecuteModelAction<LoginResponse>(response =>
                { 
                    // Sends the username and password fields as they stand when this action runs.
                    this.apiModel.Login(clientHelper, username, password, response);
                }, 
                response =>
                {
                    // A successful login marks the model as logged in and records the first-seen
                    // notification time.
                    apiModel.LoggedIn = true;
                    RecordLastNotificationTime();
                }, HandleSignInError);
        }

        private bool HandleSignInError(LoginResponse result, Exception e)
        {
            var dontDisplayMessage = true;

            UiOperations.EnableAppBar();

            // This branch only applies when the server answered, reported the login as invalid and
            // gave a message to show. The other branches cover an exception, or no response at
            // all.
            if (result != null && !result.IsValid && !string.IsNullOrEmpty(result.Message))
            {
                this.ShowMessageControl(MessageDisplayType.Error, result.Message, false);
                loginAttemptCount++;
                // Worked example: after the first rejection the count is 1, 1 < 2 holds, and
                // PasswordInvisible stays true. After the second rejection the count is 2 and it
                // becomes false, and it stays false for every later rejection.
                PasswordInvisible = loginAttemptCount < 2 ? true : false;
                Password = "";//reset the password, to protect user's privacy
            }
            else if (e != null)
            {
                Logger.Error("Server error not handled");
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.NoInternetConnection);
            }
            else if (result == null)
            {
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.NoInternetConnection);
            }
            else
            {
                // This is reached when there is a response that is valid or has no message, with
                // no exception. It is the only path that returns false.
                dontDisplayMessage = false;
            }

            // Runs on every error path, including the one that returns false.
            RecordLastNotificationTime();
            return dontDisplayMessage;
        }

        private void RecordLastNotificationTime()
        {
            var date = DateTime.UtcNow;
            long seconds = UnixDateTimeConverter.ToUnixTimeAsSeconds(date);

            // The timestamp is written only when the key holds no value. A time stored by an
            // earlier sign-in therefore stays untouched.
            if (localStorage.GetValue("LastNotification") == null)
            {
                localStorage.SetValue("LastNotification", seconds);
            }
        }
    }
}
