/*
 * Runs a two-pivot search page for people and hashtags, filling each list from saved search
 * history and, for users, a local autocomplete cache. Every change to the search box clears the
 * no-result flags, can set the search context from a leading '#' or '@', and strips characters on
 * the tags pivot. It then refilters both lists with the text minus '@' and '#'. The view model is
 * created once, on first navigation. Its result events are attached on each arrival and detached
 * on leaving, so they fire only while the page is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Common;
using Ralrazo.Controls;
using Ralrazo.Models;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Utilities;
using Microsoft.Phone.Controls;
using Ralrazo.Navigation;

namespace Ralrazo.Views
{
    public partial class SearchPage : RalrazoPage
    {
        /// <summary>
        /// Set when the pivot changes and cleared when the search box gains focus, so a pivot
        /// switch pulls focus back to the search box once.
        /// </summary>
        private bool refocusOnSearch;

        public SearchPage()
            : base(true)
        {
            this.InitializeComponent();
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {

            if (this.ViewModel == null)
            {
                // The text handler and the initial unfiltered lists are set up only here, so
                // navigating back to the same page instance does not attach the handler twice.
                this.ViewModel = new NewCore.ExploreSearchViewModel(this, App.ApiModel);
                this.SearchText.TextBox.TextChanged += SearchText_KeyDown;
                UpdateKnownUsers(String.Empty);
                UpdateKnownTags(String.Empty);
            }

            // Focus moves to the search box only on forward navigation, not when returning to the
            // page with Back.
            if (e.NavigationMode != NavigationMode.Back)
                this.SearchText.FocusOnTextBox();

            // After the history is cleared, the old query and both lists are reset to their
            // empty-filter state. The flag is then set back to false below, so this happens once
            // per clear.
            if (App.SettingsModel.SearchHistoryCleared == true)
            {
                this.SearchText.Text = String.Empty;
                UpdateKnownUsers(String.Empty);
                UpdateKnownTags(String.Empty);
            }

            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
            if (viewModel != null)
            {
                // Attached on every arrival and detached in OnNavigatedFrom, so each handler is
                // attached at most once while the page is shown.
                viewModel.UserResultsUpdated += UserResultsUpdatedAction;
                viewModel.TagResultsUpdated += TagResultsUpdatedAction;
            }
            App.SettingsModel.SearchHistoryCleared = false;
        }

        private void UpdateKnownTags(string filter)
        {
            // Builds tag rows only from the saved tag history. Unlike users, there is no
            // autocomplete source here.
            var filteredResults = App.SettingsModel.FilterTagSearchHistory(filter);

            var items = filteredResults.Select(tagInfoResponse => new NewCore.TagItemViewModel(tagInfoResponse, this)).ToList();

            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
            if (viewModel != null)
            {
                viewModel.ShowKnownTags(items);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
            if (viewModel != null)
            {
                viewModel.UserResultsUpdated -= UserResultsUpdatedAction;
                viewModel.TagResultsUpdated -= TagResultsUpdatedAction;
            }
        }

        /// <summary>
        /// A user or a tag opened from the results is kept in the search history.
        /// </summary>
        private void UserList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.UserList.SelectedItem as UserItemViewModel;
            if (item != null)
            {
                App.SettingsModel.AddUserToSearchHistory(item.User);
            }
        }

        private void TagList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.TagList.SelectedItem as NewCore.TagItemViewModel;
            if (item != null)
            {
                // Only the name and media count are copied into the history entry.
                App.SettingsModel.AddTagToSearchHistory(new NewCore.TagInfoResponse { Name = item.Name, MediaCount = item.MediaCount });
            }
        }

        private void UserResultsUpdatedAction(object sender, EventArgs e)
        {
            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
            if (viewModel != null)
            {
                // Scrolls to the first item so a fresh result set is shown from the top. An empty
                // result set is skipped, because First would throw on it.
                if (viewModel.UserItems.Count > 0)
                {
                    this.UserList.ScrollTo(viewModel.UserItems.First());
                }
            }
        }

        private void TagResultsUpdatedAction(object sender, EventArgs e)
        {
            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
            if (viewModel != null)
            {
                if (viewModel.TagItems.Count > 0)
                {
                    this.TagList.ScrollTo(viewModel.TagItems.First());
                }
            }
        }

        private void SearchText_KeyDown(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;

            if (viewModel == null || SearchText.Text == null)
                return;

            viewModel.NoUserResults = false;
            viewModel.NoTagResults = false;

            // The context is chosen only when the box holds exactly one character. For example,
            // typing "#" selects Hashtag, and later characters leave the context as it was.
            if (this.SearchText.Text.Length == 1)
            {
                if (this.SearchText.Text.StartsWith("#"))
                {
                    viewModel.SearchContext = SearchContext.Hashtag;
                }
                else if (this.SearchText.Text.StartsWith("@"))
                {
                    viewModel.SearchContext = SearchContext.User;
                }
            }
            // Index 1 is the tags pivot. Here the text is passed through ClearUpCharacters, and
            // the caret is restored next to where it was.
            if (this.PivotControl.SelectedIndex == 1)
            {
                var caretIndex = this.SearchText.TextBox.SelectionStart;
                var textLengthBeforeCheck = this.SearchText.TextBox.Text.Length;

                this.SearchText.TextBox.Text = viewModel.ClearUpCharacters(this.SearchText.TextBox.Text);
                if (this.SearchText.TextBox.Text.Length != textLengthBeforeCheck)
                {
                    // Assumes exactly one character was removed; the caret never goes below 0.
                    this.SearchText.TextBox.SelectionStart = Math.Max(0, caretIndex - 1);
                }
                this.SearchText.Text = this.SearchText.TextBox.Text;
            }
            // Trim removes '@' and '#' from both ends only. For example, "#sun" filters with
            // "sun", and "@@ann#" filters with "ann".
            this.UpdateKnownUsers(this.SearchText.Text.Trim('@', '#'));
            this.UpdateKnownTags(this.SearchText.Text.Trim('@', '#'));
        }

        /// <summary>
        /// Builds the user list with autocomplete cache matches first, then search-history users
        /// whose Key is not already present. For example, if the cache returns key 5 and history
        /// holds keys 5 and 7, the list is [5 from cache, 7 from history]. The Where runs lazily
        /// while the list grows, so a repeated Key inside the history is also dropped.
        /// </summary>
        private void UpdateKnownUsers(string filterText)
        {
            var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
            if (viewModel == null)
                return;

            var userItemViewModels = new List<UserItemViewModel>();

            // With an empty filter the cache is not queried, so only history users are shown.
            if (filterText.Length != 0)
            {
                var autocompleteUsers = AutocompleteUserCacheManager.Instance.FilterAutocompleteUsers(filterText);
                userItemViewModels.AddRange(autocompleteUsers.Select(autocompleteUser => new UserItemViewModel(new NewCore.Contracts.DTOs.User() { Key = autocompleteUser.UserId, Username = autocompleteUser.Username, ProfilePicture = autocompleteUser.ImageUrl, FullName = autocompleteUser.Fullname }, true, false, false, App.ApiModel)));
            }

            var filteredUsers = App.SettingsModel.FilterUserSearchHistory(filterText);
            foreach (var user in filteredUsers.Select(user => new { user, newUser = new UserItemViewModel(user, true, false, false, App.ApiModel) })
                .Where(d => userItemViewModels.All(autocompleteUser => autocompleteUser.User.Key != d.user.Key)).Select(d => d.newUser))
            {
                userItemViewModels.Add(user);
            }

            viewModel.ShowKnownUsers(userItemViewModels);
        }

        private void PivotControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var pivot = sender as Pivot;

            if (pivot == null)
                return;

            this.refocusOnSearch = true;
            int index = pivot.SelectedIndex;
            // Switching to the tags pivot cleans the current text right away instead of waiting
            // for the next keystroke.
            switch (index) //0 == people, 1 == # tags
            {
                case 0:
                    break;
                case 1:
                    var viewModel = this.ViewModel as NewCore.ExploreSearchViewModel;
                    if (viewModel != null)
                    {
                        this.SearchText.TextBox.Text = viewModel.ClearUpCharacters(this.SearchText.TextBox.Text);
                    }
                    break;
            }
        }

        private void SearchText_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Sends focus straight back to the search box while a pivot switch is pending. This
            // keeps typing going after the user swipes between pivots.
            if (this.refocusOnSearch)
                this.SearchText.FocusOnTextBox();
        }

        private void SearchText_OnGotFocus(object sender, RoutedEventArgs e)
        {
            this.refocusOnSearch = false;
        }
    }
}
