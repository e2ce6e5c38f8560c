/*
 * Lists people found among the phone's contacts, each with profile and follow buttons, plus a
 * follow-all app bar button. All of it is backed by a FindFriendsFromContactsViewModel created on
 * first navigation. During registration a continue button leads on to suggested friends.
 * DisableAppBar, EnableAppBar and HidePivot change the first app bar button or the bar's
 * visibility. EnableAppBar and HidePivot make their changes through InvokeActionOnUiThread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    /// <summary>
    /// Displays friends found from contacts in a list
    /// </summary>
    public partial class FindFriendsFromContactsPage : RalrazoPage
    {
        /// <summary>
        /// Kept so DisableAppBar can disable just this button during registration; it stays null
        /// until CreateApplicationBarItems runs.
        /// </summary>
        ApplicationBarIconButton followAll;

        /// <summary>
        /// Construct an instance
        /// </summary>
        public FindFriendsFromContactsPage()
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
            // Built only once, so returning to the page keeps the existing list and its follow
            // states.
            if (this.ViewModel == null)
            {
                this.ViewModel = new FindFriendsFromContactsViewModel(true);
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

            // Added after follow-all so that follow-all stays at index 0, where EnableAppBar and
            // HidePivot look for it.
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
            // The true extra argument goes along with the navigation to suggested friends.
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/suggestedFriendsPage.xaml"), true);
        }

        private void FollowAll(object sender, EventArgs e)
        {
            // Guards the case where the button is clicked before OnPageNavigated has created the
            // view model.
            var vm = this.ViewModel as FindFriendsFromContactsViewModel;
            if (vm != null)
            {
                vm.FollowAll();
            }
        }

        /// <summary>
        /// Enable app bar
        /// </summary>
        public override void EnableAppBar()
        {
            // Shows the bar and re-enables Buttons[0], reversing whichever branch of DisableAppBar
            // ran.
            this.InvokeActionOnUiThread(() =>
                                        {
                                            this.ApplicationBar.IsVisible = true;
                                            var button = this.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                                            if (button != null)
                                            {
                                                button.IsEnabled = true;
                                            }
                                        });
        }
        /// <summary>
        /// Disable app bar
        /// </summary>
        public override void DisableAppBar()
        {
            // During registration only follow-all is disabled, so continue stays usable. Otherwise
            // the bar is hidden directly, without the dispatcher, on whatever thread calls this.
            var currentFlow = NewCore.FindFriendsFlow.GetCurrentFlow();
            if (currentFlow == NewCore.FlowType.Registration && this.followAll != null)
            {
                this.followAll.IsEnabled = false;
            }
            else
            {
                this.ApplicationBar.IsVisible = false;
            }
        }
        private void UserOnTap(object sender, GestureEventArgs e)
        {
            var element = sender as Button;
            if (element == null)
            {
                return;
            }

            // The Tag is expected to hold a DelegateCommand, which runs with a null parameter; any
            // other Tag makes the tap do nothing.
            var usernameTap = element.Tag as DelegateCommand;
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

            var tappedFollowButton = element.Tag as DelegateCommand;
            if (tappedFollowButton == null)
            {
                return;
            }

            // Marked handled before executing, so the tap does not bubble to handlers on enclosing
            // elements.
            e.Handled = true;
            tappedFollowButton.Execute(null);

            // Re-enable app bar if unfollow is successful
            if (!string.IsNullOrEmpty(element.Name) && element.Name.Contains("UnfollowButton"))
            {
                // Reached only for buttons whose Name contains "UnfollowButton", right after
                // Execute returns, whatever the command did.
                this.EnableAppBar();
            }
        }

        /// <summary>
        /// Hides the Find friends pivot if the user has no contacts, or none found.
        /// </summary>
        public void HidePivot(int pivotItem)
        {
            this.InvokeActionOnUiThread(() =>
                                        {
                                            // Negative or too-large indices remove nothing. For
                                            // example, HidePivot(3) on a one-item pivot changes
                                            // nothing.
                                            if (pivotItem >= 0 && this.FriendsPivot.Items.Count > pivotItem)
                                            {
                                                this.FriendsPivot.Items.Remove(this.FriendsPivot.Items[pivotItem]);
                                            }
                                            // Removing item 0 also disables follow-all; other
                                            // indices leave the app bar alone.
                                            if (pivotItem == 0 && this.ApplicationBar.Buttons.Count > 0 && this.ApplicationBar.Buttons[0] is ApplicationBarIconButton)
                                            {
                                                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
                                            }
                                        });
        }
    }
}
