/*
 * Reset-password page reached from a profile. The navigation parameter is either a User, whose
 * picture is also shown, or a string; either one seeds a reset-password view model that is created
 * once. From here the user can request a reset email through the view model's command, or verify a
 * Facebook token together with the view model's user and email. A valid result opens
 * ResetPasswordPage with the response. A missing token leads to a confirmed detour to the Facebook
 * page, and a waiting flag lets the return trip resume verification.
 */
using System.Windows;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Utilities;
using System.Windows.Input;

namespace Ralrazo.Views
{
    public partial class ProfileResetPasswordPage : RalrazoPage
    {
        /// <summary>
        /// True only while a Facebook sign-in started from this page is pending; it is cleared
        /// after a successful verification.
        /// </summary>
        bool isWaitingForFacebookToken;
        public ProfileResetPasswordPage() : base(false)
        {
            InitializeComponent();
            
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // This runs before the view model guard below, so a return from the Facebook page
            // still verifies even though the view model already exists.
            if (e.NavigationMode == NavigationMode.Back && isWaitingForFacebookToken && !string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                HandleFacebookToken();
            }
            // The parameter may be a User or a string; anything else reaches the string branch as
            // null.
            var userDetails = param as User;
            if (ViewModel != null)
                return;
            if (userDetails != null)
            {
                ViewModel = new Ralrazo.NewCore.ViewModels.ResetPasswordViewModel(App.ApiModel, userDetails);
                // Only the User branch sets the profile image.
                ProfileImage.UriSource = userDetails.ProfilePicture;
            }
            else
                ViewModel = new Ralrazo.NewCore.ViewModels.ResetPasswordViewModel(App.ApiModel, param as string);
        }

        void SendPasswordResetEmail_Tap(object sender, GestureEventArgs e)
        {
            var viewModel = ViewModel as Ralrazo.NewCore.ViewModels.ResetPasswordViewModel;
            if (viewModel != null)
                viewModel.RequestEmailCommand.Execute(null);
        }

        void ConnectWithFacebook_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                var result = MessageBox.Show(StringLibrary.ForgotPassword_FacebookSigninMessage, StringLibrary.ForgotPassword_FacebookSigninCaption,
                    MessageBoxButton.OKCancel);
                // Cancel returns before the flag is set, so coming back later does not trigger
                // verification.
                if (result == MessageBoxResult.Cancel)
                    return;

                isWaitingForFacebookToken = true;
                NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
            }
            else
            {
                HandleFacebookToken();
            }
        }

        void HandleFacebookToken()
        {
            // Verification sends the user and email held by the view model, so without a view
            // model the call is skipped.
            var viewModel = ViewModel as Ralrazo.NewCore.ViewModels.ResetPasswordViewModel;
            if (viewModel == null)
                return;
            App.ApiModel.VerifyFacebookToken(App.SettingsModel.FacebookAccessToken, viewModel.User, viewModel.Email,
                (response, exception) =>
                {
                    // Either failure clears the stored tokens before the error is shown, so the
                    // next tap starts sign-in again.
                    if ((response != null && !response.IsValid) || exception != null)
                    {
                        App.SettingsModel.ClearFacebookTokens();
                        ShowMessage(StringLibrary.Facebook_NotLinked, MessageType.Error);
                        return;
                    }
                    // A null response without an exception does nothing, and the waiting flag
                    // stays set.
                    if (response == null)
                        return;

                    isWaitingForFacebookToken = false;

                    FacebookUserFetched(response);
                });
        }

        void FacebookUserFetched(FacebookVerifyTokenResponse response)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/resetpasswordpage.xaml"), response);
        }
    }
}
