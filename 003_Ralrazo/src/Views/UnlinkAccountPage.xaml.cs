/*
 * Confirms and performs the unlinking of one external account, whose name arrives as the
 * navigation parameter, such as "Twitter" from the share settings page. If the user agrees in an
 * OK/Cancel prompt, the view model unlinks the account and the page goes back; cancelling leaves
 * everything as it was.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Ralrazo.Common;
using Ralrazo.Localization;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    public partial class UnlinkAccountPage
    {

        // Constructor
        public UnlinkAccountPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, Object param)
        {
            if (this.ViewModel == null)
            {
                this.ViewModel = new UnlinkAccountViewModel(this, param as String);
            }
        }

        private UnlinkAccountViewModel GetViewModel()
        {
            return this.ViewModel as UnlinkAccountViewModel;
        }

        void Unlink_OnTap(object sender, GestureEventArgs e)
        {
            // The account name fills the placeholder in the localized prompt.
            String message = String.Format(StringLibrary.UnlinkAccount_Message_Unlink, GetViewModel().AccountType);

            Boolean result = this.ShowMessageWithButtons(message, StringLibrary.MessageTitle_AreYouSure, MessageBoxButton.OKCancel);
            if (!result)
            {
                return;
            }

            GetViewModel().UnlinkAccount();
            GoBack();
        }
    }
}
