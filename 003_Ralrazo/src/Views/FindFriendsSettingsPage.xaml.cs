/*
 * Settings page that turns a list selection into navigation. Picking the first item opens the
 * find-friends page and picking the second opens suggested friends. Both go only after the
 * find-friends flow is marked as started from settings.
 */
using System.Windows.Navigation;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using System.Windows.Controls;

namespace Ralrazo.Views
{
    public partial class FindFriendsSettingsPage : RalrazoPage
    {
        public FindFriendsSettingsPage() : base(true)
        {
            InitializeComponent();
            
        }

        private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedIndex = FindFriendsListBox.SelectedIndex;
            // The flow type is set before navigating so the target page sees the settings flow; it
            // is set even when the index matches neither case.
            FindFriendsFlow.SetCurrentFlow(FlowType.Settings);
            switch (selectedIndex)
            {
                case 0:
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/findfriendspage.xaml"));
                    break;
                case 1:
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/suggestedFriendsPage.xaml"));
                    break;
            }
            // Clearing the selection lets the same item be picked again; this raises
            // SelectionChanged once more with index -1, which matches no case and only resets the
            // flow type.
            FindFriendsListBox.SelectedIndex = -1;
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            
        }
    }
}
