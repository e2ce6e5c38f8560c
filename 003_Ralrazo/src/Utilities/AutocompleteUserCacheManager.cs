/*
 * Keeps the user list used for autocomplete both in memory and in a local LINQ to SQL table,
 * served through a single lazily created instance. LoadAutocompleteData first fills memory from
 * the table, then asks the API for a fresh list; on success Initialize empties the table, rebuilds
 * it from the JSON with the current user first, swaps in the new in-memory list and saves the
 * list's expiry in settings. AddUser, DeleteUser and FilterAutocompleteUsers load from the table
 * first if the list is still null, and the first two change list and table together.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using Ralrazo.Data;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Logging;
using Newtonsoft.Json.Linq;

namespace Ralrazo.Utilities
{

    /// <summary>
    /// Handles downloading and caching the autocomplete user data.
    /// </summary>
    public class AutocompleteUserCacheManager : IDisposable
    {
        /// <summary>
        /// Users are written to the table in batches, with SubmitChanges run each time count
        /// reaches a multiple of 15.
        /// </summary>
        private const int CycleCount = 15;

        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone uses thread-safe creation, so concurrent first
        /// reads of Instance get the same object.
        /// </summary>
        private static readonly Lazy<AutocompleteUserCacheManager> LazyInstance = new Lazy<AutocompleteUserCacheManager>(() => new AutocompleteUserCacheManager());

        private AutocompleteUserDataContext userDb;

        private List<AutocompleteUser> autocompleteUsers;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static AutocompleteUserCacheManager Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        public List<AutocompleteUser> AutocompleteUsers
        {
            get { return autocompleteUsers; }
            set { autocompleteUsers = value; }
        }

        private AutocompleteUserCacheManager()
        {
            userDb = new AutocompleteUserDataContext(AutocompleteUserDataContext.DBConnectionString);
        }

        public bool HasAutocompleteData()
        {
            return AutocompleteUsers != null && AutocompleteUsers.Count > 0;
        }

        public void Initialize(string jsonResponse)
        {
            // Runs before parsing, so if the JSON fails to parse, the stored rows and the
            // in-memory list have already been emptied.
            DeleteAutocompleteDatabase();
            CreateAutocompleteDatabase();

            var autoCompleteUserResponse = JObject.Parse(jsonResponse);
            var expiresTime = autoCompleteUserResponse["expires"] as JValue;
            // Each value under "users" is read positionally as [id, image URL, username, full
            // name]; the property names are not used.
            var autoCompleteUserObject = JObject.FromObject(autoCompleteUserResponse["users"]);

            //Load autocomplete user database for next load
            var users = new List<AutocompleteUser>();
            var updateUsers = new List<AutocompleteUser>();

            // Starts at 1 for the current user, so the first submit comes after 14 array entries
            // and holds the current user plus up to 14 others.
            var count = 1;

            var currentUser = App.ApiModel.GetCurrentUserInfo(false);

            //Add current user for searching
            var currentUserInfo = new AutocompleteUser
            {
                Fullname = currentUser.FullName,
                ImageUrl = currentUser.ProfilePicture,
                UserId = currentUser.Key,
                Username = currentUser.Username
            };
            users.Add(currentUserInfo);
            updateUsers.Add(currentUserInfo);

            foreach (var autoCompleteUser in autoCompleteUserObject)
            {
                var dataSet = autoCompleteUser.Value as JArray;

                if (dataSet == null)
                {
                    continue;
                }

                // An array shorter than four items makes the indexer throw; an element that is not
                // a JValue becomes null and that user is skipped.
                var userIdToken = dataSet[0] as JValue;
                var imageUrlToken = dataSet[1] as JValue;
                var usernameToken = dataSet[2] as JValue;
                var fullnameToken = dataSet[3] as JValue;

                if (imageUrlToken != null && usernameToken != null && fullnameToken != null && userIdToken != null)
                {
                    AutocompleteUser autocompleteUser = new AutocompleteUser
                                                               {
                                                                   UserId = long.Parse(userIdToken.Value as string),
                                                                   ImageUrl = imageUrlToken.Value as string,
                                                                   Username = usernameToken.Value as string,
                                                                   Fullname = fullnameToken.Value as string
                                                               };

                    users.Add(autocompleteUser);
                    updateUsers.Add(autocompleteUser);
                }

                // Every array entry is counted, skipped ones included, so a batch can hold fewer
                // than 15 users.
                count++;

                if (count % CycleCount != 0)
                {
                    continue;
                }

                userDb.AutocompleteUserItems.InsertAllOnSubmit(updateUsers);
                userDb.SubmitChanges();
                // Starts a new batch so users already submitted are not queued again.
                updateUsers = new List<AutocompleteUser>();
            }

            // The in-memory list is replaced after all full batches are submitted; the last
            // partial batch follows.
            AutocompleteUsers = users;

            // Submit any leftover users
            userDb.AutocompleteUserItems.InsertAllOnSubmit(updateUsers);
            userDb.SubmitChanges();

            // set the expiry time
            if (expiresTime != null)
            {
                // Convert.ToInt64 accepts the value whether the JSON holds a number or a numeric
                // string; without an "expires" field the stored expiry date is left unchanged.
                SaveExpiryTimestamp(Convert.ToInt64(expiresTime.Value));
            }
        }

        private static void SaveExpiryTimestamp(long expiryTime)
        {
            var expiryDateTime = UnixDateTimeConverter.ToDateTime(expiryTime);
            App.SettingsModel.AutocompleteUserListExpiryDate = expiryDateTime;
        }

        /// <summary>
        /// Load the users from the Database
        /// </summary>
        public void LoadUsersFromDatabase()
        {
             // A new list replaces the old one before querying, and the catch empties it, so on
             // any exception the list ends empty rather than null or partly filled.
             AutocompleteUsers = new List<AutocompleteUser>();

             try
             {
                 if (userDb == null)
                 {
                     userDb = new AutocompleteUserDataContext(AutocompleteUserDataContext.DBConnectionString);
                 }

                 IQueryable<AutocompleteUser> users = from AutocompleteUser user in userDb.AutocompleteUserItems
                                                           select user;

                 foreach (var autocompleteUser in users)
                 {
                     AutocompleteUsers.Add(autocompleteUser);
                 }
             }
             catch (Exception)
             {
                 AutocompleteUsers.Clear();
             }
        }

        public void LoadAutocompleteData()
        {
            if (!App.ApiModel.IsAuthenticated)
            {
                return;
            }

            // Load users from database in case something goes wrong
            LoadUsersFromDatabase();

            // The callback runs when the API responds; on an error or null response the rows
            // loaded above stay in use, and on success Initialize replaces them.
            App.ApiModel.GetUserAutocompleteList(
                (response, error) =>
                    {
                        if (error != null || response == null)
                        {
                            Logger.Error("An error occured fetching autocompleteList");
                            return;
                        }

                        Initialize(response);
                    });
        }


        public void CreateAutocompleteDatabase()
        {
            // Creates the database only when absent, so existing rows survive.
            if (!userDb.DatabaseExists())
            {
                userDb.CreateDatabase();
            }
        }

        public void DeleteAutocompleteDatabase()
        {
            try
            {
              
                // Returns quietly when there is no context, database or table; any exception later
                // in the method is logged and not rethrown.
                if (userDb == null || !userDb.DatabaseExists() || userDb.AutocompleteUserItems == null)
                {
                    return;
                }

                Logger.Info("userDb = " + userDb);
                Logger.Info("userDb.AutocompleteUserItems = " + userDb.AutocompleteUserItems);

                // Every row is read into memory, then all are queued and removed in a single
                // SubmitChanges.
                var itemsToDelete = (from AutocompleteUser user in userDb.AutocompleteUserItems
                                            select user).ToList();

                Logger.Info("userlist = " + itemsToDelete);
                Logger.Info("userlist.Count = " + itemsToDelete.Count);

                 foreach (AutocompleteUser s in itemsToDelete)
                 {
                     Logger.Info("userlist user = " + s);
                 }

                if (itemsToDelete.Any())
                {
                    userDb.AutocompleteUserItems.DeleteAllOnSubmit(itemsToDelete);
                    userDb.SubmitChanges();
                }

                // The list is emptied in place, so any caller holding the same list object sees it
                // empty too.
                if (AutocompleteUsers != null)
                {
                    AutocompleteUsers.Clear();
                }
                
            }
            catch (Exception e)
            {

                Logger.Error(e.Message);
            }
           
        }

        public void Dispose()
        {
            // Disposes only the database context; Instance keeps returning this same object
            // afterwards.
            userDb.Dispose();
        }

        public void AddUser(User user)
        {
            if (AutocompleteUsers == null)
            {
                LoadUsersFromDatabase();
            }

            AutocompleteUser newUser = new AutocompleteUser{UserId = user.Key, ImageUrl = user.ProfilePicture, Username = user.Username, Fullname = user.FullName};

            // Memory and table both get the user; nothing stops a UserId that is already present
            // from being added again.
            if (AutocompleteUsers != null)
            {
                AutocompleteUsers.Add(newUser);
            }
            userDb.AutocompleteUserItems.InsertOnSubmit(newUser);
            userDb.SubmitChanges();
        }

        public void DeleteUser(User user)
        {
            if (AutocompleteUsers == null)
            {
                LoadUsersFromDatabase();
            }

            // Matches every entry with that UserId, so duplicates are all removed; each deletion
            // is submitted on its own.
            var filteredUsers = AutocompleteUsers
                .Where(autocompleteUser => autocompleteUser.UserId.Equals(user.Key));

            var usersDeleted = new List<AutocompleteUser>();

            foreach (AutocompleteUser autocompleteUser in filteredUsers)
            {
                var tempUser = autocompleteUser;

                usersDeleted.Add(tempUser);

                userDb.AutocompleteUserItems.DeleteOnSubmit(tempUser);
                userDb.SubmitChanges();
            }

            // Removal from the list is a second pass because the filter above is evaluated lazily
            // over that same list, and changing a List<T> while enumerating it throws.
            foreach (var autocompleteUser in usersDeleted)
            {
                var tempUser = autocompleteUser;

                if (AutocompleteUsers != null) AutocompleteUsers.Remove(tempUser);
            }
        }

        public List<AutocompleteUser> FilterAutocompleteUsers(string text)
        {
            if (AutocompleteUsers == null)
            {
                LoadUsersFromDatabase();
            }

            // A user matches when the username, or any whitespace-separated word of the full name,
            // starts with text ignoring case; for example "jo" matches the full name "Mary Jones".
            // Empty text matches every user with a non-null username or full name.
            var user = AutocompleteUsers
                    .Where(u =>
                    (u.Username != null && u.Username.StartsWith(text, StringComparison.OrdinalIgnoreCase)) ||
                               (u.Fullname != null && u.Fullname.Split().Any(x => x.StartsWith(text, StringComparison.OrdinalIgnoreCase))));

            return user.ToList();
        }
    }

}
