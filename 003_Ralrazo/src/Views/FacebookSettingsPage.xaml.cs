/*
 * Settings page for the linked Facebook account, forwarding taps and check-box events to a
 * FacebookSettingsViewModel that holds a reference to this page. Unlinking asks for confirmation,
 * then unlinks and goes back. The share-location row opens a separate page, and every arrival here
 * resets the view model's share-location binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    /// <summary>
    /// Configure Facebook account settings
    /// </summary>
    public partial class FacebookSettingsPage
    {
        /// <summary>
        /// Construct an instance
        /// </summary>
        public FacebookSettingsPage()
            : base(true)
        {
            this.InitializeComponent();
            // Created in the constructor, not on navigation, so it exists before OnPageNavigated
            // or any tap handler uses GetViewModel.
            this.ViewModel = new FacebookSettingsViewModel(this);
        }

        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="param">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Runs on every navigation, including returning from the share-locations page.
            this.GetViewModel().ResetShareLocationBinding();
        }

        private FacebookSettingsViewModel GetViewModel()
        {
            return this.ViewModel as FacebookSettingsViewModel;
        }

        private void Unlink_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            bool result = this.ShowMessageWithButtons(StringLibrary.FacebookSettings_ConfirmUnlink, StringLibrary.FacebookSettings_ConfirmUnlinkTitle, MessageBoxButton.OKCancel);

            // A false result means the user did not confirm, so the account stays linked.
            if (result == false)
            {
                return;
            }

            this.GetViewModel().UnlinkAccount();
            // The account is unlinked before the page goes back.
            this.GoBack();
        }

        private void ShareLocation_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/sharelocationspage.xaml"));
        }

        private void ShareLikes_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checked and unchecked events map one-to-one onto enabling and disabling sharing in
            // the view model.
            this.GetViewModel().EnableShare();
        }

        private void ShareLikes_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.GetViewModel().DisableShare();
        }
    }
}
