/*
 * Signs the user in to Twitter with a username and password through TwitterModel and saves the
 * returned token, secret and screen name in settings. SetFollow sets the follow flag sent with the
 * request, and it defaults to true. The result handler acts only when the UI object is a
 * TwitterPage. A non-null token saves the credentials and navigates back. A null token shows the
 * server's response text, or a generic message when that text is empty, and then re-enables the
 * app bar.
 */
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;
using TweetSharp;

namespace Ralrazo.ViewModels
{
    public class TwitterViewModel : ViewModelBase
    {
        private bool shouldFollow = true;

        public TwitterViewModel(IUiOperations uiOperations)
        {
        }

        public void GetTwitterToken(string username, string password)
        {
            IsLoading = true;
            var model = new TwitterModel();
            model.GetTwitterToken(username, password, shouldFollow, TokenResultHandler);
        }

        private void TokenResultHandler(OAuthAccessToken token, TweetSharp.TwitterResponse response)
        {
            IsLoading = false;

            var screen = UiOperations as TwitterPage;
            if (screen == null)
                return;

            if (token != null)
            {
                App.SettingsModel.TwitterAccessToken = token.Token;
                App.SettingsModel.TwitterTokenSecret = token.TokenSecret;
                App.SettingsModel.TwitterUserName = token.ScreenName;

                screen.InvokeActionOnUiThread(() => screen.GoBack());
            }
            else
            {
                screen.InvokeActionOnUiThread(() =>
                    {
                        // For example, an empty response body shows Twitter_Generic_Error instead
                        // of a blank message.
                        var message = string.IsNullOrEmpty(response.Response)
                                          ? StringLibrary.Twitter_Generic_Error
                                          : response.Response;
                        screen.ShowErrorMessage(message);
                        screen.EnableAppBar();
                    });
            }
        }


        public void SetFollow(bool follow)
        {
            shouldFollow = follow;
        }
    }
}
