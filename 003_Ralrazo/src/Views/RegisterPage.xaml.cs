/*
 * Drives the first registration step: the page creates its registration view model on the first
 * navigation and prefills it when handed a FacebookUser. Username availability results come back
 * through UsernameCheckedHandler, which colours the field green or red on the UI thread. The Done
 * button copies the three inputs into the view model and calls Register. After a social-login
 * round trip, back navigation resumes through ReturnedFromSocialLogin when a Facebook or Twitter
 * token exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class RegisterPage : RalrazoPage
    {
        public RegisterPage()
            : base(true)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast yields null if ViewModel is unset or of another type.
        /// </summary>
        private RegistrationPart1ViewModel GetViewModel()
        {
            return ViewModel as RegistrationPart1ViewModel;
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // The view model is built only once, so coming back to this page keeps what was
            // already entered.
            if (ViewModel == null)
            {
                ViewModel = new RegistrationPart1ViewModel(App.ApiModel, new WebClientHelper());
                ViewModel.EnableAppBar += (sender, args) => EnableAppBar();
                EditProfilePicMenu.DataContext = ViewModel;
                // Only a FacebookUser parameter triggers prefilling and fetching the Facebook
                // profile picture; any other parameter is ignored.
                if (param as FacebookUser != null)
                {
                    GetViewModel().PopulateFbSignupFields(param as FacebookUser);
                    GetViewModel().GetFacebookProfilePic();
                }
            }

            // This runs on every navigation here, including Back.
            GetViewModel().UsernameCheckedHandler += UsernameCheckedHandler;

            if (e.NavigationMode == NavigationMode.Back)
            {
                // With no Facebook or Twitter token stored, the upload flag is cleared and nothing
                // is resumed.
                if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken) &&
                    string.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken))
                {
                    GetViewModel().ProfilePictureUploading = false;
                    return;
                }

                GetViewModel().ReturnedFromSocialLogin();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (ViewModel == null) return;
            // While a social login is in progress, the handler stays subscribed and the picture is
            // marked as uploading, so the Back branch in OnPageNavigated can resume.
            if (GetViewModel().LoggingIntoSocialNetwork != RegistrationPart1ViewModel.SocialNetwork.None)
            {
                GetViewModel().ProfilePictureUploading = true;
            }
            else
            {
                GetViewModel().UsernameCheckedHandler -= UsernameCheckedHandler;
                ViewModel.EnableAppBar -= (sender, args) => EnableAppBar();
            }
            base.OnNavigatedFrom(e);
        }

        private void UsernameCheckedHandler(object sender, SelectedUsernameEventArgs selectedUsernameEventArgs)
        {
            // The controls are updated through the Dispatcher so the changes run on the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                if (selectedUsernameEventArgs.IsUsernameAvailable)
                {
                    Username.BorderBrush = Application.Current.Resources["ValidGreenBrush"] as SolidColorBrush;
                    UserNameAvailability.Text = StringLibrary.Register_Label_UsernameAvailable;
                    UserNameAvailability.Foreground = Application.Current.Resources["ValidGreenBrush"] as SolidColorBrush;
                }
                else
                {
                    Username.BorderBrush = Application.Current.Resources["InvalidRedBrush"] as SolidColorBrush;
                    UserNameAvailability.Text = StringLibrary.Register_Label_UsernameUnavailable;
                    UserNameAvailability.Foreground = Application.Current.Resources["InvalidRedBrush"] as SolidColorBrush;
                }
                // UserName_OnGotFocus sets this to 0, so the message stays hidden while the name
                // is being edited.
                UserNameAvailability.Opacity = 1;
            });
        }
        protected override void CreateApplicationBarItems()
        {
            // Clearing first keeps a repeated call from adding a second Done button.
            ApplicationBar.Buttons.Clear();

            var applicationBarButtonNext = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            applicationBarButtonNext.Click += ContinueButtonOnClick;
            ApplicationBar.Buttons.Add(applicationBarButtonNext);
        }

        private void ContinueButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Focus moves to the page before the fields are read; the app bar stays disabled until
            // the view model raises EnableAppBar.
            Focus();
            DisableAppBar();
            GetViewModel().UserName = Username.Text;
            GetViewModel().Password = Password.Password;
            GetViewModel().Email = Email.Text;
            GetViewModel().Register();
        }

        private void Image_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            EditProfilePicMenu.IsOpen = true;
        }

        #region Layout events
        /// <summary>
        /// The index is the next field's position: 1 focuses Password, 2 focuses Email, 3 moves
        /// focus to the page, and 0 or any other value does nothing.
        /// </summary>
        private void ChangeFocus(int index)
        {
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    Password.Focus();
                    break;
                case 2:
                    Email.Focus();
                    break;
                case 3:
                    Focus();
                    break;
            }
        }

        private void MoveTab(object sender, KeyEventArgs e)
        {
            var control = sender as Control;
            if (control == null)
                return;

            // Only Enter, or the platform key code 0x0a, advances; every other key is ignored.
            if (e.Key != Key.Enter && e.PlatformKeyCode != 0x0a) return;

            int tag;
            // The Tag holds the field's own index, so a control tagged "1" moves focus to Email; a
            // missing or non-numeric tag does nothing.
            var success = int.TryParse((string)control.Tag, out tag);
            if (success)
            {
                ChangeFocus(++tag);
            }
        }

        private void UserName_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // The border goes back to grey until the availability check reports through
            // UsernameCheckedHandler.
            Username.BorderBrush = Application.Current.Resources["RalrazoFieldGreyBrush"] as SolidColorBrush;
            Dispatcher.BeginInvoke(() => GetViewModel().CheckUserNameExists());
        }

        private void UserName_OnGotFocus(object sender, RoutedEventArgs e)
        {
            UserNameAvailability.Opacity = 0;
        }

        private void NotYou_OnClick(object sender, RoutedEventArgs e)
        {
            // Clears the stored Facebook tokens and the fields prefilled from Facebook.
            App.SettingsModel.ClearFacebookTokens();
            GetViewModel().ClearFbFields();
        } 
        #endregion
    }
}
