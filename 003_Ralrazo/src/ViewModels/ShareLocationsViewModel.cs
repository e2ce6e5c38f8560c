/*
 * Lets the user choose which Facebook page, or the timeline, is stored in the settings.
 * Construction starts loading the user's pages through FacebookHelper. The callback reverses their
 * order, marks the page whose id matches the saved setting, and publishes the list. The view then
 * calls SetPageSelected or SetTimelineSelected, and Save writes that choice into the settings
 * before navigating back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    public class ShareLocationsViewModel : ViewModelBase
    {
        /// <summary>
        /// Null object pattern for timeline
        /// </summary>
        private static readonly FacebookUserPage Timeline = new FacebookUserPage
        {
            Name = string.Empty,
            AccessToken = string.Empty,
            Id = string.Empty
        };

        public List<FacebookUserPage> FacebookPages
        {
            get { return fbpages; }
            set { SetProperty(ref fbpages, value, "FacebookPages"); }
        }
        public bool IsTimelineSelected
        {
            get
            {
                return string.IsNullOrEmpty(App.SettingsModel.FacebookPageId);
            }
        }
        public bool NoResults
        {
            get { return noResults; }
            set { SetProperty(ref noResults, value, "NoResults"); }
        }

        private List<FacebookUserPage> fbpages;
        private FacebookUserPage facebookPageSelected;
        private bool noResults;

        public ShareLocationsViewModel()
        {
            facebookPageSelected = null;
            IsLoading = true;
            GetUserPages();
        }

        private void GetUserPages()
        {
            FacebookHelper.GetUserPages(UserPagesReceived);
        }

        private void UserPagesReceived(FacebookPagesResponse response)
        {
            // A null response is treated as an access failure: an error is shown on the UI thread
            // and the loading state is cleared.
            if (response == null)
            {
                UiOperations.InvokeActionOnUiThread(() => UiOperations.ShowErrorMessage(
                    StringLibrary.ShareLocation_Error_AccessFacebook));
                IsLoading = false;
                return;
            }

            // List.Reverse works in place, so the returned list itself is reordered before it is
            // shown.
            response.Data.Reverse();

            List<FacebookUserPage> data = response.Data;
            foreach (FacebookUserPage page in data)
            {
                // Each page's flag is reset from the saved setting, so only pages whose id equals
                // FacebookPageId show as selected.
                page.IsSelected = (page.Id == App.SettingsModel.FacebookPageId);
            }

            FacebookPages = data;

            // NoResults is set only when the list is empty; a non-empty list leaves it unchanged.
            if (!data.Any())
            {
                NoResults = true;
            }
            
            IsLoading = false;
        }

        public void SetPageSelected(FacebookUserPage page)
        {
            facebookPageSelected = page;
        }

        public void SetTimelineSelected()
        {
            facebookPageSelected = Timeline;
        }

        public void Save()
        {
            // Without a choice, Save leaves the settings unchanged and only navigates back.
            if (facebookPageSelected != null)
            {   
                App.SettingsModel.FacebookPageId = facebookPageSelected.Id;
                App.SettingsModel.FacebookPageAccessToken = facebookPageSelected.AccessToken;
                App.SettingsModel.FacebookPageName = facebookPageSelected.Name;               
            }

            UiOperations.InvokeActionOnUiThread(() => UiOperations.GoBack());            
        }
    }
}
