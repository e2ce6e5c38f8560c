/*
 * Drives Facebook signup in two steps that share the NavigatingToFacebook and IsLoading flags.
 * PerformFbSignup sets both and navigates to the Facebook page. FacebookLoginComplete() is then
 * called to send the stored access token to the API's FbSignup call. The response routes a new
 * Facebook user to registration, passes a message to the welcome page, or marks the API as logged
 * in. HandleSignInError shows a message for failures it recognises. Both the logged-in path and
 * the error path record a first notification timestamp.
 */
using System;
using static Ralrazo.App;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Ralrazo.Views;

namespace Ralrazo.ViewModels
{
    public class FbSignupViewModel : ViewModelBase
    {
        public bool NavigatingToFacebook;

        public void PerformFbSignup()
        {
            NavigatingToFacebook = true;
            IsLoading = true;

            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
        }

        public void FacebookLoginComplete()
        {
            NavigatingToFacebook = false;

            string facebookAccessToken = App.SettingsModel.FacebookAccessToken;
            // With no stored token there is nothing to send, so loading is cleared and no request
            // is made.
            if (String.IsNullOrEmpty(facebookAccessToken))
            {
                IsLoading = false;
                return;
            }

            // The private overload taking a LoginResponse receives successful responses, and
            // HandleSignInError receives failures.
            ExecuteModelAction<LoginResponse>(response => ApiModel.FbSignup(new WebClientHelper(), facebookAccessToken, response),
                FacebookLoginComplete, HandleSignInError);
        }

        private void FacebookLoginComplete(LoginResponse response)
        {
            // This is called after the user attempts to login, so we clear
            // the loading flag.
            IsLoading = false;

            // A FacebookUser with no Message goes to registration carrying that user. With a
            // Message, the welcome page handles it through OnUserExists.
            if (response.FacebookUser != null)
            {
                if (response.Message == null)
                {
                    UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/registerpage.xaml"), response.FacebookUser);
                }
                else
                {
                    // The cast yields null when the UI host is not a WelcomePage, and then nothing
                    // is shown.
                    var welcomePage = UiOperations as WelcomePage;
                    if (welcomePage != null)
                    {
                        welcomePage.InvokeActionOnUiThread(()=> welcomePage.OnUserExists(response));
                    }
                }
            }
            else
            {
                ApiModel.LoggedIn = true;
                RecordLastNotificationTime();
            }
        }

        /// <summary>
        /// Returns false only when there is no exception and the result is valid or has no message.
        /// </summary>
        private bool HandleSignInError(LoginResponse result, Exception e)
        {
            var handled = true;
            if (result != null && !result.IsValid && !String.IsNullOrEmpty(result.Message))
            {
                ShowMessageControl(MessageDisplayType.SingleButtonMessage, result.Message);
            }
            else if (e != null)
            {
                Logger.Error("Server error not handled");
                ShowMessageControl(MessageDisplayType.SingleButtonMessage, DisplayMessages.Register_ServerError);
            }
            else if (result == null)
            {
                ShowMessageControl(MessageDisplayType.SingleButtonMessage, DisplayMessages.Register_ServerError);
            }
            else
            {
                handled = false;
            }

            RecordLastNotificationTime();
            return handled;
        }

        /// <summary>
        /// Writes the current UTC time as Unix seconds only when LastNotification is unset, so
        /// later calls keep the first value.
        /// </summary>
        static void RecordLastNotificationTime()
        {
            var localStorage = new Helpers.LocalStorageHelper();
            var now = UnixDateTimeConverter.ToUnixTimeAsSeconds(DateTime.UtcNow);
            if (localStorage.GetValue("LastNotification") == null)
            {
                localStorage.SetValue("LastNotification", now);                
            }
        }
    }
}
