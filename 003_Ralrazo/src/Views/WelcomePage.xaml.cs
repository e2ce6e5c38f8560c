/*
 * Acts as the signed-out entry page. Arriving here either completes a pending Facebook login or
 * clears stored tokens on a background task. It then sets NuxFlowCompleted to false and clears the
 * back stack unless the arrival was by Back. While shown, it listens for UserLogin so it can move
 * to the main page. Buttons lead to registration, sign-in or Facebook signup, and OnUserExists
 * offers a choice between a new account and signing in.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class WelcomePage : RalrazoPage
    {
        public WelcomePage() : base(false)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Subscribe on page navigation
            App.ApiModel.UserLogin += ApiModel_UserLogin;

            // Login is completed only when a Facebook signup view model reports
            // NavigatingToFacebook; every other arrival, including the first one, clears tokens.
            if ((ViewModel as FbSignupViewModel) != null && (ViewModel as FbSignupViewModel).NavigatingToFacebook)
            {
                (ViewModel as FbSignupViewModel).FacebookLoginComplete();
            }
            else
            {
                // Task.Run is not awaited, so token clearing may still be running while the rest
                // of this method continues.
                Task.Run(() => App.SettingsModel.ClearAllTokens());
            }

            App.SettingsModel.NuxFlowCompleted = false;

            // A Back arrival keeps the back stack, and all other arrivals clear it.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            ClearPhoneBackStack();
        }

        void ApiModel_UserLogin(object sender, EventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/mainpage.xaml"), null, null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // This pairs with the subscription made on arrival, so repeated visits never stack
            // duplicate handlers.
            App.ApiModel.UserLogin -= ApiModel_UserLogin;
        }

        private void Register_OnClick(object sender, RoutedEventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/registerpage.xaml"), null, null);
        }

        private void SignIn_OnClick(object sender, RoutedEventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/signinpage.xaml"), null, null);
        }

        private void FbSignup_OnClick(object sender, RoutedEventArgs e)
        {
            Task.Run(() => App.SettingsModel.ClearAllTokens());

            // An existing FbSignupViewModel is reused, so its NavigatingToFacebook flag is still
            // there when the page is next navigated to.
            if (ViewModel as FbSignupViewModel == null)
            {
                ViewModel = new FbSignupViewModel();
            }

            (ViewModel as FbSignupViewModel).PerformFbSignup();
        }

        public void OnUserExists(LoginResponse response)
        {
            // The system tray is hidden while the box is up and restored after any dismissal
            // result, including None.
            SystemTray.IsVisible = false;
            var msgBox = new CustomMessageBox()
            {
                Caption = "Account Exists",
                Message = response.Message,
                LeftButtonContent = "new account",
                RightButtonContent = "log in"
            };
            msgBox.Dismissed += (s1, e1) =>
            {
                switch (e1.Result)
                {
                    case CustomMessageBoxResult.LeftButton:
                        NavigateTo(NavigationUtility.GetNavigationUri("/views/registerpage.xaml"), null, null);
                        break;
                    case CustomMessageBoxResult.RightButton:
                        // Sign-in receives the response's Facebook user as its navigation
                        // parameter, while register gets none.
                        NavigateTo(NavigationUtility.GetNavigationUri("/views/signinpage.xaml"), response.FacebookUser, null);
                        break;
                    case CustomMessageBoxResult.None:
                        break;

                }
                SystemTray.IsVisible = true;
            };
            msgBox.Show();
        }
    }
}
