using System.Windows;
using Ralrazo.ViewModels;
using Ralrazo.Utilities;

namespace Ralrazo.Views
{
    /// <summary>
    /// Displays the application version and the license text of the libraries used
    /// </summary>
    public partial class LibrariesPage
    {
        /// <summary>
        /// Construct an instance
        /// </summary>
        public LibrariesPage()
            : base(true)
        {
            this.InitializeComponent();

            // Set version
            this.VersionTextBlock.Text = ApplicationUtilities.GetApplicationVersionString();
        }

        /// <summary>
        /// Inheritors can override this method to run code after navigation
        /// </summary>
        /// <param name="e">Navigation parameters passed from NavigationService</param>
        /// <param name="param">User defined parameters passed from NavigationService</param>
        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            // The view model is made and the licence text requested only on the first arrival;
            // later returns reuse the text shown.
            if (this.ViewModel == null)
            {
                this.ViewModel = new LibrariesViewModel();

                // Add handler for when license text is loaded
                this.GetViewModel().LicenseTextLoaded += this.LicenseTextLoaded;

                // Load the license text
                this.GetViewModel().LoadLicenseText();
            }
        }

        /// <summary>
        /// Raised by the view model once loading ends; null text means loading failed.
        /// </summary>
        private void LicenseTextLoaded(object sender, LicenseTextLoadedEventArgs licenseTextLoadedEventArgs)
        {
            // Switch contexts to the UI thread for data binding
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                      {
                                                          // Progress indicator is done
                                                          this.ProgressBar.IsIndeterminate = false;

                                                          // Null text is shown as the default error message
                                                          // instead of leaving the block empty.
                                                          var licenseText = licenseTextLoadedEventArgs.LicenseText;

                                                          // Add the license text
                                                          if (licenseText != null)
                                                          {
                                                              this.LegalTextBlock.Text = licenseText;
                                                          }
                                                          else
                                                          {
                                                              this.LegalTextBlock.Text = Ralrazo.Localization.StringLibrary.ERROR_Default_Message;
                                                          }

                                                          // Remove the progress bar
                                                          this.ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                                                      });
        }

        /// <summary>
        /// Gets the view model for this page
        /// </summary>
        /// <returns>Page view model</returns>
        public LibrariesViewModel GetViewModel()
        {
            return this.ViewModel as LibrariesViewModel;
        }
    }
}
