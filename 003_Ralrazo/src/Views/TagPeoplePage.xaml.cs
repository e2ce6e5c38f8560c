/*
 * Lets the user place people tags on a photo with PeopleTagInteractiveControl, pick each tagged
 * user from an autocomplete list filtered from a local cache, and return the final tag list to the
 * previous page. The navigation input can be a FeedItemWithFileName, a plain tag list, or the
 * dictionary saved when leaving for an external page. Tag editing events from the control show or
 * hide the search box, autocomplete list and app bar, and shift the control up so the tag being
 * edited stays in view while typing. On Done, tags either go to TagPeopleViewModel.ConfirmTags or
 * an empty list is passed straight back. The public SendTags, RollbackTags and UpdateTags methods
 * pass tags back, restore the feed item's tags, or replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Ralrazo.Common;
using Ralrazo.Controls;
using Ralrazo.Helpers;
using Ralrazo.Localization;
using Ralrazo.Models;
using Ralrazo.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Microsoft.Phone.Shell;

namespace Ralrazo.Views
{
    public partial class TagPeoplePage : RalrazoPage
    {
        /// <summary>
        /// Keys of the dictionary built in OnNavigatedFrom and read in OnPageNavigated; both sides
        /// must use the same values.
        /// </summary>
        const int FeedItemDictionaryKey = 0;
        const int CurrTagsDictionaryKey = 1;

        /// <summary>
        /// A tag at or above YBound leaves the control unshifted; below it, the control moves up by
        /// the excess, capped at YMax, applied after the PhotoScrollDelay passed to
        /// InvokeActionOnUiThread.
        /// </summary>
        const int YBound = 80;
        const int YMax = 321;
        const double PhotoScrollDelay = 0.3;
        /// <summary>
        /// The tags the feed item had on arrival; GetRemovedTags compares against them and
        /// RollbackTags restores them.
        /// </summary>
        private List<UserTagItemResponse> userTagItems;
        /// <summary>
        /// Set only when a feed item is supplied, so files are cleaned up on back navigation only
        /// in that case.
        /// </summary>
        private bool cleanUpFilesOnBack;
        /// <summary>
        /// MovePeopleInteractiveControl shifts the control only while keyboardVisible and
        /// tagEditing are both true.
        /// </summary>
        private bool keyboardVisible;
        private bool tagEditing;
        private FeedItemWithFileName taggedFeedItem;

        // Constructor
        public TagPeoplePage()
            : base(true)
        {
            InitializeComponent();

            PeopleTagInteractiveControl.OnTagEditingStarted += PeopleTagInteractiveControl_OnTagEditingStarted;
            PeopleTagInteractiveControl.OnTagEditingEnded += PeopleTagInteractiveControl_OnTagEditingEnded;
            PeopleTagInteractiveControl.OnCurrentTagMoved += PeopleTagInteractiveControl_OnCurrentTagMoved;
        }

        void PeopleTagInteractiveControl_OnTagEditingEnded(object sender, EventArgs e)
        {
            // Both flags are cleared before HideAutocompleteList, so its
            // MovePeopleInteractiveControl call resets the margin to zero.
            keyboardVisible = false;
            tagEditing = false;
            HideAutocompleteList();
        }

        void PeopleTagInteractiveControl_OnTagEditingStarted(object sender, EventArgs e)
        {
            // The flags are set first so that the move below actually shifts the control toward
            // the current tag.
            keyboardVisible = true;
            tagEditing = true;
            if (PeopleTagInteractiveControl.GetCurrentTagBox() != null)
            {
                MovePeopleInteractiveControl(PeopleTagInteractiveControl.GetCurrentTagBox().AbsolutePosition);
            }
            AutocompleteList.Visibility = Visibility.Visible;
            SearchText.Visibility = Visibility.Visible;
            UserList.Visibility = Visibility.Visible;
            Hints.Visibility = Visibility.Collapsed;
            SearchText.FocusOnTextBox();
            DisableAppBar();
        }

        void PeopleTagInteractiveControl_OnCurrentTagMoved(object sender, EventArgs e)
        {
            // Only TagEditingEventArgs carry a target point; other event args are ignored.
            TagEditingEventArgs args = e as TagEditingEventArgs;
            if (args != null)
            {
                MovePeopleInteractiveControl(args.Target);
            }
        }

        private void HideAutocompleteList()
        {
            MovePeopleInteractiveControl(new Point(0,0));
            SearchText.TextBox.Text = string.Empty;
            SearchText.Visibility = Visibility.Collapsed;
            AutocompleteList.Visibility = Visibility.Collapsed;
            Hints.Visibility = Visibility.Visible;
            // Also clears the loading state and re-enables the app bar that was disabled when
            // editing started.
            ViewModel.IsLoading = false;
            EnableAppBar();
        }

        private void MovePeopleInteractiveControl(Point tagPoint)
        {
            // Worked example with YBound 80 and YMax 321: a tag at Y 200 gives a top margin of
            // max(-321, 80-200) = -120, a tag at Y 500 gives -321, and a tag at Y 60 gives 0.
            if (!keyboardVisible || !tagEditing)
                PeopleTagInteractiveControl.Margin = new Thickness(0);
            else InvokeActionOnUiThread(() => 
                PeopleTagInteractiveControl.Margin = tagPoint.Y <= YBound 
                    ? new Thickness(0) 
                    : new Thickness(0, Math.Max(-YMax, YBound - tagPoint.Y), 0, 0), PhotoScrollDelay);
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            // Setup runs only once; if a view model already exists, the page is being returned to
            // and keeps its state.
            if (ViewModel != null)
            {
                return;
            }
            SetUpZIndexes();
            FeedItemWithFileName feedItem = param as FeedItemWithFileName;
            List<UserTagItemResponse> tags = null;
            if (feedItem != null)
            {
                HandleFeedItemSupplied(feedItem);
                // The original tags are the feed item's tags, or an empty list when it has none.
                userTagItems = (feedItem.FeedItem.UserTags != null ? feedItem.FeedItem.UserTags.In : new List<UserTagItemResponse>());
                tags = userTagItems;
            }
            else if (param is List<UserTagItemResponse>)
            {
                // A bare tag list fills the control but leaves userTagItems null, so no tags count
                // as removed on Done.
                tags = param as List<UserTagItemResponse>;
            }
            else if (param is Dictionary<int, object>)
            {
                // This dictionary is the one built in OnNavigatedFrom: key 0 is the feed item
                // (possibly null) and key 1 is the tags present when the page was left.
                Dictionary<int, object> dictionary = param as Dictionary<int, object>;
                if (dictionary[FeedItemDictionaryKey] != null)
                {
                    HandleFeedItemSupplied(dictionary[FeedItemDictionaryKey] as FeedItemWithFileName);
                }
                tags = dictionary[CurrTagsDictionaryKey] as List<UserTagItemResponse>;
            }
            if (this.ViewModel == null)
            {
                // Reached only without a feed item, so the view model gets an empty id and no file
                // name.
                ViewModel = new TagPeopleViewModel(this, App.ApiModel, "", null);
            }
            if (tags != null)
            {
                PeopleTagInteractiveControl.SetCurrentTags(tags);
            }
            TagPeopleViewModel vm = ViewModel as TagPeopleViewModel;
            if (vm != null)
            {
                vm.SearchContext = Context.People;
            }
        }

        private void SetUpZIndexes()
        {
            // Higher values draw on top: the tag control at 1 sits under the clip, search box,
            // hints, header and autocomplete list at 2, and the progress indicator at 3 covers
            // everything.
            Canvas.SetZIndex(PeopleTagInteractiveControl, 1);
            Canvas.SetZIndex(PhotoTagClip, 2);
            Canvas.SetZIndex(SearchText, 2);
            Canvas.SetZIndex(Hints, 2);
            Canvas.SetZIndex(Header, 2);
            Canvas.SetZIndex(AutocompleteList, 2);
            Canvas.SetZIndex(Progress, 3);
        }

        private void HandleFeedItemSupplied(FeedItemWithFileName feedItem)
        {
            this.taggedFeedItem = feedItem;
            // Replaces any existing view model with one bound to this feed item's id and file
            // name.
            ViewModel = new TagPeopleViewModel(this, App.ApiModel, feedItem.FeedItem.Id, feedItem.FileName);
            cleanUpFilesOnBack = true;
            userTagItems = (feedItem.FeedItem.UserTags != null ? feedItem.FeedItem.UserTags.In : new List<UserTagItemResponse>());
        }

        private TagPeopleViewModel GetViewModel()
        {
            return ViewModel as TagPeopleViewModel;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Leaving for a URI containing "external" stores the feed item and current tags as the
            // navigation parameter so the page can be rebuilt from them; a back navigation instead
            // cleans up files, but only when a feed item was supplied.
            if (e.Uri.OriginalString.Contains("external"))
            {
                Dictionary<int, object> parameterizedBack = new Dictionary<int, object>
                    {
                        { FeedItemDictionaryKey, taggedFeedItem },
                        { CurrTagsDictionaryKey, PeopleTagInteractiveControl.GetUserTagItems() }
                    };
                NavigationExtension.UpdateParam(parameterizedBack);                
            }
            else if (e.NavigationMode == NavigationMode.Back)
            {
                if (cleanUpFilesOnBack)
                {
                    if (ViewModel != null)
                    {
                        GetViewModel().CleanUpFiles();
                    }
                }
            }
        }

        protected override void CreateApplicationBarItems()
        {
            // Builds a fresh app bar with the menu disabled, holding only the Done button.
            ApplicationBar = new ApplicationBar()
            {
                Mode = ApplicationBarMode.Default,

                Opacity = Constants.ApplicationBarOpacity,
                IsVisible = true,
                IsMenuEnabled = false,

                BackgroundColor = Constants.ApplicationBarBackgroundColor,
                ForegroundColor = Colors.White
            };

            ApplicationBarIconButton okButton = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
            okButton.Click += new EventHandler(OkButtonOnClick);
            ApplicationBar.Buttons.Add(okButton);

        }

        /// <summary>
        /// Example: arriving with tags A and B and leaving only A gives currentTags [A] and
        /// removedTags [B]; because a tag was removed, the feed item's tags are set locally, the
        /// app bar is disabled and ConfirmTags runs. With no tags at all, an empty list is passed
        /// back at once.
        /// </summary>
        private void OkButtonOnClick(object sender, EventArgs eventArgs)
        {
            TagPeopleViewModel vm = ViewModel as TagPeopleViewModel;
            if (vm == null)
            {
                return;
            }
            List<UserTagItemResponse> currentTags = PeopleTagInteractiveControl.GetUserTagItems();
            List<UserTagItemResponse> removedTags = GetRemovedTags(currentTags);
            if (currentTags.Count > 0 || removedTags.Count > 0)
            {
                if (taggedFeedItem != null && taggedFeedItem.FeedItem != null)
                {
                    if (taggedFeedItem.FeedItem.UserTags == null)
                    {
                        taggedFeedItem.FeedItem.UserTags = new UserTags();
                    }
                    taggedFeedItem.FeedItem.UserTags.In = PeopleTagInteractiveControl.GetUserTagItems();
                }
                DisableAppBar();
                vm.ConfirmTags(PeopleTagInteractiveControl.GetUserTagItems(), removedTags);
            }
            else
            {
                SendTags(new List<UserTagItemResponse>());
            }
        }

        private List<UserTagItemResponse> GetRemovedTags(List<UserTagItemResponse> currentTags)
        {
            if (userTagItems == null)
            {
                return new List<UserTagItemResponse>();
            }
            // Contains uses UserTagItemResponse's own equality, so what counts as removed depends
            // on how that type compares; a null userTagItems means nothing is removed.
            return userTagItems.Where(tag => !currentTags.Contains(tag)).ToList();
        }

        public void RollbackTags()
        {
            // Requires taggedFeedItem to be set; does nothing when the feed item has no UserTags.
            if (taggedFeedItem.FeedItem != null && taggedFeedItem.FeedItem.UserTags != null)
            {
                taggedFeedItem.FeedItem.UserTags.In = userTagItems;
            }
        }	

        public void UpdateTags(UserTags tags)
        {
            // Replaces the feed item's tags as a whole; this also requires taggedFeedItem to be
            // set.
            if (taggedFeedItem.FeedItem != null)
            {
                taggedFeedItem.FeedItem.UserTags = tags;
            }
        }

        private void UpdateKnownUsers(string filterText)
        {
            TagPeopleViewModel vm = ViewModel as TagPeopleViewModel;
            if (vm == null)
            {
                return;
            }
            List<UserItemViewModel> usersToDisplay = new List<UserItemViewModel>();
            // An empty filter shows an empty list; otherwise each cached match is wrapped in a
            // UserItemViewModel built from a new User.
            if (filterText.Length > 0)
            {
                List<AutocompleteUser> autocompleteUsers =
                    AutocompleteUserCacheManager.Instance.FilterAutocompleteUsers(filterText);
                usersToDisplay.AddRange(autocompleteUsers.Select(autocompleteUser => new UserItemViewModel(new User
                {
                    Key = autocompleteUser.UserId,
                    Username = autocompleteUser.Username,
                    ProfilePicture = autocompleteUser.ImageUrl,
                    FullName = autocompleteUser.Fullname
                }, true, false, false, App.ApiModel, null)));
            }
            vm.ShowKnownUsers(usersToDisplay);
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            TagPeopleViewModel vm = ViewModel as TagPeopleViewModel;
            if (vm == null || SearchText.Text == null)
            {
                return;
            }

            // The no-result flags are reset before each search.
            vm.NoUserResults = false;
            vm.NoTagResults = false;

            // Leading and trailing '@' and '#' are trimmed, so "@ann" and "ann" filter the same
            // way.
            UpdateKnownUsers(SearchText.Text.Trim(new[] { '@', '#' }));
        }

        private void UserItem_Click(object sender, RoutedEventArgs e)
        {
            Button user = sender as Button;
            if (user == null)
            {
                return;
            }
            UserItemViewModel item = user.DataContext as UserItemViewModel;
            if (item == null)
            {
                return;
            }
            // Picking a user hides the list, clears the search, and completes the current tag with
            // that user.
            AutocompleteList.Visibility = Visibility.Collapsed;
            SearchText.Text = string.Empty;
            PeopleTagInteractiveControl.FinishEditingCurrentTag(item.User);
        }

        private void SearchText_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // keyboardVisible blocks repeated focus handling; the list reopens only while a tag is
            // being edited.
            if (keyboardVisible) return;
            keyboardVisible = true;
            if (PeopleTagInteractiveControl.GetCurrentTagBox() != null && tagEditing)
            {
                AutocompleteList.Visibility = Visibility.Visible;
                MovePeopleInteractiveControl(PeopleTagInteractiveControl.GetCurrentTagBox().AbsolutePosition);
            }
        }

        private void SearchText_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (keyboardVisible)
                keyboardVisible = false;
            // With keyboardVisible now false, this move resets the control's margin to zero.
            MovePeopleInteractiveControl(new Point(0, 0));
        }

        public void SendTags(List<UserTagItemResponse> userTags)
        {
            // The tags are handed to the previous page before navigating back.
            NavigationExtension.Passback(userTags);
            GoBack();
        }

        private void UserList_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Moves focus to the page as soon as the user list is dragged.
            Focus();
        }

        private void PeopleTagInteractiveControl_OnTap(object sender, GestureEventArgs e)
        {
            // A tap on the photo while no keyboard is shown hides the autocomplete list.
            if (!keyboardVisible)
            {
                AutocompleteList.Visibility = Visibility.Collapsed;
            }
        }
    }
}
