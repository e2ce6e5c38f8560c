/*
 * Handles the settings page: account actions, preferences, support links, and toggles stored in
 * SettingsModel. On first navigation it creates the view model, copies the saved toggle states
 * into the controls and hides the developer pivot. On every navigation it rebuilds the support
 * list, adding the feedback entry only when a Facebook access token is stored. Each list handler
 * acts on the selected index and then resets the selection to -1, so the same entry can be tapped
 * again. Logging out clears push-notification and autocomplete state after the view model's logout
 * command runs.
 */
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Common.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using SettingsViewModel = Ralrazo.NewCore.ViewModels.SettingsViewModel;

namespace Ralrazo.Views
{
    public partial class SettingsPage : RalrazoPage
    {
        /// <summary>
        /// Index order here must match the cases in SupportListBox_OnSelectionChanged. Feedback is
        /// index 0.
        /// </summary>
        private readonly List<string> settingsItemsWithFeedback = new List<string>
        {
            StringLibrary.Settings_Button_Feedback,
            StringLibrary.Settings_Button_HelpCenter,
            StringLibrary.Settings_Button_Blog,
            StringLibrary.Settings_Button_PrivacyPolicy,
            StringLibrary.Options_Link_TermsService,           
            StringLibrary.Settings_Button_About
        };
        /// <summary>
        /// The same entries without Feedback. The selection handler shifts indexes by one when this
        /// list is shown.
        /// </summary>
        private readonly List<string> settingsItemsWithoutFeedback = new List<string>
        {
            StringLibrary.Settings_Button_HelpCenter,
            StringLibrary.Settings_Button_Blog,
            StringLibrary.Settings_Button_PrivacyPolicy,
            StringLibrary.Options_Link_TermsService,
            StringLibrary.Settings_Button_About
        };

        public SettingsPage() : base(true)
        {
            this.InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (this.ViewModel == null)
            {
                this.ViewModel = new SettingsViewModel(this, App.ApiModel);
                // These assignments can raise the Checked handlers. The live tile handlers return
                // early when the stored value already matches, so the background agent is not
                // restarted just by opening the page.
                MuteVideoCheckBox.IsChecked = SettingsModel.Instance.SoundEnabled;
                LiveTileToggleSwitch.IsChecked = SettingsModel.Instance.LiveTileEnabled;
                RageShakeToggleSwitch.IsChecked = SettingsModel.Instance.RageShakeEnabled;

                // The developer pivot is not shown
                this.SettingsPivot.Items.Remove(DeveloperPivotItem);
            }

            var viewModel = this.ViewModel as SettingsViewModel;

            if (viewModel == null)
                return;

            var facebookAccessToken = SettingsModel.Instance.FacebookAccessToken;

            // Rebuilt on every visit because the Facebook token can appear or disappear between
            // visits.
            viewModel.SupportItems.Clear();

            List<string> items = string.IsNullOrEmpty(facebookAccessToken) ? settingsItemsWithoutFeedback : this.settingsItemsWithFeedback;
            foreach (var item in items)
            {
                viewModel.SupportItems.Add(item);
            }
        }

        private void SupportListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox == null)
                return;

            var index = listBox.SelectedIndex;

            // Without a token the feedback row is absent, so indexes are shifted to match the full
            // list. For example, tapping the first row (index 0, Help Center) becomes 1. An index
            // of -1 is left alone, so it matches no case.
            if (string.IsNullOrEmpty(SettingsModel.Instance.FacebookAccessToken) && index != -1)
                ++index;

            switch (index)
            {
                case 0:
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/rageshakepage.xaml"), "Feedback", null);
                    break;
                case 1:
                    LaunchBrowser("http://help.photoshare.example");
                    break;
                case 2:
                    LaunchBrowser("http://blog.photoshare.example/");
                    break;
                case 3:
                    LaunchBrowser("http://www.photoshare.example/legal/privacy/");
                    break;
                case 4:
                    LaunchBrowser("http://www.photoshare.example/legal/terms/");
                    break;
                case 5:
                    GoToAboutPage();
                    break;
            }

