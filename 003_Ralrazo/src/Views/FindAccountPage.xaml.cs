/*
 * Finds an account by username or email. Each navigation reuses a single view model, built on
 * first arrival with the shared App.ApiModel, and clears its query so the search box starts empty.
 * Once the page loads, focus goes to the username/email input.
 */
using System.Windows;
using System.Windows.Navigation;
using Ralrazo.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.Views
{
    public partial class FindAccountPage : RalrazoPage
    {
        public FindAccountPage() : base(false)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel == null)
            {
                ViewModel = new FindAccountViewModel(this, App.ApiModel);
            }
            (ViewModel as FindAccountViewModel).Query = string.Empty;
        }

        void FindAccountPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            UsernameEmailTextBoxControl.FocusOnTextBox();
        }
    }
}
