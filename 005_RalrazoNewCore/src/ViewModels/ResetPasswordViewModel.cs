/*
 * Requests a password-reset email, identifying the account either by a known User or by an email
 * address, whichever constructor was used. RequestEmailCommand runs RequestEmailAction through
 * ExecuteModelAction. On success it marks EmailSent and moves to the welcome page with a cleared
 * back stack, and on failure it logs the error and shows a message box on the UI thread.
 */
namespace Ralrazo.NewCore.ViewModels
{
    using System.Globalization;
    using System.Windows.Input;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.Logging;
    using Navigation;

    public class ResetPasswordViewModel: ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private readonly ICommand requestEmailCommand;
        private User user;
        private string email;
        private bool emailSent;

        /// <summary>
        /// True only when the User constructor was used or User was later set; the view can use it
        /// to choose between showing the account and asking for an email.
        /// </summary>
        public bool HasUserDetails {
            get { return user != null; }
        }

        /// <summary>
        /// Both constructors create the same command; they differ only in which identifier is
        /// filled in.
        /// </summary>
        public ResetPasswordViewModel(IRalrazoModel apiModel, User user)
        {
            this.user = user;
            this.apiModel = apiModel;
            requestEmailCommand = new DelegateCommand(RequestEmailAction);
        }

        public ResetPasswordViewModel(IRalrazoModel apiModel, string email)
        {
            this.email = email;
            this.apiModel = apiModel;
            requestEmailCommand = new DelegateCommand(RequestEmailAction);
        }

        public ICommand RequestEmailCommand
        {
            get
            {
                return requestEmailCommand;
            }
        }

        public User User
        {
            get { return user; }
            set { SetProperty(ref user, value); }
        }

        public bool EmailSent
        {
            get { return emailSent; }
            set { SetProperty(ref emailSent, value); }
        }

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        private void RequestEmailAction(object obj)
        {
            ExecuteModelAction<ResponseBase>(response =>
            {
                    // Exactly one identifier is sent: the user key formatted with invariant
                    // culture (for example 12345 becomes "12345"), otherwise the email, with the
                    // other argument null.
                    if (user != null)
                    {
                        apiModel.SendPasswordReset(user.Key.ToString(CultureInfo.InvariantCulture), null, response);
                    }
                    else
                    {
                        apiModel.SendPasswordReset(null, email, response);
                    }
            }, (response => {
                EmailSent = true;
                // The back stack is cleared before navigating, and the confirmation message is
                // queued first, all in one UI-thread action.
                UiOperations.InvokeActionOnUiThread(() =>
                {
                    UiOperations.ShowPasswordResetConfirmationMessage();
                    UiOperations.ClearEntireBackStack(); 
                    UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/welcomepage.xaml"));
                });
            }), (response, exception) =>
            {
                Logger.Error("Server error not handled");
                UiOperations.InvokeActionOnUiThread(() => {
                    UiOperations.EmailNotSentMessageBox();   
                });

                // Unlike the handlers in the report view model, which return false, this error
                // handler returns true after showing its own message.
                return true;
            });
        }
    }
}
