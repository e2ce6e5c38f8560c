/*
 * Gives the login page the Foursquare sign-in address to load, then watches each browser
 * navigation for the redirect that carries the token. When the redirect reaches the app's host,
 * the token is taken from the URI fragment and stored in App.SettingsModel, and the page navigates
 * back; any other fragment key shows an error first.
 */
using System;
using System.Linq;
using Ralrazo.Models;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Localization;

namespace Ralrazo.ViewModels
{
    public class FoursquareViewModel : ViewModelBase
    {
        #region Properties

        private Uri foursquareLoginUrl;

        #region View Proxy Properties

        public Uri FoursquareLoginUrl
        {
            get { return this.foursquareLoginUrl; }
            set { this.SetProperty(ref this.foursquareLoginUrl, value); }
        }

        #endregion View Proxy Properties

        #endregion Properties

        #region Constructor

        public FoursquareViewModel(Ralrazo.NewCore.Interfaces.IUiOperations uiOperations)
        {
            this.Initialize();
        }

        #endregion Constructor

        #region Service Methods / Callbacks

        private void Initialize()
        {
            this.FoursquareLoginUrl = FoursquareModel.GetLoginUrl();
        }

        public void BrowserNavigated(Uri uri)
        {
            // Navigations to any other host, such as the sign-in pages themselves, are ignored.
            if (!uri.IsAbsoluteUri || !(uri.Host.Contains("photo-app.example")))
            {
                return;
            }

            var fragment = uri.ToString();
            var fragments = fragment.Split(new[] { '#', '=' });
            // A matching host with no "#key=value" part is ignored without an error.
            if (fragments.Count() < 3)
            {
                return;
            }
            var type = fragments.GetValue(1).ToString();
            var accessToken = fragments.GetValue(2).ToString();

            if (type == "access_token")
            {
                App.SettingsModel.FoursquareAccessToken = accessToken;
                this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
            }
            else
            {
                this.UiOperations.InvokeActionOnUiThread(() =>
                {
                    this.UiOperations.ShowErrorMessage(StringLibrary.Foursquare_Error_Login);
                    this.UiOperations.GoBack();
                });
            }
        }

        #endregion Service Methods / Callbacks
    }
}
