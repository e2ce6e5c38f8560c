using Ralrazo.Models;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;
using Microsoft.Phone.Controls;
using System;
using System.Linq;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// Runs the Flickr sign-in in an embedded browser. The callback address is caught before it
    /// loads, and the access token and secret are taken from it.
    /// </summary>
    public class FlickrViewModel : ViewModelBase
    {
        #region Properties
        // This is needed so that when the browser navigates away, but no token has been received,
        // the appropriate error message can be displayed
        public bool TokenReceived = false;

        #endregion Properties

        #region Constructor

        public FlickrViewModel(Ralrazo.NewCore.Interfaces.IUiOperations uiOperations) 
        {
            Initialize();
        }

        #endregion Constructor

        #region Service Methods / Callbacks

        private void Initialize()
        {
            FlickrModel.GetLoginUri(LoginUriReceived);
        }

        private void LoginUriReceived(Uri uri)
        {
            // Errors and login navigation need FlickrPage members, so nothing happens when the
            // view is some other IUiOperations.
            var flickrPage = UiOperations as FlickrPage;
            if (flickrPage == null)
            {
                return;
            }

            // A null URI means no login address was obtained, so an error is shown instead of
            // opening the browser.
            if (uri == null)
            {
                flickrPage.OnError(Ralrazo.Localization.StringLibrary.ERROR_Comments_CantDelete);
                return;
            }
            
            flickrPage.NavigateToLogin(uri);
        }

        public void BrowserNavigated(NavigatingEventArgs navigationEventArgs)
        {
            var uri = navigationEventArgs.Uri;
            // Only the callback host is handled. Every other page in the login flow is left to
            // load normally.
            if (!uri.IsAbsoluteUri || !(uri.Host.Contains("flickr_callback")))
            {
                return;
            }

            // This is set before the token exchange finishes, so it means the callback was
            // reached, not that sign-in succeeded.
            TokenReceived = true;

            // Don't allow the callback to actually go to the server, as it is not a routable URL.
            // We just need the data being sent to the callback, then we can continue
            navigationEventArgs.Cancel = true;
            FlickrModel.GetAccessToken(uri, AccessTokenReceived);
        }

        private void AccessTokenReceived(string token, string tokenSecret)
        {
            // Both values are required. If either is missing, nothing is stored.
            if (String.IsNullOrEmpty(token) || String.IsNullOrEmpty(tokenSecret))
            {
                var flickrPage = UiOperations as FlickrPage;
                if (flickrPage != null)
                {
                    flickrPage.OnError(Ralrazo.Localization.StringLibrary.Flickr_Error_Login);
                }

                return;
            }

            App.SettingsModel.FlickrAccessToken = token;
            App.SettingsModel.FlickrAccessTokenSecret = tokenSecret;

            if (this.UiOperations != null)
            {
                this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
            }
        }

        #endregion Service Methods / Callbacks
    }
}
