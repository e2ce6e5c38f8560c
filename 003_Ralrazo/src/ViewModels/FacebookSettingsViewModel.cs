/*
 * Shows the user's Facebook sharing settings, read straight from App.SettingsModel, and lets the
 * user turn sharing of likes on or off. On construction it sets IsLoading and asks App.ApiModel
 * for the current share-likes status. The callback stores the answer in the settings, refreshes
 * ShareLikes and unlocks the toggle through ShareLikesEnabled. The enable and disable commands
 * call FacebookHelper only when the stored state differs from the requested one.
 */
using Ralrazo.Helpers;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using System;

namespace Ralrazo.ViewModels
{
    public class FacebookSettingsViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Stays false until a status response arrives, so the toggle stays locked if the check
        /// fails.
        /// </summary>
        private bool shareLikesEnabled;

        #region Model Proxy Properties

        /// <summary>
        /// There is no backing field, so the view only rereads this value when "ShareLikes" change
        /// notification is raised, as the status callback does.
        /// </summary>
        public bool ShareLikes
        {
            get { return App.SettingsModel.FacebookShareLikes; }
        }

        #endregion Model Proxy Properties

        #region View Proxy Properties

        public bool ShareLikesEnabled
        {
            get { return this.shareLikesEnabled; }
            set { this.SetProperty(ref this.shareLikesEnabled, value); }
        }

        public string FacebookUserName
        {
            get { return App.SettingsModel.FacebookUserName.ToLower(); }
        }

        public string FacebookShareLocation
        {
            get
            {
                var pageName = App.SettingsModel.FacebookPageName;
                // A null or empty page name means posts go to the timeline, so the default label
                // is shown instead.
                return string.IsNullOrEmpty(pageName) ? "Timeline (Default)" : pageName;
            }
        }

        #endregion View Proxy Properties

        #endregion Properties

        #region Constructor

        public FacebookSettingsViewModel(IUiOperations uiOperations)
        {
            // Without a stored access token the page navigates back on the UI thread, but the
            // status request below is still issued.
            if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                UiOperations.InvokeActionOnUiThread(() => UiOperations.GoBack());
            }

            IsLoading = true;
            App.ApiModel.CheckShareLikesStatus(CheckShareLikesStatusCallback);
        }

        #endregion Constructor

        #region Api Callbacks

        /// <summary>
        /// A null response leaves ShareLikesEnabled false and the settings untouched, while
        /// IsLoading is cleared in every case; the exception argument is not read.
        /// </summary>
        private void CheckShareLikesStatusCallback(OpenGraphResponse response, Exception exception)
        {
            if (response != null)
            {
                bool isEnabled;
                // A value that is not "true" or "false" in any letter case, such as "1" or null,
                // parses to false.
                bool.TryParse(response.Enabled, out isEnabled);
                
                App.SettingsModel.FacebookShareLikes = isEnabled;
                OnPropertyChanged("ShareLikes");

                this.ShareLikesEnabled = true;
            }
            
            IsLoading = false;
        }

        #endregion Api Callbacks

        #region ICommand Implementations

        public void UnlinkAccount()
        {
            FacebookHelper.UnlinkAccount();
        }

        public void EnableShare()
        {
            // Calls the helper only when likes are not already shared, so a repeated tap does
            // nothing.
            if (!App.SettingsModel.FacebookShareLikes)
            {
                FacebookHelper.EnableShareLikes();
            }
        }

        public void DisableShare()
        {
            if (App.SettingsModel.FacebookShareLikes)
            {
                FacebookHelper.DisableShareLikes();
            }
        }

        public void ResetShareLocationBinding()
        {
            // Forces the binding to reread the page name after it has been changed elsewhere.
            OnPropertyChanged("FacebookShareLocation");
        }

        #endregion ICommand Implementations
    }
}
