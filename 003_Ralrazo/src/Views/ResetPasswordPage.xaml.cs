/*
 * Sets a new password using a reset token obtained one of two ways. The first is a Facebook
 * verification response passed by the other reset pages. The second is a collection of URL values
 * holding a base-36 user id under u and the token under t. The page fills the change-password view
 * model's user id, token and user. The app-bar Done button copies both password fields into the
 * view model and runs its change command. While the page is current it listens for the API's
 * user-login event and then goes to the main page.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Utilities;
using Microsoft.Phone.Shell;
using System.Collections.Specialized;

namespace Ralrazo.Views
{
    public partial class ResetPasswordPage : RalrazoPage
    {
        public ResetPasswordPage() : base(true)
        {
            InitializeComponent();
            
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel == null)
            {
                ViewModel = new ChangePasswordViewModel(new WebClientHelper(), this, App.ApiModel);
            }
            var viewModel = ViewModel as ChangePasswordViewModel;
            // Added on every arrival and removed in OnNavigatedFrom, so the main-page redirect
            // fires only while this page is current.
            App.ApiModel.UserLogin += ApiModel_UserLogin;
            var fbResponse = param as FacebookVerifyTokenResponse;
            if (fbResponse != null && viewModel != null)
            {
                // The user key becomes an invariant-culture string, and the token is copied
                // straight from the response.
                viewModel.UserId = fbResponse.UserDetails.Key.ToString(CultureInfo.InvariantCulture);
                viewModel.Token = fbResponse.token;
                viewModel.User = fbResponse.UserDetails;
            }
            else
            {
                var urlValues = param as NameValueCollection;
                if (urlValues != null && viewModel != null)
                {
                    // Example: u = "1z" decodes to 71 and is stored as "71"; a missing u gives
                    // null, and ConvertFromBase36 throws on ToLower.
                    viewModel.UserId = ConvertFromBase36(urlValues["u"]).ToString(CultureInfo.InvariantCulture);
                    viewModel.Token = urlValues["t"];
                    // The id string is parsed back to a long for the lookup; User is set only when
                    // the callback has a response and no exception, otherwise it stays unset.
                    App.ApiModel.GetUserInfo(long.Parse(viewModel.UserId, CultureInfo.InvariantCulture), (response, exception) =>
                    {
                        if (response != null && exception == null)
                            viewModel.User = response.UserDetails;
                    });
                }
            }
        }

        /// <summary>
        /// Reads the digits most significant first: each character multiplies the running value by
        /// 36 and adds its position in 0-9 then a-z. Example: "1z" gives 0*36+1 = 1, then 1*36+35 =
        /// 71. Letters are lower-cased first; a character outside the alphabet adds -1 because
        /// IndexOf returns -1.
        /// </summary>
        long ConvertFromBase36(string base36Number)
        {
            base36Number = base36Number.ToLower();
            var value = 0L;
            foreach (var c in base36Number)
            {
                value *= 36;
                value += "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(c);
            }

            return value;

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            App.ApiModel.UserLogin -= ApiModel_UserLogin;
        }

        protected override void CreateApplicationBarItems()
        {
            // Clearing first means repeated calls still leave a single Done button.
            ApplicationBar.Buttons.Clear();

            var iconButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            iconButton.Click += ChangePasswordClick;
            ApplicationBar.Buttons.Add(iconButton);
        }

        void ChangePasswordClick(object sender, EventArgs e)
        {
            var viewModel = ViewModel as ChangePasswordViewModel;
            if (viewModel == null)
                return;

            // Focus moves to the page before the two inputs are read.
            Focus();
            viewModel.NewPassword = NewPasswordTextInputControl.GetText();
            viewModel.ConfirmPassword = ConfirmPasswordTextInputControl.GetText();
            viewModel.ChangePasswordButtonCommand.Execute(null);
        }

        void ApiModel_UserLogin(object sender, EventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/mainpage.xaml"));
        }

        void NewPassword_KeyDown(object sender, KeyEventArgs e)
        {
            var currentTextBox = sender as System.Windows.Controls.Control;
            if (currentTextBox == null)
                return;
            // Enter in the new-password field moves focus to the confirm field instead of
            // submitting.
            if (e.Key == Key.Enter || e.PlatformKeyCode == 10)
            {
                ConfirmPasswordTextInputControl.Focus();
            }
        }
    }

}
