/*
 * Splits the localized privacy statement at its "{0}" and "{1}" markers into three text blocks,
 * and opens the absolute address stored in a clicked hyperlink button's TargetName in the phone's
 * web browser.
 */
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
namespace Ralrazo.Controls
{
    public partial class PrivacyStatementControl : UserControl
    {
        public PrivacyStatementControl()
        {
            this.InitializeComponent();
            string privacyStatement = StringLibrary.Register_PrivacyStatement;
            // Both markers must be present with "{0}" before "{1}"; a missing marker gives -1 here
            // and Substring below throws ArgumentOutOfRangeException.
            int indexOf = privacyStatement.IndexOf("{0}");
            int num = privacyStatement.IndexOf("{1}");
            this.Statement1.Text = privacyStatement.Substring(0, indexOf);
            // Each marker is three characters long, hence the +3 and -3. For "ab{0}cd{1}ef",
            // indexOf is 2 and num is 7, so the three blocks are "ab", Substring(5, 2) = "cd" and
            // Substring(10) = "ef".
            this.Statement2.Text = privacyStatement.Substring((indexOf + 3), ((num - indexOf) - 3));
            this.Statement3.Text = privacyStatement.Substring((num + 3));
        }
        #region Event Handlers
        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            HyperlinkButton button = sender as HyperlinkButton;
            // Throws when the sender is not a HyperlinkButton or has no TargetName.
            if (button == null || button.TargetName == null)
            {
                throw new ArgumentNullException("sender");
            }
            // TargetName must hold an absolute URI, otherwise the Uri constructor throws.
            WebBrowserTask task = new WebBrowserTask
            {
                Uri = new Uri (button.TargetName, UriKind.Absolute)
            };
            task.Show();
        }
        #endregion
    }
}
