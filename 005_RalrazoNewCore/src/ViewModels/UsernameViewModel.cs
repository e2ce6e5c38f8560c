/*
 * Base view model for forms that collect a username, full name, email and phone, each stored
 * through ViewModelBase.SetProperty under its own name. The three Check…Error methods test a field
 * with a regular expression, show at most one error through ShowMessageControl, and return true
 * when the value is rejected. CheckUserNameExists asks the model whether the username is free.
 * UserNameCallback then clears the busy flag, stores the answer and raises UsernameCheckedHandler.
 */
using System;
using System.Text.RegularExpressions;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.NewCore.ViewModels
{
    public abstract class UsernameViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private string email;
        private string fullName;
        private string phone;
        private bool showUsernameAllNumbersError;
        private bool showUsernameAlphanumericError;
        private string userName;
        private bool isCheckingUsername;
        private bool isUsernameAvailable;

        /// <summary>
        /// Public delegate field, invoked only when a non-null response arrives, with that
        /// response's IsAvailable value.
        /// </summary>
        public EventHandler<SelectedUsernameEventArgs> UsernameCheckedHandler;

        protected UsernameViewModel(IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
        }

        public IRalrazoModel ApiModel
        {
            get { return apiModel; }
        }

        public virtual string UserName
        {
            get { return userName; }
            set
            {
                SetProperty(ref userName, value, "UserName");
            }
        }

        public string FullName
        {
            get { return fullName; }
            set
            {
                SetProperty(ref fullName, value, "FullName");
            }
        }

        public bool IsCheckingUsername
        {
            get { return isCheckingUsername; }
            set
            {
                SetProperty(ref isCheckingUsername, value, "IsCheckingUsername");
            }
        }

        public bool IsUsernameAvailable
        {
            get { return isUsernameAvailable; }
            set
            {
                SetProperty(ref isUsernameAvailable, value, "IsUsernameAvailable");
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                SetProperty(ref email, value, "Email");
            }
        }

        public string Phone
        {
            get { return phone; }
            set
            {
                SetProperty(ref phone, value, "Phone");
            }
        }

        public bool ShowUsernameAlphanumericError
        {
            get { return showUsernameAlphanumericError; }
            set
            {
                SetProperty(ref showUsernameAlphanumericError, value, "ShowUsernameAlphanumericError");
            }
        }

        public bool ShowUsernameAllNumbersError
        {
            get { return showUsernameAllNumbersError; }
            set
            {
                SetProperty(ref showUsernameAllNumbersError, value, "ShowUsernameAllNumbersError");
            }
        }

        public bool CheckEmailError()
        {
            var emailRegex = new Regex(@"(\w[-._\w]*\w@\w[-._\w]*\w\.\w{2,3})");

            // Null or empty counts as an error, so an email is required.
            if (string.IsNullOrEmpty(Email) || (!emailRegex.IsMatch(Email)))
            {
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.EmailError);
                return true;
            }
            return false;
        }

        public bool CheckUsernameError()
        {
            // Anchored at both ends: one or more ASCII letters, digits or underscores and nothing
            // else.
            var alphanumericRegex = new Regex(@"^[a-zA-Z0-9_]+$");
            var allNumbersRegex = new Regex(@"^[0-9]+$");

            // Runs before the alphanumeric test because '12345' also matches that pattern and
            // would otherwise pass.
            if (!string.IsNullOrEmpty(UserName) && allNumbersRegex.IsMatch(UserName))
            {
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.UsernameAllNumbersError);
                return true;
            }

            // Null, empty, or any other character such as a space or '.' gives
            // UsernameAlphanumericError; 'john_doe' passes both tests.
            if (string.IsNullOrEmpty(UserName) || (!alphanumericRegex.IsMatch(UserName)))
            {
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.UsernameAlphanumericError);
                return true;
            }

            return false;
        }

        protected bool CheckPhoneError()
        {
            var phoneRegex = new Regex(@"^([0-9\(\)\/\+ \-]*)$");

            // The pattern allows digits, parentheses, slash, plus, space and dash in any number.
            // An empty phone is allowed, so '+1 (555) 010-0000' passes and 'abc' fails.
            if ((!string.IsNullOrEmpty(Phone)) && (!phoneRegex.IsMatch(Phone)))
            {
                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.PhoneError);
                return true;
            }
            return false;
        }

        public void CheckUserNameExists()
        {
            // With an empty name or no network nothing happens, and both flags keep their values.
            if (!string.IsNullOrEmpty(UserName))
            {
                if (UiOperations.NetworkAvailable)
                {
                    // Set before the request; UserNameCallback clears it first on every reply.
                    IsCheckingUsername = true;
                    apiModel.CheckUsername(UserName, UserNameCallback);
                }
            }
        }

        private void UserNameCallback(CheckUsernameResponse response, Exception exception)
        {
            IsCheckingUsername = false;
            // Only the response is checked. A null one counts as failure whatever the exception,
            // and a non-null one is used even if an exception came too.
            if (response != null)
            {
                IsUsernameAvailable = response.IsAvailable;
                if (UsernameCheckedHandler != null)
                {
                    UsernameCheckedHandler(this, new SelectedUsernameEventArgs { IsUsernameAvailable = response.IsAvailable });
                }
            }
            else
            {
                // Failure marks the name unavailable and logs it, but shows no message and does
                // not raise UsernameCheckedHandler.
                IsUsernameAvailable = false;
                Logger.Error("Server error not handled", "UserNameCallback", "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\ViewModels\\UsernameViewModel.cs", 261);
            }
        }
    }

    public class SelectedUsernameEventArgs : EventArgs
    {
        public bool IsUsernameAvailable { get; set; }
    }

}
