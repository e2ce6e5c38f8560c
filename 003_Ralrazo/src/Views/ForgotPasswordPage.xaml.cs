/*
 * Forgot-password page with two routes. Tapping username/email opens the find-account page. The
 * Facebook button verifies the stored Facebook token with the API and, when the token is valid,
 * opens ResetPasswordPage with the verification response. Without a token it asks for
 * confirmation, goes to the Facebook sign-in page and sets a waiting flag; a back navigation that
 * finds a token resumes the verification. An invalid token or an error clears the stored tokens
 * and shows an error.
 */
using System.Windows;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using System.Windows.Input;

namespace Ralrazo.Views
{
    public partial class ForgotPasswordPage : RalrazoPage
    {
        /// <summary>
        /// True only while a Facebook sign-in started from this page is pending; it lets
        /// OnPageNavigated tell a return from that page apart from other arrivals, and it is
        /// cleared after a successful verification.
        /// </summary>
        bool isWaitingForFacebookToken;
        public ForgotPasswordPage() : base(false)
        {
            InitializeComponent();
            
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // All three conditions must hold: arriving via back, having asked for a token, and a
            // token now being stored; a sign-in that left no token does nothing.
            if (e.NavigationMode == NavigationMode.Back && isWaitingForFacebookToken && !string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                HandleFacebookToken();
            }
        }

        void UsernameEmail_Tap(object sender, GestureEventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/findaccountpage.xaml"));
        }

        void FacebookBtn_Tap(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                var result = MessageBox.Show(StringLibrary.ForgotPassword_FacebookSigninMessage, StringLibrary.ForgotPassword_FacebookSigninCaption,
                    MessageBoxButton.OKCancel);
                // Cancel leaves the waiting flag unset, so a later back navigation does not start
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
            App.ApiModel.VerifyFacebookToken(App.SettingsModel.FacebookAccessToken, 
                (response, exception) =>
            {
                // A response marked invalid or any exception counts as failure; clearing the
                // stored tokens means the next tap asks for sign-in again.
                if ((response != null && !response.IsValid) || exception != null)
                {
                    ShowMessage(StringLibrary.Facebook_NotLinked, MessageType.Error);
                    App.SettingsModel.ClearFacebookTokens();
                    return;
                }
                // A null response with no exception ends quietly and leaves the waiting flag as it
                // was.
                if (response == null)
                    return;
                isWaitingForFacebookToken = false;
                FacebookUserFetched(response);
            });
        }

        void FacebookUserFetched(FacebookVerifyTokenResponse response)
        {
            // The verification response is the navigation parameter; ResetPasswordPage reads the
            // user details and token from it.
            NavigateTo(NavigationUtility.GetNavigationUri("/views/resetpasswordpage.xaml"), response);
        }

        void HelpCenterBtn_Tap(object sender, GestureEventArgs e)
        {
            InvokeWebBrowser("http://help.example");
        }
    }
}
