/*
 * Starting page for finding friends through Facebook or contacts. Its app bar and Back behaviour
 * depend on the current find-friends flow. CreateApplicationBarItems reads the flow into flowType,
 * and OnPageNavigated and OnBackKeyPress only read that field, so until it runs they see the
 * field's default value. In the registration flow the page removes its back entry, offers a skip
 * button to suggested friends, and sends Back to home. In the settings flow it uses the base app
 * bar and Back handling.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Utilities;

namespace Ralrazo.Views
{
    /// <summary>
    /// Find Friends from Facebook/Contacts
    /// </summary>
    public partial class FindFriendsPage
    {
        /// <summary>
        /// Written only by GetFlowType, which CreateApplicationBarItems calls.
        /// </summary>
        private FlowType flowType;

        /// <summary>
        /// Construct an instance
        /// </summary>
        public FindFriendsPage()
            : base(true)
        {
            this.InitializeComponent();
        }

        private void FindContacts_OnClick(object sender, RoutedEventArgs e)
        {
            var descriptionText = StringLibrary.AddContacts_MessageBoxDescription;
            var caption = StringLibrary.AddContacts_MessageBoxTitle;
            bool result = this.ShowMessageWithButtons(descriptionText, caption, MessageBoxButton.OKCancel);

            // Only a true result (OK) opens the contacts list; otherwise the page stays.
            if (result == true)
            {
                this.NavigateTo(NavigationUtility.GetNavigationUri("/views/findfriendsfromcontactspage.xaml"));
            }
        }

        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="param">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // Dropping the back entry in registration means the previous page cannot be reached by
            // going back from here.
            if (this.flowType == FlowType.Registration)
            {
                this.RemoveBackEntry();
            }
        }

        /// <summary>
        /// Create all application bar menu items here
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            this.GetFlowType();

            // A flow other than these two adds neither the base items nor the skip button.
            switch (this.flowType)
            {
                case FlowType.SettingsConnectToRalrazo:
                    base.CreateApplicationBarItems();
                    break;

                case FlowType.Registration:
                    // Buttons and menu items are cleared first, so the skip button is the only app
                    // bar item in registration.
                    this.ApplicationBar.Buttons.Clear();
                    this.ApplicationBar.MenuItems.Clear();
                    var skipButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Skip, Utilities.MultiResImageChooserUri.CheckUri);
                    skipButton.Click += this.SkipButtonOnClick;
                    this.ApplicationBar.Buttons.Add(skipButton);
                    break;
            }
        }

        /// <summary>
        /// In the registration flow, navigates to home instead of going back.
        /// </summary>
        /// <param name="e">event args</param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (this.flowType == FlowType.Registration)
            {
                // Cancelling stops the default back navigation, and the page goes home instead.
                e.Cancel = true;
                this.GoToHome(false);
            }
            else
            {
                base.OnBackKeyPress(e);
            }
        }
        private void SkipButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Unlike the contacts and Facebook pages' skip handlers, this navigation passes no
            // extra argument.
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/suggestedFriendsPage.xaml"));
        }
        private void GetFlowType()
        {
            this.flowType = FindFriendsFlow.GetCurrentFlow();
        }

        private void FindFacebookFriends_OnClick(object sender, RoutedEventArgs e)
        {
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookfriendspage.xaml"));
        }

    }
}
