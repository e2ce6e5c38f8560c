/*
 * Lists the users tied to a media item. The navigation parameter is taken as the media id, and a
 * user-list view model is built once and loaded. Tapping a user's button opens that user's profile
 * page.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.Views
{
    public partial class LikersPage : RalrazoPage
    {
        public LikersPage() : base(true)
        {
            InitializeComponent();
            
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel != null)
                return;

            // A parameter that is not a string yields a null media id rather than an exception.
            var mediaId = param as string;
            ViewModel = new UserListViewModel(this, App.ApiModel, mediaId);
            (ViewModel as UserListViewModel).Refresh();
        }

        void UserOnTap(object sender, GestureEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            // Buttons whose Tag is not a User are ignored.
            var user = button.Tag as NewCore.Contracts.DTOs.User;
            if (user != null)
            {
                // The profile page receives both the user object and the username.
                NavigateTo(NavigationUtility.GetNavigationUri("/views/profilepage.xaml"), user, user.Username);
            }
        }

        /// <summary>
        /// Reloads the list through the existing view model; before one exists it does nothing.
        /// </summary>
        protected override void RefreshPage()
        {
            var userListViewModel = ViewModel as UserListViewModel;
            if (userListViewModel != null)
                userListViewModel.Refresh();
        }
    }
}
