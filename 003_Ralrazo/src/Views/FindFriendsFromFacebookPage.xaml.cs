using System;
using System.ComponentModel;
using System.Windows;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using NavigationService = System.Windows.Navigation.NavigationService;

namespace Ralrazo.Views
{
    /// <summary>
    /// Offers to find Facebook friends
    /// </summary>
    public partial class FindFriendsFromFacebookPage
    {
        /// <summary>
        /// Construct an instance
        /// </summary>
        public FindFriendsFromFacebookPage()
            : base(true)
        {
            // Passing true to the base constructor matches the other pages in this flow.
            this.InitializeComponent();
        }
        private void FindFacebookFriends_OnClick(object sender, RoutedEventArgs e)
        {
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookfriendspage.xaml"));
        }
        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="param">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
        }

        /// <summary>
        /// Create all application bar menu items here
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            // Existing buttons are cleared so Skip is the only app bar action.
            this.ApplicationBar.Buttons.Clear();
            var skipButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Skip, Utilities.MultiResImageChooserUri.NextUri);
            skipButton.Click += this.skipButton_Click;
            this.ApplicationBar.Buttons.Add(skipButton);
        }

        private void skipButton_Click(object sender, EventArgs e)
        {
            var descriptionText = StringLibrary.AddContacts_SkipCheckBody;
            var caption = StringLibrary.AddContacts_SkipCheckTitle;
            // Only a confirmed skip moves on to the contacts registration step.
            bool result = this.ShowMessageWithButtons(descriptionText, caption, MessageBoxButton.OKCancel);
            if (result == true)
            {
                this.NavigateTo(NavigationUtility.GetNavigationUri("/views/FindFriendsFromContactsRegPage.xaml"));
            }
        }

        /// <summary>
        /// Navigates to home instead of going back.
        /// </summary>
        /// <param name="e">event args</param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // e.Cancel is set, so the default back navigation does not run after going home.
            e.Cancel = true;
            this.GoToHome(false);
        }
    }
}
