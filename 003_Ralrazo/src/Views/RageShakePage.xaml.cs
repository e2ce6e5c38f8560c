/*
 * Sends a bug report built from the user's description and details about the device and build. The
 * report button requires a Facebook access token. It serializes build and device details to JSON,
 * wraps that JSON and the description in a BugData, and posts it through App.ApiModel. Cancel asks
 * the RageShakeViewModel to remove its file and goes back. The page header depends on whether a
 * navigation parameter was passed.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Ralrazo.Controls;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;

namespace Ralrazo.Views
{
    public partial class RageShakePage : RalrazoPage
    {
        public RageShakePage()
            : base(true)
        {
            InitializeComponent();
        }

        #region OVERRIDES

        protected override void CreateApplicationBarItems()
        {
            ApplicationBar.Buttons.Clear();
            var reportBtn = CreateApplicationBarIconButton("report", MultiResImageChooserUri.CheckUri);
            var cancelButton = CreateApplicationBarIconButton("cancel", MultiResImageChooserUri.CancelIconUri);

            reportBtn.Click += reportButton_Click;
            cancelButton.Click += cancelButton_Click;

            ApplicationBar.Buttons.Add(reportBtn);
            ApplicationBar.Buttons.Add(cancelButton);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The view model removes its file before the page leaves.
            GetViewModel().RemoveFile();
            GoBack();
        }

        private void reportButton_Click(object sender, EventArgs e)
        {
            var facebookAccessToken = NewCore.ViewModels.SettingsModel.Instance.FacebookAccessToken;
            // Only a null token stops the report; the user is told to sign into Facebook first.
            if (facebookAccessToken == null)
            {
                MessageBox.Show("To use rage shake please sign into facebook first");
                return;
            }

            var buildData = new BuildData
            {
                FBAppId = NativeBridge.KeyUtil.getRalrazoString(NewCore.Utilities.CoreConstants.FacebookAppId),
                BranchName = "master",
                BuildNumber = ApplicationUtilities.GetApplicationVersion(),
                Locale = CultureInfo.CurrentCulture.Name,
                Username = App.ApiModel.GetCurrentUserInfo(false).Username,
                DeviceType = "Windows Phone",
                OSVersion = Environment.OSVersion.Version.ToString()
            };

            // BuildData is turned into a single-line JSON string and then placed, as a string, in
            // BugData's Info field.
            var jsonInfo = JsonConvert.SerializeObject(buildData, Formatting.None);

            var bugData = new BugData
            {
                AccessToken = facebookAccessToken,
                Info = jsonInfo,
                App = "Ralrazo for Windows Phone",
                Desc = DescriptionTextBoxControl.Text,
                TagIds = "[TAG_ID]",
                Format = "json-strings",
                SubscriberIds = "[SUBSCRIBER_ID]",
                CategoryId = "CATEGORY_ID",
                Locale = CultureInfo.CurrentCulture.Name,
                Method = "bug.create"
            };

            // The API callback may run off the UI thread, so the result is moved to the dispatcher
            // before navigation or a message box is used.
            App.ApiModel.SendRageShakeReport((s, exception) => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (exception == null)
                {
                    // On success the page goes back before the message is shown. On failure it
                    // stays, so the description is kept.
                    GoBack();
                    MessageBox.Show("Bug successfully reported");
                }
                else
                {
                    MessageBox.Show("Error: " + exception.Message);
                }
            }), bugData.GetPostData());
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // With any parameter the product line is hidden. Without one, the title is set to
            // "Rage Shake" and the product line is shown.
            if (param != null)
            {
                ProductTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                PageTitleControl.Title = "Rage Shake";
                ProductTextBlock.Visibility = Visibility.Visible;
            }

            // The view model is created only once and kept across later arrivals.
            if (ViewModel == null)
                ViewModel = new RageShakeViewModel();
        }

        #endregion

        private RageShakeViewModel GetViewModel()
        {
            return ViewModel as RageShakeViewModel;
        }
        
    }
}
