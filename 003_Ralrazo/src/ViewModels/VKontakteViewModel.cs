/*
 * Gives the login page the VKontakte sign-in address, then watches each browser navigation for the
 * redirect to the API host. From that redirect it reads the fragment key and token, saves the
 * token in App.SettingsModel and navigates back, or shows a login error and navigates back if the
 * key is not the token key.
 */
using System;
using System.Linq;
using Ralrazo.Models;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Localization;

namespace Ralrazo.ViewModels
{
    public class VKontakteViewModel : ViewModelBase
    {
        #region Properties

        private Uri vkontakteLoginUrl;

        #region View Proxy Properties

        public Uri VKontakteLoginUrl
        {
            get { return this.vkontakteLoginUrl; }
            set { this.SetProperty(ref this.vkontakteLoginUrl, value); }
        }

        #endregion View Proxy Properties

        #endregion Properties

        #region Constructor

        public VKontakteViewModel(Ralrazo.NewCore.Interfaces.IUiOperations uiOperations)
        {
            this.Initialize();
        }

        #endregion Constructor

        #region Service Methods / Callbacks

        private void Initialize()
        {
            this.VKontakteLoginUrl = Models.VKontakteModel.GetLoginUri();
        }

        public void BrowserNavigated(Uri uri)
        {
            // Navigations to other hosts are ignored, and so are relative URIs, because Host is
            // only read on absolute ones.
            if (!uri.IsAbsoluteUri || !(uri.Host.Contains("api.vkontakte.ru")))
            {
                return;
            }
            var fragment = uri.ToString();
            // For example "...#access_token=abc&user_id=7" splits into the address,
            // "access_token", "abc&user_id" and "7".
            var fragments = fragment.Split(new[] { '#', '=' });
            // A matching host without a "#key=value" fragment is ignored without an error.
            if (fragments.Count() < 3)
            {
                return;
            }
            var type = fragments.GetValue(1).ToString();
            var accessToken = fragments.GetValue(2).ToString();
            // Extra fragment parameters stay attached to the token, so splitting on "&" and "="
            // and taking the first piece turns "abc&user_id" into "abc".
            var splatAccessToken = accessToken.Split(new[] { '&', '=' });
            accessToken = splatAccessToken.GetValue(0).ToString();

            // Any other key, for example an error key sent back on a failed sign-in, shows the
            // error and leaves the stored token unchanged.
            if (type == "access_token")
            {
                App.SettingsModel.VKontakteAccessToken = accessToken;
                this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
            }
            else
            {
                this.UiOperations.InvokeActionOnUiThread(() =>
                {
                    this.UiOperations.ShowErrorMessage(StringLibrary.VKontakte_Error_Login);
                    this.UiOperations.GoBack();
                });
            }
        }
        #endregion Service Methods / Callbacks
    }
}
