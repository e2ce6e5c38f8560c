/*
 * Lets the user choose where a location share goes: the timeline, or one of the FacebookUserPage
 * items bound to the page's radio buttons. The choice is recorded in ShareLocationsViewModel, and
 * tapping the Done app bar button saves it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Common;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class ShareLocationsPage
    {

        // Constructor
        public ShareLocationsPage() : base(true)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is created only when none exists yet, so coming back to this page keeps
        /// the one already built, along with its selection.
        /// </summary>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel == null)
            {
                ViewModel = new ShareLocationsViewModel();
            }
        }

        protected override void CreateApplicationBarItems()
        {
            // The Done button uses the shared check icon, and tapping it runs SaveButtonOnClick.
            ApplicationBarIconButton saveAppBarButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            saveAppBarButton.Click += SaveButtonOnClick;
            ApplicationBar.Buttons.Add(saveAppBarButton);
        }

        private void SaveButtonOnClick(object sender, EventArgs eventArgs)
        {
            // GetViewModel returns null if ViewModel is not a ShareLocationsViewModel, so this
            // relies on OnPageNavigated having set it.
            GetViewModel().Save();
        }

        private ShareLocationsViewModel GetViewModel()
        {
            return ViewModel as ShareLocationsViewModel;
        }

        private void Page_Checked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            if (button == null)
            {
                return;
            }
            // Each radio button's DataContext is expected to be a FacebookUserPage; any other
            // sender or context is silently ignored.
            var page = button.DataContext as FacebookUserPage;
            if (page == null)
            {
                return;
            }
            GetViewModel().SetPageSelected(page);
        }

        private void Timeline_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike Page_Checked, this skips the call while ViewModel is still unset.
            if (ViewModel != null)
                GetViewModel().SetTimelineSelected();
        }
    }
}
