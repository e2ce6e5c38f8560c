/*
 * Collects an optional full name and phone number during sign-up and hands them to an
 * OptionalRegistrationViewModel to save. The done button either skips straight to the find-friends
 * page or copies both fields into the view model and starts SaveData. The Enter key moves focus
 * from the name box to the phone box, and then off the page's inputs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Ralrazo.Controls;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Ralrazo.Localization;

namespace Ralrazo.Views
{
    public partial class OptionalRegisterPage : RalrazoPage
    {
        public OptionalRegisterPage()
            : base(true)
        {
            InitializeComponent();            
        }

        #region OVERRIDES

        protected override void CreateApplicationBarItems()
        {
            ApplicationBar.Buttons.Clear();
            ApplicationBarIconButton doneButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);

            doneButton.Click += ContinueButtonOnClick;

            ApplicationBar.Buttons.Add(doneButton);
        }

        private OptionalRegistrationViewModel GetViewModel()
        {
            return ViewModel as OptionalRegistrationViewModel;
        }

        private void ContinueButtonOnClick(object sender, EventArgs e)
        {
            // Takes focus off the text boxes before their Text is read.
            Focus();
            // With both fields empty it navigates to the find-friends page and skips
            // saving.
            if (String.IsNullOrEmpty(FullName.Text) && String.IsNullOrEmpty(Phone.Text))
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/NuxFindFriendsPage.xaml"));
                return;
            }
            // If only one field is filled, both values are still copied, so the empty one reaches
            // the view model as an empty string.
            var viewModel = GetViewModel();
            viewModel.Phone = Phone.Text;
            viewModel.Name = FullName.Text;
            DisableAppBar();
            viewModel.SaveData();
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // A new view model is built on every arrival, so nothing typed earlier carries over.
            ViewModel = new OptionalRegistrationViewModel();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Cancelling the event stops the default back navigation; the page goes home instead.
            e.Cancel = true;
            GoToHome(false);
        }

        #endregion

        private void FullName_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Either the Enter key or platform key code 10 counts as Enter here.
            if (e.Key == Key.Enter || (e.PlatformKeyCode == 10))
            {
                Phone.Focus();
            }
        }

        private void Phone_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || (e.PlatformKeyCode == 10))
            {
                // Moves focus from the phone box onto the page itself.
                Focus(); 
            }
        }
    }
}
