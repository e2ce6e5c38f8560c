/*
 * Drives a search screen that looks up users and tags for the current search text. The search
 * command checks for a network, resets the no-result flags and clears the tag results. It then
 * starts a user search and a tag search through ExecuteModelAction, with '#' stripped from the
 * text. Replies are mapped on the UI thread into UserItems and TagItems, and the matching event
 * fires after results are added. Users passed to ShowKnownUsers are put back first on every
 * search, and search results with the same Key are skipped when merged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class ExploreSearchViewModel : ViewModelBase
    {
        public event EventHandler<EventArgs> TagResultsUpdated;
        public event EventHandler<EventArgs> UserResultsUpdated;

        protected readonly IRalrazoModel apiModel;
        private readonly ICommand searchCommand;
        /// <summary>
        /// Selects the character filter used by ClearUpCharacters: 1 keeps '#', and any other value
        /// keeps '@'.
        /// </summary>
        private int searchContext;
        private string searchText;
        private bool noTagResults;
        private User user;
        private bool noUserResults;
        /// <summary>
        /// Last list passed to ShowKnownUsers; SearchUsers restores it before each request, and
        /// MapUserItems uses its keys to drop duplicate users.
        /// </summary>
        private List<UserItemViewModel> knownUsers;

        public ExploreSearchViewModel() {}

        public ExploreSearchViewModel(IUiOperations uiOperations, IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
            searchCommand = new DelegateCommand(SearchAction);
            UserItems = new System.Collections.ObjectModel.ObservableCollection<UserItemViewModel>();
            TagItems = new System.Collections.ObjectModel.ObservableCollection<TagItemViewModel>();
        }

        public System.Collections.ObjectModel.ObservableCollection<UserItemViewModel> UserItems { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<TagItemViewModel> TagItems { get; set; }

        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                SetProperty(ref searchText, value, "SearchText");
            }
        }

        public bool NoUserResults
        {
            get
            {
                return noUserResults;
            }
            set
            {
                SetProperty(ref noUserResults, value, "NoUserResults");
            }
        }

        public bool NoTagResults
        {
            get
            {
                return noTagResults;
            }
            set
            {
                SetProperty(ref noTagResults, value, "NoTagResults");
            }
        }

        public User User
        {
            get
            {
                return user;
            }
            set
            {
                SetProperty(ref user, value, "User");
            }
        }

        public int SearchContext
        {
            get
            {
                return searchContext;
            }
            set
            {
                // Assigns the field and calls OnPropertyChanged on every set, rather than going
                // through SetProperty as the other properties do.
                searchContext = value;
                OnPropertyChanged("SearchContext");
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                return searchCommand;
            }
        }

        public string ClearUpCharacters(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            string output;
            if (SearchContext == 1)
            {
                output = ClearString(input, @"\w#");
            }
            else
            {
                output = ClearString(input, @"\w@");
            }
            return output;
        }

        private static string ClearString(string input, string allowedCharacters)
        {
            // Puts the allowed characters in a negated class, so \w# gives [^\w#] and Replace
            // deletes each character not in the set; the argument is inserted unescaped, so it
            // must already be valid inside a character class.
            string regexString = string.Format("[^{0}]", allowedCharacters);
            Regex regex = new Regex(regexString);
            return regex.Replace(input, "");
        }

        private void DeleteSearchTextAction(object obj)
        {
            {
                SearchText = string.Empty;
            }
        }

        private void SearchAction(object obj)
        {
            // Without a network, the search stops with a message and leaves the existing results
            // in place.
            if (!UiOperations.NetworkAvailable)
            {
                ShowMessageControl(MessageDisplayType.Message, DisplayMessages.CouldntLoadSearchResults);
                return;
            }

            {
                // Blank or whitespace-only text does nothing, so the previous results stay.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    // Both flags are reset before the requests start, so an earlier empty result
                    // is not left showing; MapUserItems and MapTagItems set them again when a
                    // reply is empty.
                    UiOperations.InvokeActionOnUiThread(() =>
                    {
                        NoUserResults = false;
                        NoTagResults = false; 
                    });

                    UiOperations.FocusView();

                    // Only tags are cleared here; UserItems is reset by ShowKnownUsers inside
                    // SearchUsers.
                    TagItems.Clear();

                    SearchUsers();

                    SearchTags();
                }
            }
        }

        private void SearchTags()
        {
            // The first lambda passes the response handler into the model call, the second maps
            // the reply on the UI thread, and the third shows the load-failure message, logs, and
            // returns true.
            this.ExecuteModelAction<TagSearchResponse>(
                (response) =>
                {
                    apiModel.GetTagCountGivenSearchTag(SearchText.Replace("#", string.Empty), this, response); 
                },
                (response) =>
                {
                    UiOperations.InvokeActionOnUiThread(() =>
                    {
                        MapTagItems(response);
                    });
                },
                (response, exception) =>
                {
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.CouldntLoadSearchResults);
                    Logging.Logger.Error("Server error not handled");
                    return true;
                },
                false);
            }

        private void SearchUsers()
        {
            this.ExecuteModelAction<SearchResponse>(
                (response) =>
                {
                    // Resets UserItems to the known users before the request, so search results
                    // are appended after them.
                    this.ShowKnownUsers(this.knownUsers);
                    apiModel.SearchUsers(SearchText.Replace("#", string.Empty), response);
                },
                (response) =>
                {
                    UiOperations.InvokeActionOnUiThread(() =>
                    {
                        MapUserItems(response);
                    });
                },
                (response, exception) =>
                {
                    ShowMessageControl(MessageDisplayType.Message, DisplayMessages.CouldntLoadSearchResults);
                    Logging.Logger.Error("Server error not handled");
                    return true;
                },
                false);
            }

        private void MapUserItems(SearchResponse response)
        {
            // Only users whose Key is not among the known users are added. For example, known keys
            // {5} and results {5, 8} add only user 8. NoUserResults is set only when the reply is
            // empty and the list holds no known users either.
            if (response.Users.Count > 0)
            {
                IEnumerable<long> knownUserKeys = this.knownUsers != null ? knownUsers.Select(x => x.User.Key) : new List<long>();
                foreach (User user in response.Users.Where(item => !knownUserKeys.Contains(item.Key)))
                {
                    UserItems.Add(new UserItemViewModel(user, false, false, false, apiModel));
                }
                if (UserResultsUpdated != null)
                {
                    UserResultsUpdated(this, EventArgs.Empty);
                }
            }
            else if (UserItems.Count == 0)
            {
                NoUserResults = true;
            }
        }

        private void MapTagItems(TagSearchResponse response)
        {
            // Tag results replace the whole list on each reply, while user results are merged
            // after the known users.
            TagItems.Clear();
            if (response.Results.Count > 0)
            {
                foreach (TagInfoResponse tag in response.Results)
                {
                    TagItems.Add(new TagItemViewModel(tag, UiOperations));
                }
                if (TagResultsUpdated != null)
                {
                    TagResultsUpdated(this, EventArgs.Empty);
                }
            }
            else
            {
                NoTagResults = true;
            }
        }

        /// <summary>
        /// Replaces UserItems with the given items and keeps the list for later searches; it then
        /// calls RemoveUsedUsers so that a subclass can prune the list.
        /// </summary>
        public void ShowKnownUsers(List<UserItemViewModel> knownUsers)
        {
            this.knownUsers = knownUsers;
            this.UserItems.Clear();
            foreach (UserItemViewModel item in knownUsers)
            {
                UserItems.Add(item);
            }
            RemoveUsedUsers();
        }

        /// <summary>
        /// Empty hook called at the end of ShowKnownUsers; it does nothing in this class.
        /// </summary>
        public virtual void RemoveUsedUsers()
        {
          
        }

        /// <summary>
        /// Replaces TagItems with the given items; unlike ShowKnownUsers, it keeps no reference, so
        /// a later search does not restore them.
        /// </summary>
        public void ShowKnownTags(List<TagItemViewModel> tagItems)
        {
            this.TagItems.Clear();
            foreach (TagItemViewModel item in tagItems)
            {
                TagItems.Add(item);
            }
        }
    }
}
