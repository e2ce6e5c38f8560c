/*
 * Caches User objects by numeric key at two levels: a dictionary in memory and one JSON file per
 * user, named by the key, in the UserCache folder of local storage. A lookup tries memory first,
 * then the stored file, and only then the service through IRalrazoModel.GetUserInfo. A user read
 * from a file goes back into memory without being rewritten, while one fetched from the service is
 * cached at both levels. FindUser hands its result to a callback rather than returning it. The
 * lock covers the dictionary alone, so storage reads and writes happen outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// Keeps the users the app has seen, in memory and in local storage, and fetches the others.
    /// </summary>
    public class UserModel : IUserModel
    {
        private const string UserFolderName = "UserCache";

        private readonly object guardObject = new object();
        private readonly Dictionary<long, User> users = new Dictionary<long, User>();
        private readonly ILocalStorage localStorage;
        private readonly IRalrazoModel apiModel;

        public UserModel(ILocalStorage localStorage, IRalrazoModel apiModel)
        {
            this.localStorage = localStorage;
            this.apiModel = apiModel;
        }

        /// <summary>
        /// Replaces any earlier entry for the key in memory. It returns the same object it was
        /// given, so FindUser can cache a fetched user and answer the caller in one expression.
        /// </summary>
        public User AddUser(long key, User newItem, bool storeItem = true)
        {
            lock (this.guardObject)
            {
                this.users[key] = newItem;
            }

            // FindCachedUser passes false here, because the user it adds was just read from that
            // very file.
            if (storeItem)
            {
                this.localStorage.WriteFile(UserFolderName, key.ToString(), new MemoryStream(new JsonConverter<User>().Convert(newItem)));
            }

            return newItem;
        }

        /// <summary>
        /// Changes only a user already cached in memory or in storage; an unknown key is ignored,
        /// not fetched. The flag is set on the shared cached instance itself, so anyone already
        /// holding that User sees the change.
        /// </summary>
        public void UpdateUsersCachedPrivacySetting(long key, bool isPrivate, bool andUpdateStore = true)
        {
            User user = this.FindCachedUser(key);
            if (user != null)
            {
                user.Private = isPrivate;
                this.AddUser(key, user, andUpdateStore);
            }
        }

        /// <summary>
        /// Clears both cache levels, so the next FindUser of any key goes to the service.
        /// </summary>
        public void ClearAll()
        {
            lock (this.guardObject)
            {
                this.users.Clear();
            }

            this.localStorage.RemoveDirectory(UserFolderName);
        }

        public void FindUser(long key, Action<User, Exception> callback, bool fullProfile = false, bool forceRefresh = false)
        {
            // forceRefresh skips both cache levels, but the fetched answer still replaces what was
            // cached.
            User cached = forceRefresh ? null : this.FindCachedUser(key);
            if (cached != null)
            {
                // The caller may be waiting for the answer on its own thread.
                Task.Run(() => callback(cached, null));
                return;
            }

            this.apiModel.GetUserInfo(
                key,
                (response, e) =>
                {
                    // All four checks must hold; a valid response without UserDetails counts as a
                    // failure, and nothing is cached.
                    if (e == null && response != null && response.IsValid && response.UserDetails != null)
                    {
                        callback(this.AddUser(key, response.UserDetails, true), null);
                    }
                    else
                    {
                        // On failure the callback always gets an exception: the service's own,
                        // else one carrying the response's message, or "no user" when no response
                        // came at all.
                        callback(null, e ?? new InvalidOperationException(response != null ? response.Message : "no user"));
                    }
                });
        }

        /// <summary>
        /// Returns null when the key is in neither level, or when the stored file cannot be parsed.
        /// A parse failure is logged and the file is left in place.
        /// </summary>
        private User FindCachedUser(long key)
        {
            lock (this.guardObject)
            {
                User user;
                if (this.users.TryGetValue(key, out user))
                {
                    return user;
                }
            }

            using (Stream stored = this.localStorage.ReadFile(UserFolderName, key.ToString()))
            {
                if (stored == null)
                {
                    return null;
                }

                try
                {
                    User user = new JsonConverter<User>().Convert(stored);
                    // Refills memory only; writing the file back is skipped, since the data came
                    // from it.
                    this.AddUser(key, user, false);
                    return user;
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Failed to read stored user {0}: {1}", key, ex.Message));
                    return null;
                }
            }
        }
    }
}
