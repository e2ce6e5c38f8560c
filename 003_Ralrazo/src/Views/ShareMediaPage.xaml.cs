/*
 * Lets the user add a caption to a feed item and choose the networks it is shared to. On arrival
 * the caption box is linked to the autocomplete controls. For a FeedItem parameter, a
 * ShareMediaViewModel is created once and its social settings are initialised. The view model's
 * IsAnythingSelectedChanged event drives whether the done button is enabled, and that button calls
 * SharePhoto. Each network checkbox checks for a stored access token and offers a sign-in page
 * when none exists. A focus flag lets a touch elsewhere on the page take focus away from the
 * caption.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{    
    public partial class ShareMediaPage : RalrazoPage
    {
        /// <summary>
        /// Set and cleared by the caption's focus events. It is read when a manipulation starts, so
        /// a touch elsewhere moves focus only while the caption holds it.
        /// </summary>
        private bool captionHasFocus = false;

        public ShareMediaPage()
            : base(true)
        {
            InitializeComponent();
        }

        #region OVERRIDES

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Undoes the autocomplete wiring made in OnPageNavigated before the page is left. The
            // link is made again on every arrival, so the two calls stay paired.
            Caption.RemoveAutoCompleteReferences();
            base.OnNavigatingFrom(e);
        }

        private ShareMediaViewModel GetViewModel()
        {
            return ViewModel as ShareMediaViewModel;
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // Runs before the parameter check, so autocomplete is wired even when no FeedItem was
            // passed.
            Caption.UpdateAutocompleteReferences(AutoCompleteContainer, this, AutocompleteItemsControl, true);
            var feedItem = param as FeedItem;
            if (feedItem == null)
                return;

            // The view model and its event subscription are set up only on the first arrival.
            // Later arrivals reuse them and do not add a second handler.
            if (ViewModel == null)
            {
                ViewModel = new ShareMediaViewModel(feedItem);
                ((ShareMediaViewModel)ViewModel).IsAnythingSelectedChanged += OnIsAnythingSelectedChanged;
            }
            ApplicationBar.Opacity = 1;
            // Social settings are initialised again on every arrival with a FeedItem, including
            // the return from a sign-in page.
            GetViewModel().InitializeSocialSettings();
        }

        private void OnIsAnythingSelectedChanged(object sender, EventArgs eventArgs)
        {
            var viewModel = ViewModel as ShareMediaViewModel;
            if (viewModel != null)
            {
                ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = viewModel.IsAnythingSelected;
            }
        }

        protected override void CreateApplicationBarItems()
        {
            var doneBtn = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            doneBtn.Click += SharePhoto;
            // Starts disabled. It is enabled only after the view model reports a selection through
            // IsAnythingSelectedChanged.
            doneBtn.IsEnabled = false;
            ApplicationBar.Buttons.Add(doneBtn);
        }

        #endregion

        private void SharePhoto(object sender, EventArgs e)
        {
            GetViewModel().SharePhoto();
        }

        #region SOCIAL ASSIGNMENTS

        private void FacebookCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so it is null-checked before Value is read. The prompt
            // appears only when the box becomes checked and no Facebook token is stored; with a
            // token nothing happens.
            if (FacebookCheckBox.IsChecked != null 
                && (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken) && FacebookCheckBox.IsChecked.Value))
            {
                var isRedirect = MessageBox.Show(StringLibrary.SharePhoto_Message_FacebookSignIn, StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                // Cancel unchecks the box. OK leaves it checked and opens the Facebook sign-in
                // page.
                if (isRedirect == MessageBoxResult.Cancel)
                {
                    FacebookCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
                }

            }
        }

        private void TwitterCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Same flow as Facebook, using the Twitter token and page.
            if (TwitterCheckBox.IsChecked != null
                && (string.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken) && TwitterCheckBox.IsChecked.Value))
            {
                var isRedirect = MessageBox.Show(StringLibrary.SharePhoto_Message_TwitterSignIn, StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (isRedirect == MessageBoxResult.Cancel)
                {
                    TwitterCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/twitterpage.xaml"));
                }

            }
        }

        private void TumblrCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Same flow, using the Tumblr token and page.
            if (TumblrCheckBox.IsChecked != null
                && (string.IsNullOrEmpty(App.SettingsModel.TumblrAccessToken) && TumblrCheckBox.IsChecked.Value))
            {
                var isRedirect = MessageBox.Show(StringLibrary.SharePhoto_Message_TumblrISignIn, StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (isRedirect == MessageBoxResult.Cancel)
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
            // Same flow, using the Foursquare token and page.
            if (FoursquareCheckBox.IsChecked != null
                && (string.IsNullOrEmpty(App.SettingsModel.FoursquareAccessToken) && FoursquareCheckBox.IsChecked.Value))
            {
                var isRedirect = MessageBox.Show(StringLibrary.SharePhoto_Message_FoursquareSignIn, StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (isRedirect == MessageBoxResult.Cancel)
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
            // Same flow, using the Flickr token and page.
            if ( FlickrCheckBox.IsChecked != null
                && (FlickrCheckBox.IsChecked != null && (string.IsNullOrEmpty(App.SettingsModel.FlickrAccessToken) && FlickrCheckBox.IsChecked.Value)))
            {
                var isRedirect = MessageBox.Show(StringLibrary.SharePhoto_Message_FlickrSignIn, StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (isRedirect == MessageBoxResult.Cancel)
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
            // Same flow, using the VKontakte token and page.
            if (VKontakteCheckBox.IsChecked != null
                && (VKontakteCheckBox.IsChecked != null && (string.IsNullOrEmpty(App.SettingsModel.VKontakteAccessToken) && VKontakteCheckBox.IsChecked.Value)))
            {
                var isRedirect = MessageBox.Show(StringLibrary.SharePhoto_Message_VKontakteSignIn, StringLibrary.SharePhoto_MessageTitle, MessageBoxButton.OKCancel);

                if (isRedirect == MessageBoxResult.Cancel)
                {
                    VKontakteCheckBox.IsChecked = false;
                }
                else
                {
                    NavigateTo(NavigationUtility.GetNavigationUri("/views/vkontaktepage.xaml"));
                }

            }
        }

        #endregion

        private void Caption_GotFocus(object sender, RoutedEventArgs e)
        {
            captionHasFocus = true;
        }

        private void Caption_LostFocus(object sender, RoutedEventArgs e)
        {
            captionHasFocus = false; 
        }

        private void SharePhotoPage_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (captionHasFocus == true)
            {
                // Moving focus to the page takes it off the caption box.
                Focus();
            }
        }
    }
}
