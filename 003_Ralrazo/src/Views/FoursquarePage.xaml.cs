/*
 * Hosts a web browser for Foursquare sign-in. The first navigation clears the browser's cookies
 * and creates the view model. Every address the browser starts to open is forwarded to the view
 * model, and a progress bar stays visible until that load finishes or fails.
 */
using System.Windows.Controls;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.Utilities;
using System.Windows.Navigation;
using Ralrazo.ViewModels;
using Microsoft.Phone.Controls;

namespace Ralrazo.Views
{
    public partial class FoursquarePage : RalrazoPage
    {
        public FoursquarePage() : base(false)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // The view model is created once; later arrivals keep it and skip the cookie clearing.
            if (ViewModel != null)
                return;

            // The returned task is not awaited, so clearing runs while the view model is being
            // created.
            WebBrowser.ClearCookiesAsync(); 
            ViewModel = new FoursquareViewModel(this);
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void WebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            ProgressBar.Visibility = System.Windows.Visibility.Visible;
            var viewModel = ViewModel as FoursquareViewModel;
            // The URI is handed over on Navigating, before the page loads, so the view model sees
            // each address as the browser is about to open it.
            if (viewModel != null)
                viewModel.BrowserNavigated(e.Uri);
        }

        private void WebBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
