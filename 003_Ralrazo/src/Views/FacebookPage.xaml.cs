namespace Ralrazo.Views
{
    using System;
    using System.Windows.Navigation;
    using Ralrazo.ViewModels;
    using Microsoft.Phone.Controls;

    /// <summary>
    /// The facebook page which shows the login details for the user on Facebook.
    /// </summary>
    public partial class FacebookPage : RalrazoPage
    {
        /// <summary>
        /// Initializes a new instance of the FacebookPage class.
        /// </summary>
        public FacebookPage()
            : base(false)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the page navigated event.
        /// </summary>
        /// <param name="e">The event args.</param>
        /// <param name="param">The navigation param.</param>
        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // The view model is created once per page instance, so returning to the page keeps the
            // login state.
            if (this.ViewModel != null)
            {
                return;
            }

            bool reestablishSession;
            var paramAsBool = param as bool?;
            // A missing or non-bool parameter means no session re-establishment.
            reestablishSession = paramAsBool.HasValue ? paramAsBool.GetValueOrDefault() : false;
            this.ViewModel = new FacebookViewModel(reestablishSession);
        }

        /// <summary>
        /// Handles the navigated event of the FacebookLoginWebBrowser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NavigationEventArgs"/> instance containing the event data.</param>
        private void FacebookLoginWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            this.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the Navigating event of the FacebookLoginWebBrowser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NavigatingEventArgs"/> instance containing the event data.</param>
        private void FacebookLoginWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            this.ProgressBar.Visibility = System.Windows.Visibility.Visible;
            var viewModel = ViewModel as FacebookViewModel;

            if (viewModel != null)
            {
                // Every URI the browser is about to load goes to the view model, which can react
                // to the login redirect.
                viewModel.FacebookNavigating(e.Uri);
            }
        }

        /// <summary>
        /// Handles the NavigatingFrom event of the Page.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Cookies are kept when leaving for the external-app target and cleared for any other
            // navigation away, so the next login starts fresh. The clear is not awaited.
            if (e.Uri.OriginalString != "app://external/")
            {
                this.FacebookLoginWebBrowser.ClearCookiesAsync();
            }

            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// Handles the NavigationFailed event of the FacebookLoginWebBrowser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationFailedEventArgs"/> instance containing the event data.</param>
        private void FacebookLoginWebBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // The progress bar stays visible and the browser is hidden, so a failed page never
            // shows.
            this.ProgressBar.Visibility = System.Windows.Visibility.Visible;
            this.FacebookLoginWebBrowser.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Navigates the browser.
        /// </summary>
        /// <param name="facebookLoginUrl">The facebook URL we want to navigate to.</param>
        public void NavigateBrowser(Uri facebookLoginUrl)
        {
            this.FacebookLoginWebBrowser.Navigate(facebookLoginUrl);
        }
    }
}
