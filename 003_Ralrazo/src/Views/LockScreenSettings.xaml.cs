/*
 * Lets the user pick which feed (global, their own, or a hashtag) builds the lock screen image,
 * then starts a rebuild with that choice. The constructor maps the stored setting onto the picker.
 * On arrival the page asks to become the lock screen provider if it is not one yet. The Done
 * button runs SaveData, which writes the settings, starts the generator on a background task and
 * then either goes back or, with no page to return to, waits for the generator and closes the app.
 */
using Ralrazo.Localization;
using Ralrazo.NewCore.Model;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ralrazo.Views
{
    public partial class LockScreenSettingsPage : RalrazoPage
    {
        public LockScreenSettingsPage()
            : base(true)
        {
            this.InitializeComponent();
            // Picker indexes must match the switch in SaveData (0 Global, 1 Self, 2 Hashtag). The
            // hashtag text is only restored for the Hashtag case; any other value leaves the
            // picker at its XAML default.
            switch (App.SettingsModel.LockScreenFeed)
            {
                case LockScreenFeedType.Global:
                    this.FeedPicker.SelectedIndex = 0;
                    break;
                case LockScreenFeedType.Self:
                    this.FeedPicker.SelectedIndex = 1;
                    break;
                case LockScreenFeedType.Hashtag:
                    this.FeedPicker.SelectedIndex = 2;
                    this.HashtagTextBoxControl.Text = App.SettingsModel.LockScreenHashtag;
                    break;
                default:
                    break;
            }
        }

        protected async override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            if (!Windows.Phone.System.UserProfile.LockScreenManager.IsProvidedByCurrentApplication)
            {
                // If LockHelper reports false, the page is left at once, so the settings below are
                // never shown.
                var result = await Ralrazo.Common.Phone.LockScreenHelper.LockHelper("DefaultLockScreen.png", true);
                if (!result)
                {
                    GoBack();
                }
            }
        }

        protected override void CreateApplicationBarItems()
        {
            var appBarButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, Ralrazo.Utilities.MultiResImageChooserUri.CheckUri);
            this.ApplicationBar.Buttons.Add(appBarButton);
            appBarButton.Click += (sender, args) => SaveData();
        }

        private async void SaveData()
        {
            // Focus moves to the page, taking it off the hashtag text box before its text is read.
            Focus();
            int feedIndex = FeedPicker.SelectedIndex;
            string parameters = null;
            switch (feedIndex)
            {
                case 0:
                    App.SettingsModel.LockScreenFeed = LockScreenFeedType.Global;
                    break;
                case 1:
                    App.SettingsModel.LockScreenFeed = LockScreenFeedType.Self;
                    break;
                case 2:
                    var tag = HashtagTextBoxControl.Text;
                    // An empty hashtag shows an error and returns before any setting is written or
                    // any generator is started.
                    if (string.IsNullOrEmpty(tag))
                    {
                        Dispatcher.BeginInvoke(() => ShowErrorMessage(StringLibrary.LockScreenSettings_NoHashTag));
                        return;
                    }
                    // Only one leading mark is dropped: "#sunset" becomes "sunset", while
                    // "##sunset" becomes "#sunset".
                    if (tag.StartsWith("#"))
                    {
                        tag = tag.Remove(0, 1);
                    }
                    App.SettingsModel.LockScreenFeed = LockScreenFeedType.Hashtag;
                    App.SettingsModel.LockScreenHashtag = tag;
                    // parameters stays null for Global and Self. With no selection (index -1) no
                    // case matches, and the generator runs with the feed already stored.
                    parameters = tag;
                    break;
            }

            var generator = new Common.Phone.LiveTilePhotoMosaicLockScreenGenerator(App.ApiModel);
            // The task is not awaited here. The generator's Completion is awaited only on the
            // terminate path below.
            Task.Run(() => generator.GenerateLockScreen(App.SettingsModel.LockScreenFeed, parameters));

            // When there is no page to go back to, the app is closed instead once the rebuild ends.
            if (!GoBack())
            {
                // Waiting here lets the generator signal completion before Terminate ends the
                // process.
                await generator.Completion;
                Application.Current.Terminate();
            }
        }

        private async void OpenLockScreenSettings(object sender, RoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings-lock:"));
        }

        private void FeedPicker_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still running, before the
            // named fields are set; this check skips that call.
            if (FeedPicker == null)
                return;

            this.HashtagTextBoxControl.Visibility = FeedPicker.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            this.ChooseTagLabel.Visibility = FeedPicker.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Swallowing space keys keeps the hashtag a single word.
        /// </summary>
        private void HashtagTextBoxControl_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

    }
}
