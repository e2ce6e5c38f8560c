/*
 * Twitter sign-in form built the same way as the Tumblr page. The Done button is added disabled
 * and is toggled by key presses in the username and password fields, enabled only when neither is
 * empty. On Done, the button is disabled and the two values go to the view model's token request.
 * Two handlers set the follow choice on the view model, which is created on first navigation with
 * this page.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class TwitterPage : RalrazoPage
    {
        public TwitterPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel != null)
                return;

            ViewModel = new TwitterViewModel(this);
        }

        private TwitterViewModel GetViewModel()
        {
            return ViewModel as TwitterViewModel;
        }

        protected override void CreateApplicationBarItems()
        {
            var iconButton = CreateApplicationBarIconButton(
                StringLibrary.AppBar_Done,
                MultiResImageChooserUri.CheckUri);
            iconButton.Click += GetTwitterToken;
            // Starts disabled; CheckEnableAppBar enables it once both fields hold text.
            iconButton.IsEnabled = false;
            ApplicationBar.Buttons.Add(iconButton);
        }

        void GetTwitterToken(object sender, System.EventArgs e)
        {
            Focus();
            // The button stays off after the tap until a later key press rechecks the fields.
            DisableAppBar();
            GetViewModel().GetTwitterToken(Username.GetText(), Password.GetText());
        }

        public override void DisableAppBar()
        {
            // Index 0 is the Done button added in CreateApplicationBarItems; both toggles depend
            // on it being first.
            var applicationButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (applicationButton != null) 
                applicationButton.IsEnabled = false;
        }

        public override void EnableAppBar()
        {
            var applicationButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (applicationButton != null) 
                applicationButton.IsEnabled = true;
        }

        private void Enable_Follow(object sender, System.Windows.RoutedEventArgs e)
        {
            var viewModel = GetViewModel();
            if (viewModel != null)
                viewModel.SetFollow(true);           
        }

        private void Enable_Unfollow(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().SetFollow(false);
        }

        private void Username_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves focus on to the password field; the enable check runs on every key
            // regardless.
            if (e.Key == System.Windows.Input.Key.Enter || e.PlatformKeyCode == 10)
            {
                Password.Focus();
            }
            CheckEnableAppBar();
        }

        private void Password_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.PlatformKeyCode == 10)
            {
                // Enter here moves focus to the page, away from the inputs.
                Focus();
            }
            CheckEnableAppBar();
        }

        private void CheckEnableAppBar()
        {
            // Enabled only when both inputs are non-empty, disabled otherwise.
            if (!Password.IsEmpty() && !Username.IsEmpty())
            {
                EnableAppBar();
            }
            else
            {
                DisableAppBar();
            }
        }
    }
}
