namespace Ralrazo.Views
{
    using System.Collections.Generic;
    using Ralrazo.Helpers;
    using Ralrazo.NewCore;
    using Ralrazo.NewCore.ViewModels;
    using Microsoft.Phone.Controls;
    using Button = System.Windows.Controls.Button;

    /// <summary>
    /// The followers page.
    /// </summary>
    public partial class FollowersFollowingPage : RalrazoPage
    {
        /// <summary>
        /// Initializes a new instance of the FollowersFollowingPage class.
        /// </summary>
        public FollowersFollowingPage() : base(true)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the page navigated event.
        /// </summary>
        /// <param name="e">The event args.</param>
        /// <param name="param">The navigation param.</param>
        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // On back navigation the existing view model and its loaded lists are kept.
            if (this.ViewModel != null)
            {
                return;
            }

            var navigParam = param as Dictionary<string, string>;
            if (navigParam == null)
            {
                return;
            }

            string userIdStr = string.Empty;
            string type = string.Empty;
            string username = string.Empty;

            // Get target User ID 
            // At this time we should have a target User ID set due to either the use user card etc have set this up, or the use of a DeepLink.
            navigParam.TryGetValue("userId", out userIdStr);
            // Throws if userId is missing or not a number, so callers must always pass it.
            long userId = long.Parse(userIdStr);

            // Get Followers Or Following
            navigParam.TryGetValue("followersFollowingType", out type);
            // Any other value, or none, leaves the pivot on its default followers tab.
            if (type == "following")
            {
                this.FollowersFollowingPivot.SelectedIndex = 1;
            }

            // Get Username
            navigParam.TryGetValue("username", out username);

            // Create the new page view model 
            this.ViewModel = new FollowersFollowingViewModel(this, App.ApiModel, userId, username, new JsonHelper());
            ((FollowersFollowingViewModel)this.ViewModel).Initialise();
        }

        /// <summary>
        /// Handles the on tap action of the user button.
        /// </summary>
        /// <param name="sender">The sender of the notification which is the user button.</param>
        /// <param name="e">The event argument.</param>
        private void UserOnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var viewNotificationsButton = sender as Button;
            if (viewNotificationsButton == null)
            {
                return;
            }

            var userCommand = viewNotificationsButton.Tag as DelegateCommand;
            if (userCommand != null)
            {
                userCommand.Execute(null);
            }
        }

        /// <summary>
        /// Handles the on tap action of the follow button.
        /// </summary>
        /// <param name="sender">The sender of the notification which is the follow button.</param>
        /// <param name="e">The event argument.</param>
        private void FollowButtonTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var viewNotificationsButton = sender as Button;
            if (viewNotificationsButton == null)
            {
                return;
            }

            var followCommand = viewNotificationsButton.Tag as DelegateCommand;
            if (followCommand == null)
            {
                return;
            }

            // Marks the tap handled so it does not also reach tap handlers on enclosing elements.
            e.Handled = true;
            followCommand.Execute(null);
        }

        /// <summary>
        /// Refreshes the page
        /// </summary>
        protected override void RefreshPage()
        {
            (this.ViewModel as FollowersFollowingViewModel).GetFollowersFollowing();
        }
    }
}
