using System;
using System.Windows.Navigation;
using Ralrazo.Localization;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.ViewModels;

namespace Ralrazo.Views
{
    /// <summary>
    /// Share photo to Flickr
    /// </summary>
    public partial class FlickrPage : RalrazoPage
    {
        /// <summary>
        /// Construct an instance
        /// </summary>
        public FlickrPage()
            : base(false)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="param">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // A new view model is made on every arrival, so each visit starts a fresh login.
            this.ViewModel = new FlickrViewModel(this);
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            this.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void WebBrowser_Navigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {
            this.ProgressBar.Visibility = System.Windows.Visibility.Visible;

            // Each browser navigation is passed to the view model, which watches the address for
            // the login result.
            var vm = this.ViewModel as FlickrViewModel;
            if (vm != null)
            {
                vm.BrowserNavigated(e);
            }
        }

        private void WebBrowser_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            // On failure the browser is hidden and the progress bar stays up until the page goes
            // back.
            this.ProgressBar.Visibility = System.Windows.Visibility.Visible;
            this.WebBrowser.Visibility = System.Windows.Visibility.Collapsed;

            // Once the token has arrived, a later browser failure is ignored and no error is
            // shown.
            if (((FlickrViewModel)this.ViewModel).TokenReceived)
            {
                return;
            }

            this.OnError(StringLibrary.ERROR_Comments_CantDelete);
        }

        /// <summary>
        /// Navigate to Flickr to get token
        /// </summary>
        /// <param name="uri">Uri to navigate</param>
        public void NavigateToLogin(Uri uri)
        {
            // Dispatched so the view model may call this from any thread.
            this.Dispatcher.BeginInvoke(() => this.WebBrowser.Navigate(uri));
        }

        /// <summary>
        /// Handles web browser not being able to navigate
        /// </summary>
        public void OnError(string errorMessage)
        {
            // The message is handed on for display after leaving, then the page goes back on the
            // UI thread.
            errorMessage.PassMessageBack(MessageType.Warning);
            this.InvokeActionOnUiThread(() => this.GoBack());
        }
    }
}
