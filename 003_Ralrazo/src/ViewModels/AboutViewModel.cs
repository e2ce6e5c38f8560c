/*
 * Exposes the application version, fetching it on first read and caching it afterwards.
 */
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;

namespace Ralrazo.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        private string version;

        public string AppVersionString { get { return version ?? (version = ApplicationUtilities.GetApplicationVersionString()); } }

    }
}
