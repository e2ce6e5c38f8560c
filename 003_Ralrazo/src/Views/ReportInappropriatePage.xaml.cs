using System.Windows.Navigation;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.ViewModels;
using Microsoft.Phone.Controls;

namespace Ralrazo.Views
{
    public partial class ReportCommentPage : RalrazoPage
    {
        public ReportCommentPage() : base(true)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            if (ViewModel == null)
            {
                ViewModel = new ReportInappropriateViewModel(App.ApiModel, new LocalStorageHelper());
            }

            var vm = ViewModel as ReportInappropriateViewModel;
            if (vm == null) return;

            var feedItem = param as FeedItem;
            var userName = param as string;

            if (feedItem != null)
            {
                vm.Initialise(feedItem);
            }
            else
            {
                // Any parameter that is not a FeedItem lands here, and a parameter that is not a
                // string gives a null userName.
                vm.Initialise(userName);
            }
        }

        private void ValidateUserWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            var validateUser = ViewModel as ReportInappropriateViewModel;
            if (validateUser == null) return;

            if (e.Uri.ToString().Contains("PostCaptcha"))
            {
                validateUser.PostCaptcha(e.Uri);
            }
            else if (e.Uri.ToString().Contains("ralrazo://"))
            {
                // Cancelling stops the browser from loading the custom-scheme URL before the page
                // goes back.
                e.Cancel = true;
                validateUser.RemoveTag();
                Navigation.NavigationExtension.PassMessageBack(StringLibrary.Thank_You, NewCore.Interfaces.MessageType.ReportPageMessage);
                GoBack();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                var validateUser = ViewModel as ReportInappropriateViewModel;

                if (validateUser != null && !validateUser.CaptchaPassed)
                {
                    validateUser.Canceled();
                }
            }
        }
    }
}
