using System;
using System.Windows;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using NavigationService = System.Windows.Navigation.NavigationService;

namespace Ralrazo.Views
{
    /// <summary>
    /// Offers to find friends from contacts during registration
    /// </summary>
    public partial class FindFriendsFromContactsRegPage
    {
        /// <summary>
        /// Construct an instance
        /// </summary>
        public FindFriendsFromContactsRegPage()
            : base(true)
        {
            this.InitializeComponent();
        }

        private void FindContacts_OnClick(object sender, RoutedEventArgs e)
        {
            var descriptionText = StringLibrary.AddContacts_MessageBoxDescription;
            var caption = StringLibrary.AddContacts_MessageBoxTitle;
            // Contacts are read only after the user accepts the prompt; Cancel keeps the user
            // here.
            bool result = this.ShowMessageWithButtons(descriptionText, caption, MessageBoxButton.OKCancel);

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
            // Arriving with true removes the previous registration page, so Back does not return
            // to an earlier finished step.
            if (param is bool && (bool)param)
            {
                this.RemoveBackEntry();
            }
        }

        /// <summary>
        /// Create all application bar menu items here
        /// </summary>
        protected override void CreateApplicationBarItems()
        {
            // Cleared first so buttons added by the base page are not kept alongside Skip.
            this.ApplicationBar.Buttons.Clear();
            var skipButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Skip, Utilities.MultiResImageChooserUri.NextUri);
            skipButton.Click += this.skipButton_Click;
            this.ApplicationBar.Buttons.Add(skipButton);
        }

        private void skipButton_Click(object sender, EventArgs e)
        {
            var descriptionText = StringLibrary.AddContacts_SkipCheckBody;
            var caption = StringLibrary.AddContacts_SkipCheckTitle;
            // Skipping needs confirmation; only OK moves on to suggested friends.
            bool result = this.ShowMessageWithButtons(descriptionText, caption, MessageBoxButton.OKCancel);
            if (result == true)
            {
                this.NavigateTo(NavigationUtility.GetNavigationUri("/views/suggestedFriendsPage.xaml"));
            }
        }
    }
}
