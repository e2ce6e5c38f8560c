/*
 * Backs a change-password screen: the bound OldPassword, NewPassword and ConfirmPassword values
 * are checked locally by CheckForErrors when ChangePasswordButtonCommand fires, and a request goes
 * through apiModel inside ExecuteModelAction only if that check passes. Token picks the server
 * call: with no token the old password proves the user, otherwise UserId and Token are sent in its
 * place. Failures are reported through ShowMessageControl, using the exception text first, then
 * the server's message, then a fixed fallback. ClearValues empties the three password fields
 * between uses.
 */
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;
using System;
using System.Windows.Input;

namespace Ralrazo.NewCore
{
    public class ChangePasswordViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private readonly ICommand changePasswordButtonCommand;

        private string confirmPassword;
        private string newPassword;
        private string oldPassword;
        /// <summary>
        /// userId and token are read directly by the token-based ChangePassword call, so setting
        /// UserId and Token before the command runs selects that path.
        /// </summary>
        private string userId;
        private string token;
        private IWebClientHelper clientHelper;
        private User user;

        public ChangePasswordViewModel(
            IWebClientHelper clientHelper,
            IUiOperations uiOperations,
            IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
            this.clientHelper = clientHelper;

            // The command is built once here; ChangePasswordAction receives the command parameter
            // but does not read it.
            changePasswordButtonCommand = new DelegateCommand(ChangePasswordAction);
        }

        public ICommand ChangePasswordButtonCommand
        {
            get
            {
                return changePasswordButtonCommand;
            }
        }

        public string OldPassword
        {
            get
            {
                return oldPassword;
            }
            set
            {
                SetProperty(ref oldPassword, value);
            }
        }

        public string NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                SetProperty(ref newPassword, value);
            }
        }

        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                SetProperty(ref userId, value);
            }
        }

        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                SetProperty(ref token, value);
            }
        }

        public User User
        {
            get
            {
                return user;
            }
            set
            {
                SetProperty(ref user, value);
            }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { SetProperty(ref confirmPassword, value); }
        }

        public ICommand ChangedPasswordEvent { get; set; }

        /// <summary>
        /// Sets the three password fields to null through their setters, so bound views are
        /// notified and emptied, then forces a garbage collection.
        /// </summary>
        public void ClearValues()
        {
            OldPassword = null;
            NewPassword = null;
            ConfirmPassword = null;
            GC.Collect();
        }


        private void ChangePasswordAction(object obj)
        {
            // Validation runs in submit mode; any failure has already shown its message, so no
            // request is sent.
            if (CheckForErrors(true))
            {
                return;
            }

            // The empty second delegate means nothing is shown from here after a successful
            // change; the third delegate reports errors.
            ExecuteModelAction<ResponseBase>(
                response =>
                {
                    // Without a token the change is verified by the old password.
                    if (Token == null)
                        apiModel.ChangePassword(clientHelper, OldPassword, NewPassword, ConfirmPassword, response);
                    else
                        apiModel.ChangePassword(clientHelper, NewPassword, ConfirmPassword, userId, token, response);
                },

                response =>
                {
                },

                (response, exception) =>
                {
                    // Messages are picked in order: exception text first, then the server response
                    // message, and only when both are empty the generic ChangePasswordFailed text
                    // plus a log entry.
                    if (exception != null && !string.IsNullOrEmpty(exception.Message))
                    {
                        ShowMessageControl(MessageDisplayType.Error, exception.Message);
                    }
                    else if (response != null && !string.IsNullOrEmpty(response.Message))
                    {
                        ShowMessageControl(MessageDisplayType.Error, response.Message);
                    }
                    else
                    {
                        ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordFailed);
                        Logger.Error("Server error not handled");
                    }

                    return true;
                });
        }

        /// <summary>
        /// Returns true when a problem is found and shows a message for the first failed check
        /// only. Submit mode checks, in order: old password present (skipped when Token is set),
        /// new differs from old, new has at least 6 characters, confirmation matches; e.g.
        /// NewPassword "abc12" fails on length, and "abc123" with ConfirmPassword "abc124" fails on
        /// matching.
        /// </summary>
        private bool CheckForErrors(bool submitting = false)
        {
            var result = false;

            if (submitting)
            {
                if (string.IsNullOrEmpty(OldPassword) && Token == null)
                {
                    result = true;
                    ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordOldPasswordMissing);
                }
                else
                {
                    // With a Token set and OldPassword null, a null NewPassword also equals
                    // OldPassword, so that case shows the matches-old message rather than
                    // too-short.
                    if (OldPassword == NewPassword)
                    {
                        result = true;
                        ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordNewPasswordMatchesOld);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(NewPassword) || NewPassword.Length < 6)
                        {
                            result = true;
                            ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordPasswordTooShort);
                        }
                        else
                        {
                            if (NewPassword != ConfirmPassword)
                            {
                                result = true;
                                ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordPasswordsDoNotMatch);
                            }
                        }
                    }
                }
            }
            else
            {
                // Outside submit mode nothing is reported until NewPassword has text, and the
                // match check waits until ConfirmPassword has text too.
                if (!string.IsNullOrEmpty(NewPassword))
                {
                    if (NewPassword.Length < 6)
                    {
                        result = true;
                        ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordPasswordTooShort);
                    }
                    else if (!string.IsNullOrEmpty(ConfirmPassword))
                    {
                        if (NewPassword != ConfirmPassword)
                        {
                            result = true;
                            ShowMessageControl(MessageDisplayType.Error, DisplayMessages.ChangePasswordPasswordsDoNotMatch);
                        }
                    }
                }
            }

            return result;
        }
    }
}
