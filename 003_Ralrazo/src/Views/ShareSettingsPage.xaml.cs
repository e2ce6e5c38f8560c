/*
 * Shows which external accounts are linked and sends a tap on each account row either to that
 * account's linking page or to a page for unlinking or settings. On every navigation, the link
 * flags and user names are refreshed from App.SettingsModel, and a non-empty access token counts
 * as linked. Error text handed back from a page opened here is stored by ReceivedBackParam, shown
 * once on the next OnPageNavigated and then cleared. The selected list row index picks the
 * account, and the selection is reset after each tap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Common;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class ShareSettingsPage
    {
        /// <summary>
        /// Holds a message passed back from another page until OnPageNavigated shows it; null or
        /// empty means there is nothing to show.
        /// </summary>
        private String errorString;

        // Constructor
        public ShareSettingsPage() : base(true)
        {
            InitializeComponent();

            // The view model is created in the constructor, so the null check in OnPageNavigated
            // only matters if that assignment yields nothing.
            this.ViewModel = new ShareSettingsViewModel(this);
        }

        protected override void OnPageNavigated(NavigationEventArgs e, Object param)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            // The flags are refreshed on every navigation, not just the first, so returning from a
            // link or unlink page shows the new token state; for example, an empty
            // FlickrAccessToken makes IsFlickrLinked false.
            this.GetViewModel().IsFacebookLinked = !String.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken);
            this.GetViewModel().IsTwitterLinked = !String.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken);
            this.GetViewModel().IsFlickrLinked = !String.IsNullOrEmpty(App.SettingsModel.FlickrAccessToken);
            this.GetViewModel().IsFoursquareLinked = !String.IsNullOrEmpty(App.SettingsModel.FoursquareAccessToken);
            this.GetViewModel().IsVKontakteLinked = !String.IsNullOrEmpty(App.SettingsModel.VKontakteAccessToken);
            this.GetViewModel().FacebookName = App.SettingsModel.FacebookUserName;
            this.GetViewModel().TwitterName = App.SettingsModel.TwitterUserName;
            this.GetViewModel().IsTumblrLinked = !String.IsNullOrEmpty(App.SettingsModel.TumblrAccessToken);
            this.GetViewModel().TumblrName = App.SettingsModel.TumblrUserName;

            if (String.IsNullOrEmpty(this.errorString))
            {
                return;
            }

            // The message is shown once, because the field is cleared right after display and a
            // later navigation will not repeat it.
            this.ShowErrorMessage(this.errorString);
            this.errorString = null;
        }

        private ShareSettingsViewModel GetViewModel()
        {
            return this.ViewModel as ShareSettingsViewModel;
        }

        /// <summary>
        /// Every account except Facebook follows the same pattern: unlinked goes to its own link
        /// page, linked goes to unlinkaccountpage with the account name as the parameter that
        /// UnlinkAccountPage builds its view model from.
        /// </summary>
        private void VKontakte_OnTap()
        {
            if (!this.GetViewModel().IsVKontakteLinked)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/vkontaktepage.xaml"));
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/unlinkaccountpage.xaml"), "VKontakte");
            }
        }

        private void Foursquare_OnTap()
        {
            if (!this.GetViewModel().IsFoursquareLinked)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/foursquarepage.xaml"));
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/unlinkaccountpage.xaml"), "foursquare");
            }
        }

        private void Flickr_OnTap()
        {
            if (!this.GetViewModel().IsFlickrLinked)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/flickrpage.xaml"));
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/unlinkaccountpage.xaml"), "Flickr");
            }
        }

        private void Tumblr_OnTap()
        {
            if (!this.GetViewModel().IsTumblrLinked)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/tumblrpage.xaml"));
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/unlinkaccountpage.xaml"), "Tumblr");
            }
        }

        private void Twitter_OnTap()
        {
            if (!this.GetViewModel().IsTwitterLinked)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/twitterpage.xaml"));
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/unlinkaccountpage.xaml"), "Twitter");
            }
        }

        /// <summary>
        /// Facebook differs from the other accounts: when linked it opens facebooksettingspage
        /// instead of the unlink page, and its link page is opened with an extra true argument.
        /// </summary>
        private void Facebook_OnTap()
        {
            if (!this.GetViewModel().IsFacebookLinked)
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"), true);
            }
            else
            {
                NavigateTo(NavigationUtility.GetNavigationUri("/views/facebooksettingspage.xaml"));
            }
        }

        private void ShareAccountSelected(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            // The indexes must match the row order of the list: 0 Facebook, 1 Twitter, 2 Tumblr, 3
            // Flickr, 4 Foursquare, 5 VKontakte; any other index, including -1, does nothing.
            switch (listBox.SelectedIndex)
            {
                case 0:
                    Facebook_OnTap();
                    break;
                case 1:
                    Twitter_OnTap();
                    break;
                case 2:
                    Tumblr_OnTap();
                    break;
                case 3:
                    Flickr_OnTap();
                    break;
                case 4:
                    Foursquare_OnTap();
                    break;
                case 5:
                    VKontakte_OnTap();
                    break;

            }

            // Clearing the selection lets the same row be tapped again; the SelectionChanged this
            // raises carries index -1 and falls through the switch.
            listBox.SelectedIndex = -1;
        }

        public override void ReceivedBackParam(object passedBack)
        {
            // Any value that is not a string becomes null here, which OnPageNavigated treats as no
            // error.
            this.errorString = passedBack as String;
        }
    }
}
