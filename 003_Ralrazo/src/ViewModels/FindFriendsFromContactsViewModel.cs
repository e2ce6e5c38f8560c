/*
 * Finds which of the phone's address-book contacts have accounts and offers them as follow
 * suggestions, in either a settings flow or a registration flow. A contacts search turns each
 * contact's names, emails and phone numbers into requests. The settings flow sends them to
 * FindAddressBookContacts, then fetches the current user's relationship to every returned user and
 * splits them into followed, requested and not-yet-followed lists. The registration flow sends
 * them to NuxFindAddressBookContacts and puts every result into SuggestedFriends. FollowAll marks
 * the chosen list as following before one bulk request, and FollowAllReturned rolls the items back
 * if that request fails.
 */
#region
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;
using Microsoft.Phone.UserData;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using Ralrazo.Helpers;
using Ralrazo.Common;
using Facebook;
using Microsoft.Phone.Controls;

#endregion

namespace Ralrazo.ViewModels
{
    public class FindFriendsFromContactsViewModel : ViewModelBase
    {
        #region Properties

        private bool noFriends;

        private bool statusUpdating;

        private List<UserItemViewModel> followFriends;

        private List<UserItemViewModel> suggestedFriends;

        private bool showPivot;

        private List<UserItemViewModel> followingFriends;

        private List<UserItemViewModel> requestedFriends;

        /// <summary>
        /// Formatted text for the number of users offered to follow; set from SuggestedFriends in
        /// the registration flow and from FollowFriends in the settings flow.
        /// </summary>
        private string followFriendsCount;

        /// <summary>
        /// True only when constructed with isSettingsFlow false; it selects the Nux request, the
        /// Nux response mapping and the registration follow-all path.
        /// </summary>
        private readonly bool isRegisterFlow;

        public string FollowFriendsCount
        {
            get
            {
                return followFriendsCount;
            }
            set
            {
                SetProperty(ref followFriendsCount, value, "FollowFriendsCount");
            }
        }

        public List<UserItemViewModel> SuggestedFriends
        {
            get
            {
                return suggestedFriends;
            }

            set
            {
                SetProperty(ref suggestedFriends, value, "SuggestedFriends");
            }
        }

        public bool NoFriends
        {
            get
            {
                return noFriends;
            }

            set
            {
                SetProperty(ref noFriends, value, "NoFriends");
            }
        }
        
        public bool ShowPivot
        {
            get
            {
                return showPivot;
            }

            set
            {
                SetProperty(ref showPivot, value, "ShowPivot");
            }
        }

        public bool StatusUpdating
        {
            get
            {
                return statusUpdating;
            }

            set
            {
                SetProperty(ref statusUpdating, value, "StatusUpdating");
            }
        }

        public List<UserItemViewModel> FollowingFriends
        {
            get
            {
                return followingFriends;
            }
            set
            {
                SetProperty(ref followingFriends, value, "FollowingFriends");
            }
        }

        public List<UserItemViewModel> FollowFriends
        {
            get
            {
                return followFriends;
            }
            set
            {
                SetProperty(ref followFriends, value, "FollowFriends");
            }
        }

