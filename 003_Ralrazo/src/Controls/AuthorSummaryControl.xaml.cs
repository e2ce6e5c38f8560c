/*
 * Lets a tap or a command on an author summary open that author's profile page, or a search page
 * for a photo's location. Both actions take the navigation object from LayoutRoot.Tag and their
 * data from the Tag of the element involved. The markup or the owner of the control must set those
 * Tags before either action can navigate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.Controls
{
    public partial class AuthorSummaryControl : UserControl
    {
        private readonly ICommand profileCommand;
        public AuthorSummaryControl()
        {
            this.InitializeComponent();
            this.profileCommand = new DelegateCommand(ProfileCommandAction);
            Loaded += AuthorSummaryControl_Loaded;
        }

        void AuthorSummaryControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public ICommand ProfileCommand
        {
            get { return this.profileCommand; }
        }
        internal void ProfileCommandAction(object p)
        {
            // Both Tags are cast with as, so a missing or wrongly typed value in either makes the
            // command do nothing instead of throwing.
            var uiOperations = this.LayoutRoot.Tag as IUiOperations;
            var user = this.ActionButton.Tag as User;
            
            if (user != null && uiOperations != null)
            {
                uiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), user, user.Username);
            }
        }

        private void ImageBrush_OnImageOpened(object sender, RoutedEventArgs e)
        {

        }

        private void PhotoLocation_Tap(object sender, GestureEventArgs e)
        {
            var uiOperations = this.LayoutRoot.Tag as IUiOperations;
            if (!(sender is TextBlock))
            {
                return;
            }

            // Only a TextBlock sender gets here, and whatever its Tag holds, null included, is
            // passed on as the navigation data.
            var location = (sender as TextBlock).Tag;
            if (uiOperations != null)
            {
                uiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/locationsearchresultspage.xaml"), location);
            }
        }
    }
}