            // Clearing the selection raises SelectionChanged again with -1. That matches no case,
            // and the row can be tapped again.
            listBox.SelectedIndex = -1;
        }

        private void GoToAboutPage()
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/aboutpage.xaml"), null, null);
        }

        private static void LaunchBrowser(string uri)
        {
            // Uri parsing throws on a malformed string, so each address passed in must be
            // absolute.
            var task = new WebBrowserTask { Uri = new Uri(uri) };
            task.Show();
        }

        private void UserListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox == null)
                return;

            // The case numbers follow the row order of the user list.
            switch (listBox.SelectedIndex)
            {
                //Edit Profile
                case 0:
                    this.GoToEditProfile();
                    break;
                //Find Friends
                case 1:
                    this.GoToFindFriends();
                    break;
                //Your Activity
                case 2:
                    this.GoToUserLiked();
                    break;
                case 3:
                    // Search history is cleared only after the user presses OK.
                    var result = MessageBox.Show(StringLibrary.EditProfile_PhotosPrivateDialogTitle, "", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        App.SettingsModel.ClearSearchHistory();
                    }
                    break;
                //Log out
                case 4:
                    this.Logout();
                    break;
            }

            listBox.SelectedIndex = -1;
        }


        private void PreferencesListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;

            if (listBox == null)
                return;

            switch (listBox.SelectedIndex)
            {
                //Share Settings
                case 0:
                    this.GoToShareSettings();
                    break;
                // Row 1 has no action; it is handled only so the selection is reset.
                case 1:
                    break;
            }

            listBox.SelectedIndex = -1;
        }

        private void GoToShareSettings()
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/sharesettingspage.xaml"), null, null);
        }

        private void GoToFindFriends()
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/FindFriendsSettingsPage.xaml"), null, null);
        }

        private void GoToUserLiked()
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/userlikedpage.xaml"), null, null);
        }

        private void GoToEditProfile()
        {
            NavigateTo(NavigationUtility.GetNavigationUri("/views/editprofilepage.xaml"), null, null);
        }

        protected override void CreateApplicationBarItems()
        {
            base.CreateApplicationBarItems();
            // The base items are built first, and then every menu item is removed, leaving this
            // page with no application bar menu.
            ApplicationBar.MenuItems.Clear();
        }

        private void Logout()
        {
            var result = MessageBox.Show(StringLibrary.Logout_Description,
                StringLibrary.Logout_Title, MessageBoxButton.OKCancel);

            // Cancel leaves the user logged in, and no state is touched.
            if (result != MessageBoxResult.OK)
                return;

            var viewModel = this.ViewModel as SettingsViewModel;
            if (viewModel == null)
            {
                return;
            }

            (this.ViewModel as SettingsViewModel).LogoutCommand.Execute(null);
            // MinValue is earlier than any real date, so the stored autocomplete list expiry lies
            // in the past for the next account.
            SettingsModel.Instance.AutocompleteUserListExpiryDate = DateTime.MinValue;

            // Push notifications are closed and marked uninitialized, so setup can run again after
            // the next login.
            PushNotificationHandler.Instance.Close();
            PushNotificationHandler.Instance.IsInitialized = false;
            AutocompleteUserCacheManager.Instance.DeleteAutocompleteDatabase();

            // Start with an empty database for the next account
            AutocompleteUserCacheManager.Instance.CreateAutocompleteDatabase();
        }

        /// <summary>
        /// The developer pivot item is removed on first navigation, so this handler is reached only
        /// if that removal is taken out.
        /// </summary>
        private void DeveloperListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Crash the app on purpose
            throw new Exception("Force Crashed the app");
        }


        private void LiveTile_Checked(object sender, RoutedEventArgs e)
        {
            // The guard stops a repeat Checked event from starting the agent a second time.
            if (SettingsModel.Instance.LiveTileEnabled) return;
            SettingsModel.Instance.LiveTileEnabled = true;
            BackgroundAgentHelper.StartAgent(false);
        }

        private void LiveTile_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!SettingsModel.Instance.LiveTileEnabled) return;
            SettingsModel.Instance.LiveTileEnabled = false;
            // Stored notifications are cleared before the background agent is removed.
            NotificationStorageHelper.ClearNotifications();
            BackgroundAgentHelper.RemoveAgent();
        }

        private void RageShake_Checked(object sender, RoutedEventArgs e)
        {
            SettingsModel.Instance.RageShakeEnabled = true;
        }

        private void RageShake_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsModel.Instance.RageShakeEnabled = false;
        }

        private void PushSettings_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/pushsettingspage.xaml"), null, null);
        }

        private void Sound_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox state mirrors SoundEnabled directly; it was set from the same value on
            // first navigation.
            SettingsModel.Instance.SoundEnabled = true;
        }

        private void Sound_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsModel.Instance.SoundEnabled = false;
        }

        private void LockScreenSettings_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/LockScreenSettingsPage.xaml"), null, null);
        }
    }
}
