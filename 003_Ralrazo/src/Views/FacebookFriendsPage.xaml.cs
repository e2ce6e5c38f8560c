/*
 * Lists the user's Facebook friends in a pivot and lets the user follow them one at a time or all
 * at once, with a FacebookFriendsViewModel doing the work. The view model is created on first
 * navigation, and only when a Facebook access token exists. Without a token the page opens the
 * Facebook page, and if the user comes Back still without a token the page closes.
 * CreateApplicationBarItems adds the follow-all button first, and DisableAppBar, EnableAppBar and
 * HidePivot treat Buttons[0] as that button. The per-row tap handlers run a DelegateCommand taken
 * from the tapped button's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    /// <summary>
    /// Displays Facebook friends on Ralrazo
    /// </summary>
    public partial class FacebookFriendsPage : RalrazoPage
    {
        /// <summary>
        /// Kept so DisableAppBar can disable only this button during registration; it stays null
        /// until CreateApplicationBarItems runs.
        /// </summary>
        ApplicationBarIconButton followAll;

        /// <summary>
        /// Construct an instance
        /// </summary>
        public FacebookFriendsPage()
            : base(true)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="objectParam">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(NavigationEventArgs e, object objectParam)
        {
            // The Back case must be tested before the plain no-token case. Without it, returning
            // from the Facebook page unlinked would send the user straight back there instead of
            // closing this page.
            if (e.NavigationMode == NavigationMode.Back && string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                this.GoBack();
            }
            else if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                this.NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
            }
            else if (this.ViewModel == null)
            {
                // The grid is shown and the view model is built only on this branch, so later
                // navigations with a token keep the existing view model.
                this.MainGrid.Visibility = Visibility.Visible;
                this.ViewModel = new FacebookFriendsViewModel(true);
            }
        }

        /// <summary>
        /// Create all application bar menu items here
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            this.followAll = CreateApplicationBarIconButton(StringLibrary.AppBar_FollowAll, new Uri("/Assets/add.png", UriKind.Relative));
            this.followAll.Click += this.FollowAll;
            this.ApplicationBar.Buttons.Add(this.followAll);

            // The continue button is added after follow-all, so follow-all stays at index 0, where
            // EnableAppBar and HidePivot look for it.
            var currentFlow = NewCore.FindFriendsFlow.GetCurrentFlow();
            if (currentFlow == NewCore.FlowType.Registration)
            {
                var skipButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Continue, Utilities.MultiResImageChooserUri.NextUri);
                skipButton.Click += this.Skip;
                this.ApplicationBar.Buttons.Add(skipButton);
            }
        }

        private void Skip(object sender, EventArgs e)
        {
            // FindFriendsFromContactsRegPage removes its back entry when its navigation parameter
            // is a true bool, which is what this extra argument feeds.
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/FindFriendsFromContactsRegPage.xaml"), true);
        }

        private void FollowAll(object sender, EventArgs e)
        {
            // The view model is null if no token was found, so the cast is checked before the
            // call.
            var vm = this.ViewModel as FacebookFriendsViewModel;
            if (vm != null)
            {
                vm.FollowAll();
            }
        }
        /// <summary>
        /// Disable app bar
        /// </summary>
        public override void DisableAppBar()
        {
            // During registration only follow-all is disabled, so the continue button stays
            // usable. Otherwise the whole bar is hidden through the dispatcher.
            var currentFlow = NewCore.FindFriendsFlow.GetCurrentFlow();
            if (currentFlow == NewCore.FlowType.Registration && this.followAll != null)
            {
                this.followAll.IsEnabled = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(() => this.ApplicationBar.IsVisible = false);
            }
        }
        /// <summary>
        /// Enable app bar
        /// </summary>
        public override void EnableAppBar()
        {
            // Undoes either branch of DisableAppBar by re-enabling Buttons[0] and showing the bar,
            // queued onto the UI thread.
            this.InvokeActionOnUiThread(() =>
                                        {
                                            var button = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                                            if (button != null)
                                            {
                                                button.IsEnabled = true;
                                            }

                                            this.ApplicationBar.IsVisible = true;
                                        });
        }

        private void UserOnTap(object sender, GestureEventArgs e)
        {
            var element = sender as Button;
            if (element == null)
            {
                return;
            }

            // The Tag is expected to hold a DelegateCommand, which runs with a null parameter; a
            // button with any other Tag is ignored.
            var usernameTap = element.Tag as NewCore.DelegateCommand;
            if (usernameTap != null)
            {
                usernameTap.Execute(null);
            }
        }

        private void FollowButtonTap(object sender, GestureEventArgs e)
        {
            var element = sender as Button;
            if (element == null)
            {
                return;
            }

            var tappedFollowButton = element.Tag as NewCore.DelegateCommand;
            if (tappedFollowButton == null)
            {
                return;
            }

            // Marked handled before the command runs, so the tap does not bubble to handlers on
            // enclosing elements.
            e.Handled = true;
            tappedFollowButton.Execute(null);

            // Re-enable app bar if unfollow is successful
            if (!string.IsNullOrEmpty(element.Name) && element.Name.Contains("UnfollowButton"))
            {
                this.EnableAppBar();
            }
        }

        /// <summary>
        /// Hides the Find Facebook friends pivot if the user has no FB friends, or none found.
        /// </summary>
        public void HidePivot(int pivotItem)
        {
            this.InvokeActionOnUiThread(() =>
                                        {
                                            // An out-of-range index removes nothing. For example,
                                            // HidePivot(5) on a two-item pivot skips both checks
                                            // and changes nothing.
                                            if (pivotItem >= 0 && this.FriendsPivot.Items.Count > pivotItem)
                                            {
                                                this.FriendsPivot.Items.Remove(this.FriendsPivot.Items[pivotItem]);
                                            }
                                            // Only index 0 also disables the first app bar button,
                                            // the follow-all button. For example, HidePivot(0) on
                                            // two items removes the first item and disables
                                            // follow-all.
                                            if (pivotItem == 0 && this.ApplicationBar.Buttons.Count > 0 && this.ApplicationBar.Buttons[0] is ApplicationBarIconButton)
                                            {
                                                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                                            }
                                        });
        }
    }
}
