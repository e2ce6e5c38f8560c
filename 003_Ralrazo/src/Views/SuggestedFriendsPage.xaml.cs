/*
 * Shows suggested friends in either the settings flow or the registration flow. The view model is
 * created in the constructor. CreateApplicationBarItems reads the current flow from
 * FindFriendsFlow into flowType and builds buttons for that flow. OnPageNavigated uses flowType to
 * set IsRegisterPage and removes the back entry when it receives a true flag.
 */
using System;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.Utilities;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class SuggestedFriendsPage : RalrazoPage
    {
        /// <summary>
        /// Set only by GetFlowType, which is called from CreateApplicationBarItems; until then it
        /// holds the enum's default value.
        /// </summary>
        private Ralrazo.NewCore.FlowType flowType;

        public SuggestedFriendsPage() : base(true)
        {
            InitializeComponent();

            if (ViewModel == null)
            {
                ViewModel = new Ralrazo.NewCore.SuggestedFriendsViewModel(this, App.ApiModel, new JsonHelper());
            }
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object objectParam)
        {
            // Any flow other than these two leaves IsRegisterPage as it is.
            switch (flowType)
            {
                case Ralrazo.NewCore.FlowType.SettingsFlow:
                    (ViewModel as SuggestedFriendsViewModel).IsRegisterPage = false;
                    break;

                case Ralrazo.NewCore.FlowType.RegisterFlow:
                    (ViewModel as SuggestedFriendsViewModel).IsRegisterPage = true;
                    break;
            }

            bool? objectLoadedFromCache = objectParam as bool?;
            // The back entry is removed only for a boxed true value; null, false or any other type
            // leaves the back stack untouched.
            if (objectLoadedFromCache != null && (bool)objectLoadedFromCache)
            {
                RemoveBackEntry();
            }
        }

        protected override void CreateApplicationBarItems()
        {
            this.GetFlowType();

            switch (flowType)
            {
                case NewCore.FlowType.SettingsFlow:
                    // The settings flow keeps the base page's items.
                    base.CreateApplicationBarItems();
                    break;

                case FlowType.RegisterFlow:
                    // Both collections are cleared first, so rebuilding the bar does not duplicate
                    // the Skip button or the Refresh item.
                    ApplicationBar.Buttons.Clear();
                    ApplicationBar.MenuItems.Clear();
                    var skipIconButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Skip,
                        MultiResImageChooserUri.CheckUri);
                    var refreshMenuItem = RalrazoPage.CreateApplicationBarMenuItem(StringLibrary.AppBar_Refresh);
                    skipIconButton.Click += SkipButtonOnClick;
                    refreshMenuItem.Click += refreshButton_Click;
                    ApplicationBar.Buttons.Add(skipIconButton);
                    ApplicationBar.MenuItems.Add(refreshMenuItem);
                    break;
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            this.RefreshPage();
        }

        private void SkipButtonOnClick(object sender, EventArgs e)
        {
            // Clearing the back stack before going to the main page means the back key cannot
            // return into the registration pages.
            this.ClearPhoneBackStack();
            this.NavigateTo(NavigationUtility.GetNavigationUri("/views/mainpage.xaml"));
        }

        protected override void RefreshPage()
        {
            ((SuggestedFriendsViewModel) ViewModel).Refresh();
        }

        private void GetFlowType()
        {
            this.flowType = FindFriendsFlow.GetCurrentFlow();
        }
    }
}
