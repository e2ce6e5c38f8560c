/*
 * Builds a Facebook OAuth login address, points the hosting page's browser at it, and watches each
 * browser navigation for the callback that carries an access token. On success the token goes into
 * settings, and if the user is already signed in to the app's own API it is also sent to the
 * server. Once the server answers, the user may be asked about sharing likes. Every success path
 * ends in CompleteLogin, which looks up the Facebook user name and navigates back. A failed login
 * shows an error and navigates back.
 */
using Facebook;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;
using NativeBridge;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralrazo.ViewModels
{
    public class FacebookViewModel : ViewModelBase
    {
        private readonly FacebookClient facebookClient =
            new FacebookClient(KeyUtil.getRalrazoString(CoreConstants.FacebookAppId));
        /// <summary>
        /// When true, CompleteLogin navigates back only from the callback of the user-name lookup;
        /// when false, it starts the lookup with no callback and navigates back at once.
        /// </summary>
        private readonly bool shouldWait;
        private Uri facebookLoginUrl;

        public FacebookViewModel(bool waitOnUsername)
        {
            Initialize();
            shouldWait = waitOnUsername;
        }

        private void Initialize()
        {
            facebookLoginUrl = GetFacebookLoginUrl(
                KeyUtil.getRalrazoString(CoreConstants.FacebookAppId),
                "user_about_me,email,publish_actions,manage_pages,status_update");

            // The browser is only driven when the UI object is a FacebookPage; otherwise the
            // address is built but nothing is shown.
            var screen = UiOperations as FacebookPage;
            if (screen != null)
                screen.NavigateBrowser(facebookLoginUrl);
        }

        private Uri GetFacebookLoginUrl(string appId, string extendedPermissions)
        {
            var parameters = new Dictionary<string, object>();
            parameters["app_id"] = appId;
            parameters["redirect_uri"] = "http://photoapp.example/api/fb/authorize/";
            // A response type of token asks Facebook to return the access token directly in the
            // redirect address, so no separate code exchange is needed.
            parameters["response_type"] = "token";
            parameters["display"] = "wap";  // renders a WAP version
            // An empty permission string leaves out the scope parameter entirely rather than
            // sending an empty one.
            if (!string.IsNullOrEmpty(extendedPermissions))
                parameters["scope"] = extendedPermissions;

            return facebookClient.GetLoginUrl(parameters);
        }

        public void FacebookNavigating(Uri uri)
        {
            // Ordinary page loads inside the login flow are not callbacks, so TryParse returns
            // false for them and the method exits without doing anything.
            FacebookOAuthResult oauthResult;

            // look for the tokens in the url
            if (!facebookClient.TryParseOAuthCallbackUrl(uri, out oauthResult))
                return;

            if (!oauthResult.IsSuccess)
            {
                // The error and the back navigation touch the page, so they are marshalled to the
                // UI thread.
                UiOperations.InvokeActionOnUiThread(() =>
                {

                    //FaceAuth failed
                    UiOperations.ShowErrorMessage(StringLibrary.Facebook_Error_Login);
                    UiOperations.GoBack();
                });
            }
            else
            {
                var accessToken = oauthResult.AccessToken;

                //FaceAuth done
                SettingsModel.Instance.FacebookAccessToken = accessToken;
                // A user already signed in to the app has the token sent to the server first, and
                // login continues in StoreTokenComplete; otherwise login finishes right away.
                if (App.ApiModel.IsAuthenticated)
                {
                    App.ApiModel.StoreFacebookToken(accessToken, StoreTokenComplete);
                }
                else
                {
                    CompleteLogin();
                }
            }
        }


        private void CheckShareLikes()
        {
            UiOperations.InvokeActionOnUiThread(() =>
            {
                var response = UiOperations.ShowMessageWithButtons(StringLibrary.Facebook_ShareLikesMessage,
                                                                   StringLibrary.Facebook_ShareLikesCaption,
                                                                   MessageBoxButton.OKCancel);

                // OK turns sharing of likes on, and Cancel turns it off.
                if (response)
                {
                    FacebookHelper.EnableShareLikes();
                }
                else
                {
                    FacebookHelper.DisableShareLikes();
                }
            });

          CompleteLogin();
        }

        private void NavigateBack()
        {
            UiOperations.InvokeActionOnUiThread(() => UiOperations.GoBack());
        }

        public void StoreTokenComplete(ResponseBase response, Exception e)
        {
            // A failure to store the token is only logged, and the login flow still continues
            // below.
            if (e != null)
                Logger.Error("An error occured when sending token to the server " + e);

            // The share-likes prompt is shown only to a signed-in user who has completed the
            // first-run flow; everyone else goes straight to CompleteLogin.
            if (App.ApiModel.IsAuthenticated && App.SettingsModel.NuxFlowCompleted)
                CheckShareLikes();
            else
            {
                CompleteLogin();
            }
        }

        private void CompleteLogin()
        {
            if (shouldWait )
            {
                // get the username so we can store it for display
                if (App.ApiModel.IsAuthenticated)
                {
                    // A signed-in user gets only the name; otherwise the helper fetches the name
                    // together with the email.
                    FacebookHelper.GetUserName(NavigateBack);
                }
                else
                {
                    FacebookHelper.GetUserNameEmail(NavigateBack);
                }

            }
            else 
            { 
                FacebookHelper.GetUserName(null);
                NavigateBack();
            }
        }
    }
}
