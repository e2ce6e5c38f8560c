/*
 * Runs the sign-in screen. On the first navigation it builds a SignInViewModel, and when a
 * FacebookUser is passed in it fills the username from that user's email. On every arrival it
 * focuses the username box and clears the stored Facebook tokens. While the page is shown it
 * listens to ApiModel.UserLogin and moves to the main page when that event fires. The Done button
 * takes focus off the fields and disables the bar before queuing the sign-in command on the
 * dispatcher.
 */
using System.Windows.Input;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class SignInPage : RalrazoPage
    {
        /// <summary>
        /// Updated by OnGotFocus and OnLostFocus; when it is false, a manipulation on the page
        /// moves focus to the page.
        /// </summary>
        private bool keyboardVisible;

        public SignInPage()
            : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            if (ViewModel == null)
            {
                ViewModel = new SignInViewModel(new WebClientHelper(), App.ApiModel, new LocalStorageHelper());

                if (param as FacebookUser != null)
                {
                    (ViewModel as SignInViewModel).UserName = (param as FacebookUser).Email;
                }
            }

            UsernameTextBox.Focus();
            // Facebook tokens are cleared on every arrival, not only when the view model is first
            // created.
            App.SettingsModel.ClearFacebookTokens();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Paired with the subscription in OnNavigatedTo, so repeated visits never stack
            // handlers and a login raised after leaving does not navigate from this page.
            App.ApiModel.UserLogin -= ApiModel_UserLogin;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            App.ApiModel.UserLogin += ApiModel_UserLogin;
            base.OnNavigatedTo(e);
        }

        private void ApiModel_UserLogin(object sender, System.EventArgs e)
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/mainpage.xaml"));
        }

        protected override void CreateApplicationBarItems()
        {
            var item = CreateApplicationBarIconButton(StringLibrary.SignIn_SignInAction, MultiResImageChooserUri.CheckUri);
            item.Click += SignIn;
            ApplicationBar.Buttons.Add(item);
            ApplicationBar.Opacity = 0.75;
        }

        private void SignIn(object sender, System.EventArgs e)
        {
            // Taking focus off the text boxes lets their bindings push the typed text to the view
            // model. The command is queued with BeginInvoke, so it runs after that focus change
            // has been processed.
            Focus();
            DisableAppBar();
            Dispatcher.BeginInvoke(
                () =>
                    {
                        var viewModel = ViewModel as SignInViewModel;
                        if (viewModel != null)
                        {
                            viewModel.SignInCommand.Execute(null);
                        }
                    });
        }

        private void UserNameKeyDown(object sender, KeyEventArgs e)
        {
            // When Enter is pressed, focus moves to whichever password field is visible, and the
            // masked field is checked first.
            if (e.Key == Key.Enter || e.PlatformKeyCode == 10)
            {
                if (Password.Visibility == System.Windows.Visibility.Visible)
                {
                    Password.Focus();
                }
                else if (PasswordPlainText.Visibility == System.Windows.Visibility.Visible)
                {
                    PasswordPlainText.Focus();
                }
            }
        }

        private void PasswordKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.PlatformKeyCode == 10)
            {
                // Enter in the password field only moves focus to the page; it does not start
                // sign-in.
                Focus();
            }
        }

        private void OnGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            keyboardVisible = true;
        }

        private void OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            keyboardVisible = false;
        }

        private void SignInPage_OnManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // A manipulation moves focus to the page only while no field is marked as focused.
            if (!keyboardVisible)
            {
                Focus();
            }
        }
    }
}
