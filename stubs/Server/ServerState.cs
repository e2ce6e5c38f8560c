// Stand-in for the app's API server: the in-memory state every answer is computed from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrazo.Server
{
    public class UserRecord
    {
        public long Pk { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// 1 male, 2 female, 3 unspecified.
        /// </summary>
        public int Gender { get; set; }
        public bool IsPrivate { get; set; }
        public string ProfilePicUrl { get; set; }
        public bool UsertagReviewEnabled { get; set; }
    }

    public class ServerState
    {
        private readonly Dictionary<long, UserRecord> users = new Dictionary<long, UserRecord>();
        private readonly HashSet<long> sessions = new HashSet<long>();

        // (follower, followed)
        private readonly HashSet<Tuple<long, long>> follows = new HashSet<Tuple<long, long>>();

        public ServerState()
        {
            AddUser(new UserRecord { Pk = 1001, Username = "alice", Password = "alice123", FullName = "Alice Example", FirstName = "Alice", Email = "alice@example.com", Gender = 2, ProfilePicUrl = "" });
            AddUser(new UserRecord { Pk = 1002, Username = "bob", Password = "bob12345", FullName = "Bob Example", FirstName = "Bob", Email = "bob@example.com", Gender = 1, ProfilePicUrl = "" });
            AddUser(new UserRecord { Pk = 1003, Username = "carol", Password = "carol123", FullName = "Carol Example", FirstName = "Carol", Email = "carol@example.com", Gender = 3, ProfilePicUrl = "" });
            Follow(1001, 1002);
            Follow(1002, 1001);
            Follow(1003, 1001);
        }

        public object Lock { get; } = new object();

        public void AddUser(UserRecord user)
        {
            lock (Lock)
            {
                users[user.Pk] = user;
            }
        }

        public UserRecord FindUser(long pk)
        {
            lock (Lock)
            {
                UserRecord user;
                return users.TryGetValue(pk, out user) ? user : null;
            }
        }

        public UserRecord FindUserByName(string username)
        {
            lock (Lock)
            {
                return users.Values.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void StartSession(long pk)
        {
            lock (Lock)
            {
                sessions.Add(pk);
            }
        }

        public void EndSession(long pk)
        {
            lock (Lock)
            {
                sessions.Remove(pk);
            }
        }

        public bool HasSession(long pk)
        {
            lock (Lock)
            {
                return sessions.Contains(pk);
            }
        }

        public void Follow(long follower, long followed)
        {
            lock (Lock)
            {
                follows.Add(Tuple.Create(follower, followed));
            }
        }

        public int FollowerCount(long pk)
        {
            lock (Lock)
            {
                return follows.Count(f => f.Item2 == pk);
            }
        }

        public int FollowingCount(long pk)
        {
            lock (Lock)
            {
                return follows.Count(f => f.Item1 == pk);
            }
        }
    }
}
