/*
 * Lets the user change photos-of-you tagging settings. Navigation creates the view model once and
 * subscribes to its TaggingSettingsChanged event. The Done button asks the view model to save, and
 * the learn-more link opens a help page in the browser.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Ralrazo.Common;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.ViewModels;
using Ralrazo.Utilities;
using Microsoft.Phone.Tasks;

namespace Ralrazo.Views
{
    public partial class PhotosOfYouOptionsPage : RalrazoPage
    {
        public PhotosOfYouOptionsPage() : base(hasPhotoHeader: true)
        {
            InitializeComponent();
        }

        protected override void CreateApplicationBarItems()
        {
            var saveItem = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            // Saving goes through the view model's UpdateTaggingSettings; the result comes back
            // through TaggingSettingsChanged.
            saveItem.Click += SaveButtonOnClick;
            ApplicationBar.Buttons.Add(saveItem);
        }

        private void SaveButtonOnClick(object sender, EventArgs e)
        {
            (ViewModel as PhotosOfYouOptionsPageViewModel).UpdateTaggingSettings();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Check if a new view model instance should be created, or use the current one
            if (ViewModel == null)
            {
                // The view model and its subscription are created only once, so returning to the
                // page doesn't subscribe twice.
                ViewModel = new PhotosOfYouOptionsPageViewModel(this, App.ApiModel);
                
                (ViewModel as PhotosOfYouOptionsPageViewModel).TaggingSettingsChanged += this.PhotosOfYouOptionsPage_TaggingSettingsChanged;
            }
        }

        /// <summary>
        /// Unsubscribes itself, so the page reacts only to the first settings change and does
        /// nothing else with it.
        /// </summary>
        private void PhotosOfYouOptionsPage_TaggingSettingsChanged(object sender, TaggingSettingsChangedEventArgs e)
        {
            (ViewModel as PhotosOfYouOptionsPageViewModel).TaggingSettingsChanged -= PhotosOfYouOptionsPage_TaggingSettingsChanged;
        }

        private void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page in the phone's web browser task.
            var task = new WebBrowserTask();
            task.Uri = new Uri("http://help.photoservice.example/photos-of-you", UriKind.Absolute);
            task.Show();
        }
    }
}
