using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Resources;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// Implements the view model for the libraries page.
    /// </summary>
    public class LibrariesViewModel : ViewModelBase
    {
        /// <summary>
        /// Invoked when the license text has been loaded.
        /// </summary>
        public EventHandler<LicenseTextLoadedEventArgs> LicenseTextLoaded;

        /// <summary>
        /// The license text.
        /// </summary>
        private string licenseText;


        /// <summary>
        /// Gets the license text.
        /// </summary>
        /// <value>The license text.</value>
        public string LicenseText
        {
            get { return this.licenseText; }
            // SetProperty raises change notification under the "LicenseText" name.
            set { this.SetProperty(ref this.licenseText, value, "LicenseText"); }
        }

        /// <summary>
        /// Loads the license text asynchronously.
        /// </summary>
        public void LoadLicenseText()
        {
            // The read runs on a worker thread, so LicenseTextLoaded is raised off the UI thread
            // and handlers must marshal to it themselves.
            Task.Run(() =>
            {
                string licenseText1 = null;
                try
                {
                    StreamResourceInfo resourceStream = Application.GetResourceStream(new Uri("Resources/legal_notices.txt", UriKind.Relative));
                     licenseText1 = new StreamReader(resourceStream.Stream).ReadToEnd();
                }
                catch (Exception exception)
                {
                    // A missing resource or read failure is logged and reported as a null
                    // LicenseText rather than thrown to the caller.
                    Logger.Error(exception.Message);
                    licenseText1 = null;
                }

                // The event is raised on every call, success or failure, so subscribers can always
                // stop waiting.
                if (this.LicenseTextLoaded != null)
                    this.LicenseTextLoaded(this, new LicenseTextLoadedEventArgs { LicenseText = licenseText1 });
            });
        }
    }

    public class LicenseTextLoadedEventArgs
    {
        public string LicenseText { get; set; }
    }
}
