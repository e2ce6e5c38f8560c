/*
 * SaveData checks the phone number, then sends a profile that keeps the signed-in user's username,
 * e-mail and gender, and sets the first name and phone from this page. On success the current user
 * is read again and the app goes on; on failure the app bar comes back with the server's message
 * or a no-connection message.
 */
namespace Ralrazo.ViewModels
{
    using Ralrazo.NewCore;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Navigation;
    using Ralrazo.NewCore.ViewModels;

    /// <summary>
    /// The name and phone number a new user may add to the profile right after signing up.
    /// </summary>
    public class OptionalRegistrationViewModel : UsernameViewModel
    {
        public OptionalRegistrationViewModel()
            : base(App.ApiModel)
        {
        }

        /// <summary>
        /// Another name for FullName from the base class, so both read and write the same value.
        /// </summary>
        public string Name
        {
            get { return this.FullName; }
            set { this.FullName = value; }
        }

        /// <summary>
        /// Saves the name and phone number to the profile, then goes on to finding friends.
        /// </summary>
        public void SaveData()
        {
            // On a bad phone number nothing is sent; the app bar comes back so the user can try
            // again.
            if (this.CheckPhoneError())
            {
                this.UiOperations.EnableAppBar();
                return;
            }

            User user = this.ApiModel.GetCurrentUserInfo();
            CoreProfile profile = new CoreProfile
            {
                Username = user.Username,
                Email = user.Email,
                Gender = user.Gender,
                FirstName = this.FullName,
                PhoneNumber = this.Phone
            };

            this.ExecuteModelAction<UserResponse>(
                response => this.ApiModel.UpdateProfile(profile, response),
                response =>
                {
                    // Re-reads the signed-in user so the copy other pages read holds the new name
                    // and phone before navigating.
                    this.ApiModel.GetCurrentUserInfo(true);
                    this.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/NuxFindFriendsPage.xaml"));
                },
                (response, exception) =>
                {
                    this.UiOperations.EnableAppBar();
                    // The server's message is shown when it sent one; an empty or missing response
                    // falls back to the no-connection text.
                    this.ShowMessageControl(MessageDisplayType.Error, response != null && !string.IsNullOrEmpty(response.Message) ? response.Message : this.UiOperations.GetMessageText(DisplayMessages.NoInternetConnection), true);
                    return true;
                });
        }
    }
}
