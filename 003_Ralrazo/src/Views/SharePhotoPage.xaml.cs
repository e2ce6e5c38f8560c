/*
 * Lets the user add a caption, location and people tags to a captured photo, choose which
 * connected services receive it, and then run the share command. Each navigation to the page takes
 * the shared CameraFlowManager instance, builds a SharePhotoViewModel around it the first time,
 * and switches off any service whose access token is not stored. Checking an unconnected service's
 * box asks the user to sign in, then either unchecks the box or opens that service's sign-in page.
 * The location and tag pages hand their results back through ReceivedBackParam, which passes them
 * to the view model. Caption focus switches the single Done button off and on, and the Foursquare
 * box is enabled or disabled as the location and the photo map toggle change.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Logging;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class SharePhotoPage : RalrazoPage
    {
        /// <summary>
        /// Reassigned from the singleton on every navigation; its UploadImage decides whether there
        /// is still a photo to share.
        /// </summary>
        private CameraFlowManager cameraFlowManager;
        /// <summary>
        /// Set by the caption focus handlers and read by the manipulation handler, which uses it to
        /// take focus away from the caption.
        /// </summary>
        private bool captionHasFocus;

        public SharePhotoPage()
            : base(true)
        {
            InitializeComponent();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Undoes the registration made in OnPageNavigated, so the caption is not left attached
            // to this page's autocomplete controls after it is left.
            Caption.RemoveAutoCompleteReferences();
            base.OnNavigatingFrom(e);
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            Caption.UpdateAutocompleteReferences(AutoCompleteContainer, this, AutocompleteItemsControl, true);
            cameraFlowManager = CameraFlowManager.Instance;
            // IsNavigationInitiator is false when the page is entered from outside the app; if the
            // upload image is also gone, there is nothing to share, so the user is sent home and
            // no view model is built.
            if (!e.IsNavigationInitiator && cameraFlowManager.UploadImage == null)
            {
                GoToHome();
                return;
            }

            // The view model is kept across navigations, so caption, tags and location survive a
            // trip to the location, tag or sign-in pages and back.
            if (ViewModel == null)
            {
                ViewModel = new SharePhotoViewModel(this, App.ApiModel, cameraFlowManager);
            }

            // This check and the five after it clear a service's selection whenever its token is
            // empty. For example, if the user checks a box, cancels that service's sign-in page
            // and comes back with no token, the selection is reset to false here.
            if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                ((SharePhotoViewModel)ViewModel).IsFacebookSelected = false;
            }

            if (string.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken))
            {
                ((SharePhotoViewModel)ViewModel).IsTwitterSelected = false;
            }

            if (string.IsNullOrEmpty(App.SettingsModel.TumblrAccessToken))
            {
                ((SharePhotoViewModel)ViewModel).IsTumblrSelected = false;
            }

            if (string.IsNullOrEmpty(App.SettingsModel.FoursquareAccessToken))
            {
                ((SharePhotoViewModel)ViewModel).IsFoursquareSelected = false;
            }

            if (string.IsNullOrEmpty(App.SettingsModel.FlickrAccessToken))
            {
                ((SharePhotoViewModel)ViewModel).IsFlickrSelected = false;
            }

            if (string.IsNullOrEmpty(App.SettingsModel.VKontakteAccessToken))
            {
                ((SharePhotoViewModel)ViewModel).IsVKontakteSelected = false;
            }

            ApplicationBar.Opacity = 1;
        }

        protected override void CreateApplicationBarItems()
        {
            // This is the only button added, which is why DisableAppBar and EnableAppBar address
            // it as Buttons[0].
            var item = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            item.Click += SharePhotoCommand;
            ApplicationBar.Buttons.Add(item);
        }

        private SharePhotoViewModel GetViewModel()
        {
            return ViewModel as SharePhotoViewModel;
        }

        private void SharePhotoCommand(object sender, EventArgs e)
        {
            GetViewModel().SharePhotoCommand.Execute(null);
        }

        private void RemoveUploadIndicator()
        {
            GetViewModel().CleanUp();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The view model's cleanup runs before the base back-key handling, so it also happens
            // when the back press leaves the page.
            RemoveUploadIndicator();
            base.OnBackKeyPress(e);
        }

        private void Location_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the location field opens the locations page instead of editing in place;
            // the chosen venue comes back through ReceivedBackParam.
            NavigateTo(NavigationUtility.GetNavigationUri("/views/locationspage.xaml"));
        }

        private void ClearLocation(object sender, RoutedEventArgs e)
        {
            // Clearing the location also turns off the Foursquare selection and disables its box,
            // matching what ReceivedBackParam does when the venue is null.
            GetViewModel().Location = null;
            GetViewModel().IsFoursquareSelected = false;
            FoursquareCheckBox.IsEnabled = false;
        }

        public override void ReceivedBackParam(object passedBack)
        {
            SharePhotoViewModel viewModel = ViewModel as SharePhotoViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Anything that is not a tag list is treated as a venue. Because the cast uses "as", a
            // null or any other type becomes a null venue, which clears the location and disables
            // the Foursquare box.
            var tagResponse = passedBack as System.Collections.Generic.List<UserTagItemResponse>;
            if (tagResponse != null)
            {
                viewModel.ReceivedTags(tagResponse);
            }
            else
            {
                var venue = passedBack as Ralrazo.NewCore.Location;
                viewModel.ReceivedVenue(venue);

                // The checkbox change is marshalled through InvokeActionOnUiThread rather than set
                // directly.
                InvokeActionOnUiThread(() => FoursquareCheckBox.IsEnabled = venue != null);
            }
        }

        private void FacebookCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Returns unless the box is checked and no Facebook token is stored, so only that case
            // shows the sign-in prompt.
            if (FacebookCheckBox.IsChecked == null || (!string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken) || !(FacebookCheckBox.IsChecked ?? false)))
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show(StringLibrary.SharePhoto_Message_FacebookSignIn,
                StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.Cancel)
            {
                FacebookCheckBox.IsChecked = false;
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
            }
        }

        private void TwitterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The prompt shows when IsChecked is null, or when the box is checked while no Twitter
            // token is stored; every other case returns here.
            if (TwitterCheckBox.IsChecked != null && (!((TwitterCheckBox.IsChecked == true) & string.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken))))
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show(StringLibrary.SharePhoto_Message_TwitterSignIn,
                StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.Cancel)
            {
                TwitterCheckBox.IsChecked = false;
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/twitterpage.xaml"));
            }
        }

        private void TumblrCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // This handler and the three after it share one pattern: the prompt appears only when
            // the box is checked and the matching token is empty. Cancel unchecks the box, while
            // OK navigates to that service's page.
            if (TumblrCheckBox.IsChecked != null && ((TumblrCheckBox.IsChecked == true) & string.IsNullOrEmpty(App.SettingsModel.TumblrAccessToken)))
            {
                MessageBoxResult result = MessageBox.Show(StringLibrary.SharePhoto_Message_TumblrISignIn,
                    StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    TumblrCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/tumblrpage.xaml"));
                }
            }
        }

        private void FoursquareCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (FoursquareCheckBox.IsChecked != null && ((FoursquareCheckBox.IsChecked == true) & string.IsNullOrEmpty(App.SettingsModel.FoursquareAccessToken)))
            {
                MessageBoxResult result = MessageBox.Show(StringLibrary.SharePhoto_Message_FoursquareSignIn,
                    StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    FoursquareCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/foursquarepage.xaml"));
                }
            }
        }

        private void FlickrCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (FlickrCheckBox.IsChecked != null && ((FlickrCheckBox.IsChecked == true) & string.IsNullOrEmpty(App.SettingsModel.FlickrAccessToken)))
            {
                MessageBoxResult result = MessageBox.Show(StringLibrary.SharePhoto_Message_FlickrSignIn,
                    StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    FlickrCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/flickrpage.xaml"));
                }
            }
        }

        private void VKontakteCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (VKontakteCheckBox.IsChecked != null && ((VKontakteCheckBox.IsChecked == true) & string.IsNullOrEmpty(App.SettingsModel.VKontakteAccessToken)))
            {
                MessageBoxResult result = MessageBox.Show(StringLibrary.SharePhoto_Message_VKontakteSignIn,
                    StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    VKontakteCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/vkontaktepage.xaml"));
                }
            }
        }

        private void Caption_GotFocus(object sender, RoutedEventArgs e)
        {
            // The Done button is off while the caption is being typed and is turned back on in
            // Caption_LostFocus.
            captionHasFocus = true;
            DisableAppBar();
        }

        private void Caption_LostFocus(object sender, RoutedEventArgs e)
        {
            captionHasFocus = false;
            EnableAppBar();
        }

        public override void DisableAppBar()
        {
            // If the buttons have not been created yet, this logs and returns instead of failing
            // on index 0.
            if (ApplicationBar.Buttons.Count == 0)
            {
                Logger.Info("Application bar buttons are missing on share photo page");
                return;
            }

            var iconButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (iconButton != null)
            {
                iconButton.IsEnabled = false;
            }
        }

        public override void EnableAppBar()
        {
            if (ApplicationBar.Buttons.Count == 0)
            {
                Logger.Info("Application bar buttons are missing on share photo page");
                return;
            }

            var iconButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            if (iconButton != null)
            {
                iconButton.IsEnabled = true;
            }
        }

        private void SharePhotoPage_OnManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            // Moving focus to the page takes it from the caption, which raises Caption_LostFocus
            // and so re-enables the Done button.
            if (captionHasFocus)
            {
                Focus();
            }
        }

        private void TagPeople_OnTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var viewModel = ViewModel as SharePhotoViewModel;
            if (viewModel != null)
            {
                // The current tag list is passed to the tag page, and the edited list returns
                // through ReceivedBackParam.
                NavigateTo(NavigationUtility.GetNavigationUri("/views/TagPeoplePage.xaml"), viewModel.UserTags);
            }
        }

        private void AddToPhotoMap_Checked(object sender, RoutedEventArgs e)
        {
            // The terms are shown only until they are accepted once, because OK stores
            // PhotoMapTermsAccepted in settings. Cancel unchecks the toggle, which in turn raises
            // AddToPhotoMap_Unchecked.
            if (!AddToPhotoMapToggle.IsChecked != null && AddToPhotoMapToggle.IsChecked.Value && !App.SettingsModel.PhotoMapTermsAccepted)
            {
                var result = MessageBox.Show(
                    StringLibrary.PhotoMap_Heading + "\n\n" + StringLibrary.PhotoMap_Terms_Part1 + "\n\n" + StringLibrary.PhotoMap_Terms_Part2,
                    StringLibrary.PhotoMap_Terms_Title, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    App.SettingsModel.PhotoMapTermsAccepted = true;
                }
                else
                {
                    AddToPhotoMapToggle.IsChecked = false;
                }
            }

            // After the toggle is handled, the Foursquare box is enabled whenever a location is
            // set.
            if (GetViewModel().Location != null)
            {
                FoursquareCheckBox.IsEnabled = true;
            }
        }

        private void AddToPhotoMap_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning the photo map off both disables and unchecks the Foursquare box.
            FoursquareCheckBox.IsEnabled = false;
            FoursquareCheckBox.IsChecked = false;
        }
    }
}
