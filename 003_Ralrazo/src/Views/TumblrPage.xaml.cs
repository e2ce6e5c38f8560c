/*
 * Tumblr sign-in form. The app-bar Done button starts disabled and is enabled only while both the
 * username and password inputs hold text, rechecked on each key press in either field. Pressing
 * Done disables the button again and hands both values to the view model to fetch a token. Two
 * handlers pass the follow-blog choice to the view model, which is created once with this page.
 * EnableAppBar and DisableAppBar are public overrides, so callers outside the page can also toggle
 * the button.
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
    public partial class TumblrPage : RalrazoPage
    {
        public TumblrPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel != null)
                return;

            ViewModel = new TumblrViewModel(this);
        }

        private TumblrViewModel GetViewModel()
        {
            return ViewModel as TumblrViewModel;
        }

        protected override void CreateApplicationBarItems()
        {
            var iconButton = CreateApplicationBarIconButton(
                    StringLibrary.AppBar_Done,
                    MultiResImageChooserUri.CheckUri);
            iconButton.Click += GetTumblrToken;
            // Starts disabled; CheckEnableAppBar turns it on once both fields hold text.
            iconButton.IsEnabled = false;
            ApplicationBar.Buttons.Add(iconButton);
        }

        void GetTumblrToken(object sender, System.EventArgs e)
        {
            Focus();
            // Disabling right after the tap stops a second request from the button until a key
            // press re-enables it.
            DisableAppBar();
            var viewModel = ViewModel as TumblrViewModel;
            if (viewModel != null)
                viewModel.GetTumblrToken(Username.GetText(), Password.GetText());
            
        }

        public override void DisableAppBar()
        {
            // Both toggles take the first app-bar button to be Done, the only one
            // CreateApplicationBarItems adds.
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
                viewModel.SetFollowBlog(true);
        }

        private void Enable_Unfollow(object sender, System.Windows.RoutedEventArgs e)
        {
            GetViewModel().SetFollowBlog(false);
        }

        private void Username_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter jumps to the password field; the enable check still runs for every key.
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
                // Enter in the password field moves focus to the page, leaving both inputs.
                Focus();
            }
            CheckEnableAppBar();
        }

        private void CheckEnableAppBar()
        {
            // Both fields must be non-empty; any empty field turns the button off.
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