        public List<UserItemViewModel> RequestedFriends
        {
            get
            {
                return requestedFriends;
            }
            set
            {
                SetProperty(ref requestedFriends, value, "RequestedFriends");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Both follow lists start empty rather than null. In the settings flow the contact search
        /// starts at once; with isSettingsFlow false nothing is searched until Initialize is
        /// called.
        /// </summary>
        public FindFriendsFromContactsViewModel(bool isSettingsFlow = true)
        {
            FollowFriends = new List<UserItemViewModel>();
            SuggestedFriends = new List<UserItemViewModel>();
            isRegisterFlow = !isSettingsFlow;

            if (isSettingsFlow)
            {
                Initialize();
            }
        }

        public void Initialize()
        {
            // Raised here and lowered in whichever path ends the search: the empty-result branch
            // of Contacts_SearchCompleted or a MapFollowersFollowing overload.
            IncrementRunningOperationCount();
            DoFind();
        }
        #endregion

        #region Implementation

        public void DoFind()
        {
            var contacts = new Microsoft.Phone.UserData.Contacts();

            contacts.SearchCompleted += Contacts_SearchCompleted;

            // An empty search string with FilterKind.None asks the phone for all its contacts;
            // results arrive in Contacts_SearchCompleted.
            contacts.SearchAsync(string.Empty, FilterKind.None, null);
        }

        private void Contacts_SearchCompleted(object sender, Microsoft.Phone.UserData.ContactsSearchEventArgs e)
        {
            var findAddressBookContactsRequests = new List<FindAddressBookContactsRequest>();
            foreach (var contact in e.Results)
            {
                var emails = contact.EmailAddresses.Select(email => email.EmailAddress).ToList();
                var phones = contact.PhoneNumbers.Select(phone => phone.PhoneNumber).ToList();

                // A contact with neither an email nor a phone number gives the server nothing to
                // match, so no request is built for it.
                if (emails.Count == 0 && phones.Count == 0)
                    continue;

                var findAddressBookContactsRequest = new FindAddressBookContactsRequest();
                // Names are optional: with no CompleteName the request keeps its default FirstName
                // and LastName and still carries the emails and phones.
                if (contact.CompleteName != null)
                {
                    findAddressBookContactsRequest.FirstName = contact.CompleteName.FirstName;
                    findAddressBookContactsRequest.LastName = contact.CompleteName.LastName;
                }
                findAddressBookContactsRequest.EmailAddresses = emails;
                findAddressBookContactsRequest.PhoneNumbers = phones;

                findAddressBookContactsRequests.Add(findAddressBookContactsRequest);
            }

            // Example: of 50 contacts, 10 with no email or phone are skipped and the other 40
            // requests go out in a single call.
            if (findAddressBookContactsRequests.Count > 0)
            {
                UiOperations.EnableAppBar();
                if (!isRegisterFlow)
                {
                    // The response type picks the MapFollowersFollowing overload;
                    // FindAddressBookContactsResponse goes to the settings-flow mapper.
                    ExecuteModelAction<FindAddressBookContactsResponse>(
                        response => App.ApiModel.FindAddressBookContacts(findAddressBookContactsRequests, response),
                        MapFollowersFollowing,
                        (response, exception) =>
                        {
                            UiOperations.InvokeActionOnUiThread(
                                () => ShowMessageControl(MessageDisplayType.Error, exception.Message, false));
                            return true;
                        });
                }
                else
                {
                    ExecuteModelAction<NuxFindAddressBookContactsResponse>(
                        response =>
                        App.ApiModel.NuxFindAddressBookContacts(findAddressBookContactsRequests, response),
                        MapFollowersFollowing,
                        (response, exception) =>
                        {
                            UiOperations.InvokeActionOnUiThread(
                                () => ShowMessageControl(MessageDisplayType.Error, exception.Message, false));
                            // In the registration flow a failure also enables the page's
                            // follow-all control again.
                            var page = UiOperations as NuxFindContactsPage;
                            if (page != null)
                            {
                                page.InvokeActionOnUiThread(() => page.EnableFollowAll());
                            }
                            return true;
                        });
                }
            }
            else
            {
                // No request is sent, so the count raised by Initialize is lowered here; the
                // settings page loses its app bar while the registration page gets OnNoContacts.
                NoFriends = true;
                if (!isRegisterFlow)
                {
                    UiOperations.DisableAppBar();
                }
                else
                {
                    var page = UiOperations as NuxFindContactsPage;
                    if (page != null)
                    {
                        page.OnNoContacts();
                    }
                }
                DecrementRunningOperationCount();
            }
        }

        private void MapFollowersFollowing(NuxFindAddressBookContactsResponse followListResponse)
        {
            // Decrements once on entry, for the count Initialize raised, as in the settings flow.
            DecrementRunningOperationCount();

            // An empty Items collection is handled like a contact list with no matches: NoFriends
            // is set and the page is told there are no contacts.
            if (!followListResponse.Items.Any())
            {
                NoFriends = true;

                var page = UiOperations as NuxFindContactsPage;

                if (page != null)
                {
                    UiOperations.InvokeActionOnUiThread(page.OnNoContacts);
                }
            }
            else
            {
                UiOperations.EnableAppBar();

                // Every returned item becomes a suggestion shown as not followed and not
                // requested, carrying its ThumbnailUrls; this flow does no relationship lookup.
                SuggestedFriends = followListResponse.Items.Select(
                    suggestedFriendItem =>
                    new UserItemViewModel(
                        suggestedFriendItem.User,
                        false,
                        false,
                        false,
                        App.ApiModel,
                        suggestedFriendItem.ThumbnailUrls)).ToList();

                // The count fills the placeholder of the localized FriendsOnRalrazo format; for
                // example 7 suggestions pass 7.
                FollowFriendsCount = string.Format(StringLibrary.FriendsOnRalrazo, SuggestedFriends.Count());

                var page = UiOperations as NuxFindContactsPage;
                if (page != null)
                {
                    UiOperations.InvokeActionOnUiThread(page.FoundUsers);
                }
            }
        }

        private void MapFollowersFollowing(FindAddressBookContactsResponse followListResponse)
        {
            DecrementRunningOperationCount();

            if (!followListResponse.Users.Any())
            {
                NoFriends = true;
                UiOperations.DisableAppBar();
            }
            else
            {
                UiOperations.EnableAppBar();
                
                // Only user keys are sent; the full User objects stay in followListResponse, which
                // the success lambda captures so GetRelationshipToManySuccess can pair each user
                // with a status. The error handler only returns true.
                ExecuteModelAction(
                response => App.ApiModel.GetRelationshipToUserMany(
                followListResponse.Users.Select(item => item.Key).ToArray(), this, response), 
                (response) => GetRelationshipToManySuccess(followListResponse, response),
                (response, exception) => true,
                false);
            }
        }

        /// <summary>
        /// Chooses the list by flow: SuggestedFriends after registration, FollowFriends in
        /// settings, so already followed or requested users are not sent in the settings flow.
        /// </summary>
        public void FollowAll()
        {
            if (isRegisterFlow)
            {
                FollowAllRegisterFlow();
            }
            else
            {
                FollowAllSettingsFlow();
            }
        }

        private void FollowAllSettingsFlow()
        {
            if (FollowFriends == null)
                return;

            // The confirmation and the bulk follow run on the UI thread; cancelling leaves every
            // item and the app bar unchanged.
            UiOperations.InvokeActionOnUiThread(
                () =>
                    {
                    var messageBoxResult = UiOperations.ShowMessageWithButtons(
                    StringLibrary.MessageTitle_AreYouSure,
                    StringLibrary.Follow_FollowAll,
                    MessageBoxButton.OKCancel);

                    if (!messageBoxResult)
                        return;

                    UiOperations.DisableAppBar();

                    // Stays true until FollowAllReturned clears it, whatever the outcome.
                    StatusUpdating = true;

                    var followItems = new List<UserItemViewModel>();
                    if (FollowFriends != null)
                    {
                        foreach (UserItemViewModel item in FollowFriends)
                        {
                            // Items show as followed before the server answers; FollowAllReturned
                            // resets them to not following if the request fails.
                            item.SetFollowing();
                            followItems.Add(item);
                        }
                    }

                    App.ApiModel.SetRelationshipToManyUsers(
                    App.ApiModel.GetCurrentUserInfo(forceRefresh: false),
                    followItems,
                    FollowAllReturned);
                });
        }

        private void FollowAllRegisterFlow()
        {
            if (SuggestedFriends == null)
                return;

            UiOperations.InvokeActionOnUiThread(
                () =>
                    {
                    var messageBoxResult = UiOperations.ShowMessageWithButtons(
                    StringLibrary.MessageTitle_AreYouSure,
                    StringLibrary.Follow_FollowAll,
                    MessageBoxButton.OKCancel);

                    // On cancel the registration page's follow-all control is enabled again and
                    // nothing else changes.
                    if (!messageBoxResult)
                    {
                    var page = UiOperations as NuxFindContactsPage;
                    if (page != null)
                    {
                        page.EnableFollowAll();
                    }
                        return;
                    }

                    var followItems = new List<UserItemViewModel>();
                    foreach (UserItemViewModel item in SuggestedFriends)
                    {
                        item.SetFollowing();
                        followItems.Add(item);
                    }

                    App.ApiModel.SetRelationshipToManyUsers(
                    App.ApiModel.GetCurrentUserInfo(forceRefresh: false), followItems, FollowAllReturned);
                });
        }

        /// <summary>
        /// Shared by both flows, so on error it resets every item in both FollowFriends and
        /// SuggestedFriends, whichever list was sent. On success the following state set beforehand
        /// is kept.
        /// </summary>
        private void FollowAllReturned(string relationshipResponse, Exception error)
        {
            if (error != null)
            {
                UiOperations.InvokeActionOnUiThread(() => UiOperations.ShowErrorMessage(error.Message));

                if (FollowFriends != null)
                {
                    foreach (UserItemViewModel item in FollowFriends)
                    {
                        item.SetNotFollowing();
                    }
                }

                if (SuggestedFriends != null)
                {
                    foreach (UserItemViewModel item in SuggestedFriends)
                    {
                        item.SetNotFollowing();
                    }
                }

                UiOperations.EnableAppBar();
                var page = UiOperations as NuxFindContactsPage;
                if (page != null)
                {
                    page.InvokeActionOnUiThread(page.EnableFollowAll);
                }
            }

            StatusUpdating = false;
        }

        /// <summary>
        /// Sorts the matched users into three lists using the relationship JSON, skipping the
        /// current user.
        /// </summary>
        private void GetRelationshipToManySuccess(FindAddressBookContactsResponse followListResponse, string relationshipResponse)
        {
            var helper = new JsonHelper();
            var response = helper.GetFriendships(relationshipResponse);
            var users = new List<UserItemViewModel>();
            var following = new List<UserItemViewModel>();
            var requested = new List<UserItemViewModel>();
            foreach (User item in followListResponse.Users)
            {
                bool isFollowing = false;
                bool isRequested = false;

                string currKey = item.Key.ToString(CultureInfo.InvariantCulture);
                // Status ids are strings, so the numeric key is formatted with the invariant
                // culture before comparing; if several statuses match, the last wins, and a user
                // with none counts as neither followed nor requested.
                foreach (var status in response.FriendshipStatuses.Where(status => status.UserId.Equals(currKey)))
                {
                    isFollowing = status.FriendshipStatus.Following;
                    isRequested = status.FriendshipStatus.OutgoingRequest;
                }

                if (item.Key == App.ApiModel.GetCurrentUserInfo(forceRefresh: false).Key)
                {
                    continue;
                }
                // Following takes precedence over an outgoing request. Example: users A
                // (following), B (request pending) and C (neither) give one item each in
                // FollowingFriends, RequestedFriends and FollowFriends.
                if (isFollowing)
                {
                    following.Add(new UserItemViewModel(item, true, false, false, App.ApiModel, null));
                }
                else if (isRequested)
                {
                    requested.Add(new UserItemViewModel(item, false, true, false, App.ApiModel, null));
                }
                else
                {
                    users.Add(new UserItemViewModel(item, false, false, false, App.ApiModel, null));
                }
            }

            // Each empty list hides its pivot page: 0 for users to follow, 1 for following, 2 for
            // requested. Non-empty lists replace the properties; empty ones leave the previous
            // values in place.
            var page = UiOperations as FindFriendsFromContactsPage;

            if (requested.Any())
            {
                RequestedFriends = requested;
            }
            else
            {
                if (page != null)
                {
                    page.HidePivot(2);
                }
            }

            if (following.Any())
            {
                FollowingFriends = following;
            }
            else
            {
                if (page != null)
                {
                    page.HidePivot(1);
                }
            }

            if (users.Any())
            {
                FollowFriends = users;
                FollowFriendsCount = string.Format(StringLibrary.FriendsOnRalrazo, FollowFriends.Count());
            }
            else
            {
                if (page != null)
                {
                    page.HidePivot(0);
                }
            }

            // The pivot is shown after the lists are assigned, even when all three pages were
            // hidden.
            ShowPivot = true;

            DecrementRunningOperationCount();

            // If the attached page is a NuxFindContactsPage, it is also told that users were
            // found.
            var newPage = UiOperations as NuxFindContactsPage;
            if (newPage != null)
            {
                UiOperations.InvokeActionOnUiThread(newPage.FoundUsers);
            }
        }
        #endregion
    }
}
