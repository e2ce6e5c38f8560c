/*
 * Signs the user in to Tumblr with a username and password through TumblrModel and stores the
 * returned OAuth token and secret in settings. SetFollowBlog sets the follow flag that is passed
 * with the request, and it defaults to true. The result handler acts only when the UI object is a
 * TumblrPage. If the response lacks either token part, or reading it throws, the stored Tumblr
 * user name is cleared, an error is shown and the app bar is re-enabled. Otherwise the page
 * navigates back.
 */
using System;
using Hammock.Silverlight.Compat;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;

namespace Ralrazo.ViewModels
{
    public class TumblrViewModel : ViewModelBase
    {
        private bool followBlog = true;

        public TumblrViewModel(IUiOperations uiOperations)
        {
        }

        public void GetTumblrToken(string username, string password)
        {
            IsLoading = true;
            var model = new TumblrModel();
            model.GetTumblrToken(username, password, followBlog, TokenResultHandler);
        }

        private void TokenResultHandler(NameValueCollection parsedResponse, Hammock.RestResponse response)
        {
            // Loading is switched off before the page check, so it is cleared even when no
            // TumblrPage is attached.
            IsLoading = false;

            var screen = UiOperations as TumblrPage;
            if (screen == null)
                return;

            try
            {
                // Both the token and the secret must be present; a response with only one of them
                // counts as a failed login.
                if (parsedResponse == null || parsedResponse["oauth_token"] == null ||
                    parsedResponse["oauth_token_secret"] == null)
                {
                    //Auth failed
                    App.SettingsModel.TumblrUserName = "";
                    // The error and re-enabling of the app bar run on the UI thread, so the user
                    // can retry.
                    screen.InvokeActionOnUiThread(() =>
                    { 
                        screen.ShowErrorMessage(StringLibrary.Tumblr_Auth_Error); 
                        screen.EnableAppBar(); 
                    });

                    return;
                }

                App.SettingsModel.TumblrAccessToken = parsedResponse["oauth_token"];
                App.SettingsModel.TumblrTokenSecret = parsedResponse["oauth_token_secret"];

                screen.InvokeActionOnUiThread(() => screen.GoBack());
            }
            catch (Exception)
            {
                App.SettingsModel.TumblrUserName = "";
                screen.InvokeActionOnUiThread(() =>
                {
                    screen.ShowErrorMessage(StringLibrary.Tumblr_Auth_Error);
                    screen.EnableAppBar();
                });
            }
        }

        public void SetFollowBlog(bool follow)
        {
            followBlog = follow;
        }
    }
}
