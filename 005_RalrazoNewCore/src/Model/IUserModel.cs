/*
 * A user cache keyed by user id. It adds users, updates a cached privacy flag, clears everything,
 * and finds a user through a callback with optional full-profile and refresh flags.
 */
using System;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore.Model
{
    public interface IUserModel
    {
        User AddUser(long key, User newItem, bool storeItem = true);
        void UpdateUsersCachedPrivacySetting(long key, bool isPrivate, bool andUpdateStore = true);
        void ClearAll();
        void FindUser(long key, Action<User, Exception> callback, bool fullProfile = false, bool forceRefresh = false);
    }
}
