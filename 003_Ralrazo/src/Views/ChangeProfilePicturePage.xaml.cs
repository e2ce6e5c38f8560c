/*
 * Lets the user replace or remove their profile picture. On the first navigation it builds a
 * ProfileViewModel, and when no parameter is passed it initialises that view model with the
 * current user's info and listens for its PictureChanged event. The three tap handlers only
 * forward to the view model's take, choose and remove actions. When the view model reports a new
 * picture, the bytes are wrapped in a stream on the UI thread and handed back to
 * UpdateProfilePicture.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ralrazo.Controls;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.ViewModels;
using Ralrazo.NewCore;
using Ralrazo.Utilities;
using Ralrazo.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;

namespace Ralrazo.Views
{
    public 	partial class ChangeProfilePicturePage : RalrazoPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeProfilePicturePage() : base(true)
        {
            this.InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // The view model is built only once, so later navigations reuse it and PictureChanged
            // is subscribed at most once for it.
            if (this.ViewModel == null)
            {
                ILocalStorage localStorage = new LocalStorageHelper();
                this.ViewModel = new Ralrazo.ViewModels.ProfileViewModel(new WebClientHelper(), App.ApiModel, localStorage, false, null);
                // With a non-null parameter the view model is created but is neither initialised
                // nor subscribed here.
                if (param == null)
                {
                    (this.ViewModel as Ralrazo.ViewModels.ProfileViewModel).Initialise(App.ApiModel.GetCurrentUserInfo(false), "", false);
                    (this.ViewModel as Ralrazo.ViewModels.ProfileViewModel).PictureChanged += EditProfilePictureChanged;
                }

            }
        }

        private void EditProfilePictureChanged(object sender, PictureChangedEventArgs e)
        {
            // The update is queued onto the UI thread whichever thread raised the event.
            InvokeActionOnUiThread(() =>
            {
                // A missing byte array gives a null stream rather than an empty one, and that null
                // is passed to UpdateProfilePicture.
                Stream profilePictureStream = null;
                if (e.ProfilePictureStream != null)
                    profilePictureStream = new MemoryStream(e.ProfilePictureStream);
                (this.ViewModel as ProfileViewModel).UpdateProfilePicture(profilePictureStream);
            });

        }

        private void TakePhoto_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Until OnPageNavigated has set a ProfileViewModel, a tap does nothing.
            var viewModel = this.ViewModel as ProfileViewModel;

            if (viewModel != null)
            {
                viewModel.TakePhotoAction();
            }
        }

        private void ChooseFromLibrary_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var viewModel = this.ViewModel as ProfileViewModel;

            if (viewModel != null)
            {
                viewModel.ChoosePhotoAction();
            }
        }

        private void RemovePhoto_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var viewModel = this.ViewModel as ProfileViewModel;

            if (viewModel != null)
            {
                viewModel.RemovePictureAction();
            }
        }
    }
}
