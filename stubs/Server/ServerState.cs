// Stand-in for the app's API server: the in-memory state every answer is computed from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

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
        public string PhoneNumber { get; set; }
        public string Biography { get; set; }
        public string ExternalUrl { get; set; }
        public bool IsPrivate { get; set; }
        public string ProfilePicUrl { get; set; }

        /// <summary>
        /// Grows with every change of the served profile picture, so its URL changes too.
        /// </summary>
        public int ProfilePicVersion { get; set; }
        public bool UsertagReviewEnabled { get; set; }
    }

    /// <summary>
    /// A photo. Id is "pk_ownerPk"; pk grows with every new photo, so ids of equal length sort by age.
    /// </summary>
    public class MediaRecord
    {
        public string Id { get; set; }
        public long Pk { get; set; }
        public long OwnerPk { get; set; }
        public string CaptionText { get; set; }
        public long CaptionPk { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        public long TakenAt { get; set; }
        public int FilterType { get; set; }

        /// <summary>
        /// The place the photo was taken at, or null.
        /// </summary>
        public LocationRecord Location { get; set; }

        /// <summary>
        /// The geotag: where the photo is on its owner's photo map; null when it is not on the map.
        /// </summary>
        public double? Lat { get; set; }
        public double? Lng { get; set; }

        /// <summary>
        /// The short code of the photo's permalink.
        /// </summary>
        public string Code
        {
            get { return "p" + Pk; }
        }

        /// <summary>
        /// Widths of the versions the photo is served in (the images are square).
        /// </summary>
        public List<int> Widths { get; } = new List<int>();

        /// <summary>
        /// The JPEG files made so far, by width. Guarded by the state's lock.
        /// </summary>
        public Dictionary<int, byte[]> Images { get; } = new Dictionary<int, byte[]>();

        /// <summary>
        /// Draws the version of a width not in Images yet (the seeded photos are drawn when first
        /// asked for, so a new server starts at once).
        /// </summary>
        public Func<int, byte[]> Draw { get; set; }
    }

    public class CommentRecord
    {
        public long Pk { get; set; }
        public string MediaId { get; set; }
        public long UserPk { get; set; }
        public string Text { get; set; }
        public long CreatedAt { get; set; }
    }

    /// <summary>
    /// A user tagged in a photo at (X, Y), fractions of the width and height from the top left. The tag
    /// shows on the photo; it is in the user's photos of them unless Hidden, and, while the user reviews
    /// tags (UsertagReviewEnabled), only once Approved. A tag made while the user does not review tags
    /// is approved at once.
    /// </summary>
    public class UserTagRecord
    {
        public string MediaId { get; set; }
        public long UserPk { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool Approved { get; set; }
        public bool Hidden { get; set; }
    }

    /// <summary>
    /// A place photos are taken at. ExternalSource "foursquare" with ExternalId the venue id the venue
    /// search answers, or "user-(pk)" for a place a user named.
    /// </summary>
    public class LocationRecord
    {
        public long Pk { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string ExternalSource { get; set; }
        public string ExternalId { get; set; }
    }

    /// <summary>
    /// A request of the user to take photos off their photo map; done as soon as it is made.
    /// MediaIds are the photos whose geotag it removed.
    /// </summary>
    public class GeoTicketRecord
    {
        public string Ticket { get; set; }
        public long UserPk { get; set; }
        public List<string> MediaIds { get; set; }
    }

    /// <summary>
    /// A report of a photo (CommentPk 0) or of one of its comments, sent from the report form.
    /// </summary>
    public class ReportRecord
    {
        public long ReporterPk { get; set; }
        public string MediaId { get; set; }
        public long CommentPk { get; set; }
        public string Reason { get; set; }
        public long Time { get; set; }
    }

    public enum EventKind
    {
        Follow,
        Like,
        Comment,
        UserTag,

        /// <summary>
        /// News that is not kept in the log: the target's follow requests are read from the requests.
        /// </summary>
        FollowRequest,
    }

    /// <summary>
    /// One entry of the activity log the news pages are built from. TargetPk is the followed user,
    /// the owner of the liked/commented photo or the user tagged in it (then ActorPk is its owner).
    /// </summary>
    public class EventRecord
    {
        public EventKind Kind { get; set; }
        public long ActorPk { get; set; }
        public long TargetPk { get; set; }
        public string MediaId { get; set; }
        public string Text { get; set; }
        public long Time { get; set; }

        /// <summary>
        /// Place in the order the server recorded its events (1, 2, ...).
        /// </summary>
        public long Seq { get; set; }
    }

    /// <summary>
    /// A password-reset e-mail the server "sent": kept instead of mailed, so the Host and the tests can
    /// read the link the user would open.
    /// </summary>
    public class ResetEmailRecord
    {
        public long UserPk { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string Link { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        public long SentAt { get; set; }
    }

    public class ServerState
    {
        /// <summary>
        /// Widths of the square versions every photo is served in.
        /// </summary>
        public static readonly int[] ImageWidths = { 640, 320, 150 };

        private readonly Dictionary<long, UserRecord> users = new Dictionary<long, UserRecord>();

        // (follower, followed)
        private readonly HashSet<Tuple<long, long>> follows = new HashSet<Tuple<long, long>>();

        // (requester, private user asked)
        private readonly HashSet<Tuple<long, long>> followRequests = new HashSet<Tuple<long, long>>();

        // (blocker, blocked)
        private readonly HashSet<Tuple<long, long>> blocks = new HashSet<Tuple<long, long>>();

        private readonly List<MediaRecord> media = new List<MediaRecord>();

        // (user pk, media id)
        private readonly HashSet<Tuple<long, string>> likes = new HashSet<Tuple<long, string>>();

        // (user pk, media id) -> where the like was made ("dtap": a double tap), for likes that said
        private readonly Dictionary<Tuple<long, string>, string> likeSources = new Dictionary<Tuple<long, string>, string>();
        private readonly List<CommentRecord> comments = new List<CommentRecord>();
        private readonly List<UserTagRecord> userTags = new List<UserTagRecord>();
        private readonly List<EventRecord> events = new List<EventRecord>();
        private readonly List<ReportRecord> reports = new List<ReportRecord>();
        private readonly List<LocationRecord> locations = new List<LocationRecord>();
        private readonly Dictionary<string, GeoTicketRecord> geoTickets = new Dictionary<string, GeoTicketRecord>();

        // user pk -> (device type, device token) pairs registered for push
        private readonly Dictionary<long, List<Tuple<string, string>>> pushDevices = new Dictionary<long, List<Tuple<string, string>>>();

        // user pk -> push preference key -> value
        private readonly Dictionary<long, Dictionary<string, string>> pushPreferences = new Dictionary<long, Dictionary<string, string>>();

        // user pk -> Seq of the last event the user's previous news inbox read saw
        private readonly Dictionary<long, long> newsSeen = new Dictionary<long, long>();
        private readonly Dictionary<long, byte[]> avatars = new Dictionary<long, byte[]>();

        // password reset token -> user pk
        private readonly Dictionary<string, long> resetTokens = new Dictionary<string, long>();
        private readonly List<ResetEmailRecord> resetEmails = new List<ResetEmailRecord>();

        // user pk -> the code the checkpoint page asks for, while the user is held at a checkpoint
        private readonly Dictionary<long, string> checkpoints = new Dictionary<long, string>();

        private long nextEventSeq = 1;
        private long nextMediaPk = 1000000001;
        private long nextCommentPk = 2000000001;
        private long nextLocationPk = 3001;

        public ServerState()
        {
            long now = Now();
            const long hour = 3600;
            const long day = 24 * hour;

            AddUser(new UserRecord { Pk = 1001, Username = "alice", Password = "alice123", FullName = "Alice Example", FirstName = "Alice", Email = "alice@example.com", Gender = 2, ProfilePicUrl = "" });
            AddUser(new UserRecord { Pk = 1002, Username = "bob", Password = "bob12345", FullName = "Bob Example", FirstName = "Bob", Email = "bob@example.com", Gender = 1, ProfilePicUrl = "" });
            AddUser(new UserRecord { Pk = 1003, Username = "carol", Password = "carol123", FullName = "Carol Example", FirstName = "Carol", Email = "carol@example.com", Gender = 3, ProfilePicUrl = "" });
            Follow(1001, 1002, now - 9 * day);
            Follow(1002, 1001, now - 8 * day);
            Follow(1003, 1001, now - 6 * day);

            // Photos, oldest first so the pks grow with time.
            MediaRecord carol1 = AddMedia(1003, "Harbour at dawn", now - 7 * day);
            MediaRecord alice1 = AddMedia(1001, "First roll of the summer", now - 5 * day);
            MediaRecord bob1 = AddMedia(1002, "Bike ride #weekend", now - 4 * day);
            MediaRecord carol2 = AddMedia(1003, "Market colours", now - 3 * day);
            MediaRecord alice2 = AddMedia(1001, "Lunch in the park", now - 2 * day);
            MediaRecord bob2 = AddMedia(1002, "Old bridge", now - 30 * hour);
            MediaRecord carol3 = AddMedia(1003, "Night lights", now - 20 * hour);
            MediaRecord bob3 = AddMedia(1002, "Coffee and a good book", now - 10 * hour);
            MediaRecord alice3 = AddMedia(1001, "Sunset from the roof #sky", now - 3 * hour);

            Like(1002, alice1.Id, now - 4 * day);
            Like(1003, alice1.Id, now - 4 * day + hour);
            Like(1001, bob1.Id, now - 3 * day);
            Like(1002, carol2.Id, now - 2 * day);
            Like(1002, carol3.Id, now - 19 * hour);
            Like(1002, carol1.Id, now - 19 * hour + 60);
            Like(1001, bob2.Id, now - 20 * hour);
            Like(1002, alice3.Id, now - 2 * hour);
            Like(1003, alice3.Id, now - 90 * 60);
            AddComment(alice2.Id, 1002, "Looks delicious!", now - 40 * hour);
            AddComment(carol3.Id, 1002, "Great shot @carol", now - 18 * hour);
            AddComment(alice3.Id, 1003, "Wow, what colours @alice", now - 60 * 60);
            AddComment(alice3.Id, 1001, "Thanks!", now - 30 * 60);
            AddComment(bob3.Id, 1003, "@alice you would like this one", now - 8 * hour);
            AddUserTag(bob1.Id, 1001, 0.4, 0.6, now - 4 * day);
            AddUserTag(carol2.Id, 1002, 0.5, 0.45, now - 3 * day);

            // Places: four in one city (close to the phone's default position) and one far away, so
            // alice's photo map has two clusters.
            LocationRecord harbour = AddLocation(new LocationRecord { Name = "Harbour Steps", Address = "1 Harbour Way", Lat = 47.6076, Lng = -122.3405, ExternalSource = "foursquare", ExternalId = "venue1" });
            LocationRecord market = AddLocation(new LocationRecord { Name = "Market Hall", Address = "85 Market Street", Lat = 47.6094, Lng = -122.3417, ExternalSource = "foursquare", ExternalId = "venue2" });
            LocationRecord park = AddLocation(new LocationRecord { Name = "City Park", Address = "400 Park Avenue", Lat = 47.6150, Lng = -122.3200, ExternalSource = "foursquare", ExternalId = "venue3" });
            LocationRecord bridge = AddLocation(new LocationRecord { Name = "Old Bridge", Address = "Bridge Road", Lat = 47.6475, Lng = -122.3497, ExternalSource = "foursquare", ExternalId = "venue4" });
            LocationRecord square = AddLocation(new LocationRecord { Name = "Riverside Square", Address = "2 River Quay", Lat = 38.7077, Lng = -9.1365, ExternalSource = "foursquare", ExternalId = "venue5" });
            SetGeotag(carol1.Id, harbour, harbour.Lat, harbour.Lng);
            SetGeotag(carol2.Id, market, market.Lat, market.Lng);
            SetGeotag(alice1.Id, square, square.Lat, square.Lng);
            SetGeotag(alice2.Id, park, park.Lat, park.Lng);
            SetGeotag(alice3.Id, null, 47.6101, -122.3421);
            SetGeotag(bob1.Id, null, 47.6205, -122.3493);
            SetGeotag(bob2.Id, bridge, bridge.Lat, bridge.Lng);
        }

        public object Lock { get; } = new object();

        private readonly List<string> failures = new List<string>();

        /// <summary>
        /// The next request whose path and query start with this is refused, once (a busy server).
        /// </summary>
        public void FailNext(string pathAndQuery)
        {
            lock (Lock)
            {
                failures.Add(pathAndQuery);
            }
        }

        public bool TakeFailure(string pathAndQuery)
        {
            lock (Lock)
            {
                return failures.Remove(failures.FirstOrDefault(pathAndQuery.StartsWith) ?? "\0");
            }
        }

        /// <summary>
        /// Sets the pk the next added photo gets (pks then grow from it).
        /// </summary>
        public long NextMediaPk
        {
            set { lock (Lock) { nextMediaPk = value; } }
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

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

        public UserRecord FindUserByEmail(string email)
        {
            email = (email ?? "").Trim();
            lock (Lock)
            {
                if (email.Length == 0)
                {
                    return null;
                }

                return users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Adds a new user with the next free pk, unless the username is taken (then null).
        /// </summary>
        public UserRecord CreateUser(string username, string password, string email, string fullName)
        {
            lock (Lock)
            {
                if (FindUserByName(username) != null)
                {
                    return null;
                }

                string name = (fullName ?? "").Trim();
                UserRecord user = new UserRecord
                {
                    Pk = users.Count == 0 ? 1001 : users.Keys.Max() + 1,
                    Username = username,
                    Password = password,
                    Email = (email ?? "").Trim(),
                    FullName = name,
                    FirstName = name.Split(' ')[0],
                    Gender = 3,
                    ProfilePicUrl = "",
                };
                users[user.Pk] = user;
                return user;
            }
        }

        public void SetPassword(long pk, string password)
        {
            lock (Lock)
            {
                UserRecord user;
                if (users.TryGetValue(pk, out user))
                {
                    user.Password = password;
                }
            }
        }

        /// <summary>
        /// Keeps the picture the user sent as their profile picture (served at /profiles/pk.jpg?v=version).
        /// </summary>
        public void SetProfilePicture(long pk, byte[] jpeg)
        {
            lock (Lock)
            {
                avatars[pk] = jpeg;
                UserRecord user;
                if (users.TryGetValue(pk, out user))
                {
                    user.ProfilePicVersion++;
                }
            }
        }

        /// <summary>
        /// Drops the user's own picture: the generated one is served again, under a new URL.
        /// </summary>
        public void RemoveProfilePicture(long pk)
        {
            lock (Lock)
            {
                avatars.Remove(pk);
                UserRecord user;
                if (users.TryGetValue(pk, out user))
                {
                    user.ProfilePicVersion++;
                }
            }
        }

        /// <summary>
        /// Makes the account private or public; going public lets everyone who asked follow it.
        /// </summary>
        public void SetPrivate(long pk, bool isPrivate)
        {
            lock (Lock)
            {
                UserRecord user;
                if (!users.TryGetValue(pk, out user))
                {
                    return;
                }

                user.IsPrivate = isPrivate;
                if (!isPrivate)
                {
                    foreach (Tuple<long, long> request in followRequests.Where(r => r.Item2 == pk).ToList())
                    {
                        Follow(request.Item1, pk);
                    }
                }
            }
        }

        public void SetUsertagReview(long pk, bool enabled)
        {
            lock (Lock)
            {
                UserRecord user;
                if (users.TryGetValue(pk, out user))
                {
                    user.UsertagReviewEnabled = enabled;
                }
            }
        }

        /// <summary>
        /// Makes a new reset token for the user and records the e-mail with the link the app opens:
        /// ralrazo://reset_password?u=(pk in base 36)&t=(token).
        /// </summary>
        public ResetEmailRecord SendPasswordReset(long pk)
        {
            lock (Lock)
            {
                UserRecord user;
                if (!users.TryGetValue(pk, out user))
                {
                    return null;
                }

                string token = RandomText(24);
                resetTokens[token] = pk;
                ResetEmailRecord email = new ResetEmailRecord
                {
                    UserPk = pk,
                    Email = user.Email,
                    Token = token,
                    Link = "ralrazo://reset_password?u=" + ToBase36(pk) + "&t=" + token,
                    SentAt = Now(),
                };
                resetEmails.Add(email);
                return email;
            }
        }

        /// <summary>
        /// The link of the last reset e-mail sent to the user, or null if none was.
        /// </summary>
        public string LastResetLink(string username)
        {
            lock (Lock)
            {
                UserRecord user = FindUserByName(username);
                if (user == null)
                {
                    return null;
                }

                ResetEmailRecord email = resetEmails.LastOrDefault(e => e.UserPk == user.Pk);
                return email == null ? null : email.Link;
            }
        }

        /// <summary>
        /// The reset e-mails sent so far, oldest first.
        /// </summary>
        public List<ResetEmailRecord> ResetEmails()
        {
            lock (Lock)
            {
                return resetEmails.ToList();
            }
        }

        public bool IsResetTokenFor(string token, long pk)
        {
            lock (Lock)
            {
                long owner;
                return !string.IsNullOrEmpty(token) && resetTokens.TryGetValue(token, out owner) && owner == pk;
            }
        }

        /// <summary>
        /// Sets the password of the token's user and drops all of that user's reset tokens.
        /// False when the token is not the user's.
        /// </summary>
        public bool ResetPassword(string token, long pk, string password)
        {
            lock (Lock)
            {
                if (!IsResetTokenFor(token, pk))
                {
                    return false;
                }

                foreach (string used in resetTokens.Where(t => t.Value == pk).Select(t => t.Key).ToList())
                {
                    resetTokens.Remove(used);
                }

                SetPassword(pk, password);
                return true;
            }
        }

        /// <summary>
        /// Holds the user at a checkpoint: their signed-in API calls answer checkpoint_required until
        /// they type the code the checkpoint page shows. False if there is no such user.
        /// </summary>
        public bool MarkCheckpoint(string username)
        {
            lock (Lock)
            {
                UserRecord user = FindUserByName(username);
                if (user == null)
                {
                    return false;
                }

                if (!checkpoints.ContainsKey(user.Pk))
                {
                    checkpoints[user.Pk] = RandomText(6, "0123456789");
                }

                return true;
            }
        }

        public bool IsAtCheckpoint(long pk)
        {
            lock (Lock)
            {
                return checkpoints.ContainsKey(pk);
            }
        }

        /// <summary>
        /// The code the checkpoint page asks the user for, or null when the user is not held.
        /// </summary>
        public string CheckpointCode(long pk)
        {
            lock (Lock)
            {
                string code;
                return checkpoints.TryGetValue(pk, out code) ? code : null;
            }
        }

        /// <summary>
        /// Lets the user through when the answer is their code (or they are not held). False on a
        /// wrong answer.
        /// </summary>
        public bool PassCheckpoint(long pk, string answer)
        {
            lock (Lock)
            {
                string code;
                if (!checkpoints.TryGetValue(pk, out code))
                {
                    return true;
                }

                if ((answer ?? "").Trim() != code)
                {
                    return false;
                }

                checkpoints.Remove(pk);
                return true;
            }
        }

        /// <summary>
        /// Lowercase base 36, digits then letters, as the app's reset page reads the user id: 71 is "1z".
        /// </summary>
        public static string ToBase36(long value)
        {
            const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
            if (value <= 0)
            {
                return "0";
            }

            string text = "";
            while (value > 0)
            {
                text = digits[(int)(value % 36)] + text;
                value /= 36;
            }

            return text;
        }

        private static string RandomText(int length, string alphabet = "0123456789abcdefghijklmnopqrstuvwxyz")
        {
            char[] text = new char[length];
            for (int i = 0; i < length; i++)
            {
                text[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
            }

            return new string(text);
        }

        /// <summary>
        /// Users whose username or full name holds the query (any case): those whose username starts
        /// with it first, then by username.
        /// </summary>
        public List<UserRecord> SearchUsers(string query)
        {
            query = (query ?? "").Trim();
            lock (Lock)
            {
                if (query.Length == 0)
                {
                    return new List<UserRecord>();
                }

                return users.Values
                    .Where(u => (u.Username ?? "").Contains(query, StringComparison.OrdinalIgnoreCase)
                        || (u.FullName ?? "").Contains(query, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(u => !(u.Username ?? "").StartsWith(query, StringComparison.OrdinalIgnoreCase))
                    .ThenBy(u => u.Username, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }




        public void Follow(long follower, long followed)
        {
            Follow(follower, followed, Now());
        }

        public void Follow(long follower, long followed, long time)
        {
            lock (Lock)
            {
                followRequests.Remove(Tuple.Create(follower, followed));
                if (follows.Add(Tuple.Create(follower, followed)))
                {
                    AddEvent(new EventRecord { Kind = EventKind.Follow, ActorPk = follower, TargetPk = followed, Time = time });
                }
            }
        }

        /// <summary>
        /// Follows a public account, or asks a private one (until it approves or ignores the request).
        /// </summary>
        public void FollowOrRequest(long follower, long followed)
        {
            lock (Lock)
            {
                UserRecord user = FindUser(followed);
                if (user == null || follows.Contains(Tuple.Create(follower, followed)))
                {
                    return;
                }

                if (user.IsPrivate)
                {
                    if (followRequests.Add(Tuple.Create(follower, followed)))
                    {
                        AddEvent(new EventRecord { Kind = EventKind.FollowRequest, ActorPk = follower, TargetPk = followed, Time = Now() });
                    }
                }
                else
                {
                    Follow(follower, followed);
                }
            }
        }

        /// <summary>
        /// Ends the follow, or withdraws the request to follow, and drops the follow's news entry.
        /// </summary>
        public void Unfollow(long follower, long followed)
        {
            lock (Lock)
            {
                followRequests.Remove(Tuple.Create(follower, followed));
                follows.Remove(Tuple.Create(follower, followed));
                events.RemoveAll(e => e.Kind == EventKind.Follow && e.ActorPk == follower && e.TargetPk == followed);
            }
        }

        /// <summary>
        /// The private user asked lets the requester follow them. False if there was no such request.
        /// </summary>
        public bool ApproveFollowRequest(long requester, long asked)
        {
            lock (Lock)
            {
                if (!followRequests.Contains(Tuple.Create(requester, asked)))
                {
                    return false;
                }

                Follow(requester, asked);
                return true;
            }
        }

        /// <summary>
        /// Drops the request without an answer. False if there was no such request.
        /// </summary>
        public bool IgnoreFollowRequest(long requester, long asked)
        {
            lock (Lock)
            {
                return followRequests.Remove(Tuple.Create(requester, asked));
            }
        }

        /// <summary>
        /// Blocks the user: ends the follows and requests between the two, both ways.
        /// </summary>
        public void Block(long blocker, long blocked)
        {
            lock (Lock)
            {
                blocks.Add(Tuple.Create(blocker, blocked));
                Unfollow(blocker, blocked);
                Unfollow(blocked, blocker);
            }
        }

        public void Unblock(long blocker, long blocked)
        {
            lock (Lock)
            {
                blocks.Remove(Tuple.Create(blocker, blocked));
            }
        }

        public bool IsFollowing(long follower, long followed)
        {
            lock (Lock)
            {
                return follows.Contains(Tuple.Create(follower, followed));
            }
        }

        public bool HasRequestedFollow(long requester, long asked)
        {
            lock (Lock)
            {
                return followRequests.Contains(Tuple.Create(requester, asked));
            }
        }

        /// <summary>
        /// Users who asked to follow the private user pk and are waiting for an answer.
        /// </summary>
        public List<UserRecord> FollowRequestsTo(long pk)
        {
            lock (Lock)
            {
                return followRequests.Where(r => r.Item2 == pk).Select(r => FindUser(r.Item1)).Where(u => u != null).ToList();
            }
        }

        public bool IsBlocking(long blocker, long blocked)
        {
            lock (Lock)
            {
                return blocks.Contains(Tuple.Create(blocker, blocked));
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

        /// <summary>
        /// The users pk follows, by username.
        /// </summary>
        public List<UserRecord> Following(long pk)
        {
            lock (Lock)
            {
                return follows.Where(f => f.Item1 == pk).Select(f => FindUser(f.Item2)).Where(u => u != null)
                    .OrderBy(u => u.Username, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>
        /// The users who follow pk, by username.
        /// </summary>
        public List<UserRecord> Followers(long pk)
        {
            lock (Lock)
            {
                return follows.Where(f => f.Item2 == pk).Select(f => FindUser(f.Item1)).Where(u => u != null)
                    .OrderBy(u => u.Username, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        /// <summary>
        /// Whether viewer (0 when signed out) may see owner's photos and follow lists: the account is
        /// public, or it is the viewer's own, or the viewer follows it.
        /// </summary>
        public bool CanSee(long viewer, UserRecord owner)
        {
            lock (Lock)
            {
                return !owner.IsPrivate || viewer == owner.Pk || follows.Contains(Tuple.Create(viewer, owner.Pk));
            }
        }

        /// <summary>
        /// Adds a photo by ownerPk taken at takenAt (unix seconds), with drawn image files.
        /// </summary>
        public MediaRecord AddMedia(long ownerPk, string captionText, long takenAt)
        {
            MediaRecord record;
            lock (Lock)
            {
                long pk = nextMediaPk++;
                record = new MediaRecord
                {
                    Id = pk + "_" + ownerPk,
                    Pk = pk,
                    OwnerPk = ownerPk,
                    CaptionText = captionText,
                    CaptionPk = string.IsNullOrEmpty(captionText) ? 0 : nextCommentPk++,
                    TakenAt = takenAt,
                };
            }

            record.Widths.AddRange(ImageWidths);
            record.Draw = width => Images.Photo(record.Pk, width);
            lock (Lock)
            {
                media.Add(record);
            }

            return record;
        }

        /// <summary>
        /// The photo with this id ("pk_owner"), or with this pk alone.
        /// </summary>
        public MediaRecord FindMedia(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            lock (Lock)
            {
                return media.FirstOrDefault(m => m.Id == id || m.Pk.ToString() == id);
            }
        }

        /// <summary>
        /// The JPEG file of the photo's version of this width, drawn on first use; null if the
        /// photo has no such version.
        /// </summary>
        public byte[] MediaImage(MediaRecord record, int width)
        {
            lock (Lock)
            {
                byte[] jpeg;
                if (record.Images.TryGetValue(width, out jpeg))
                {
                    return jpeg;
                }

                if (!record.Widths.Contains(width) || record.Draw == null)
                {
                    return null;
                }
            }

            // Drawn outside the lock; two first requests at once may both draw, the same bytes.
            byte[] drawn = record.Draw(width);
            lock (Lock)
            {
                record.Images[width] = drawn;
                return drawn;
            }
        }

        public int MediaCount(long ownerPk)
        {
            lock (Lock)
            {
                return media.Count(m => m.OwnerPk == ownerPk);
            }
        }

        /// <summary>
        /// Photos whose owner is one of ownerPks (all photos when null), newest first.
        /// </summary>
        public List<MediaRecord> MediaBy(ICollection<long> ownerPks)
        {
            lock (Lock)
            {
                return media.Where(m => ownerPks == null || ownerPks.Contains(m.OwnerPk)).OrderByDescending(m => m.Pk).ToList();
            }
        }

        /// <summary>
        /// The signed-in user's home feed: their photos and those of the users they follow, newest first.
        /// </summary>
        public List<MediaRecord> Timeline(long pk)
        {
            lock (Lock)
            {
                HashSet<long> owners = new HashSet<long>(follows.Where(f => f.Item1 == pk).Select(f => f.Item2));
                owners.Add(pk);
                return MediaBy(owners);
            }
        }

        /// <summary>
        /// The photos the user liked, the newest like first.
        /// </summary>
        public List<MediaRecord> LikedMedia(long pk)
        {
            lock (Lock)
            {
                Dictionary<string, long> likedAt = new Dictionary<string, long>();
                foreach (EventRecord e in events.Where(e => e.Kind == EventKind.Like && e.ActorPk == pk))
                {
                    likedAt[e.MediaId] = e.Time;
                }

                return media.Where(m => likes.Contains(Tuple.Create(pk, m.Id)))
                    .OrderByDescending(m => likedAt.ContainsKey(m.Id) ? likedAt[m.Id] : 0)
                    .ThenByDescending(m => m.Pk).ToList();
            }
        }

        /// <summary>
        /// Adds the place with the next free pk.
        /// </summary>
        public LocationRecord AddLocation(LocationRecord location)
        {
            lock (Lock)
            {
                location.Pk = nextLocationPk++;
                locations.Add(location);
                return location;
            }
        }

        public LocationRecord FindLocation(long pk)
        {
            lock (Lock)
            {
                return locations.FirstOrDefault(l => l.Pk == pk);
            }
        }

        public List<LocationRecord> Locations()
        {
            lock (Lock)
            {
                return locations.ToList();
            }
        }

        /// <summary>
        /// Puts the photo at the place (or none) and on its owner's photo map at (lat, lng).
        /// False if there is no such photo.
        /// </summary>
        public bool SetGeotag(string mediaId, LocationRecord location, double lat, double lng)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                if (record == null)
                {
                    return false;
                }

                record.Location = location;
                record.Lat = lat;
                record.Lng = lng;
                return true;
            }
        }

        /// <summary>
        /// The photos taken at the place, newest first.
        /// </summary>
        public List<MediaRecord> MediaAt(long locationPk)
        {
            lock (Lock)
            {
                return media.Where(m => m.Location != null && m.Location.Pk == locationPk).OrderByDescending(m => m.Pk).ToList();
            }
        }

        /// <summary>
        /// The user's photos on their photo map, newest first.
        /// </summary>
        public List<MediaRecord> GeoMedia(long ownerPk)
        {
            lock (Lock)
            {
                return media.Where(m => m.OwnerPk == ownerPk && m.Lat.HasValue).OrderByDescending(m => m.Pk).ToList();
            }
        }

        public int GeoMediaCount(long ownerPk)
        {
            return GeoMedia(ownerPk).Count;
        }

        /// <summary>
        /// Takes those of the photos that are the user's own off their photo map (geotag and place),
        /// at once, and records the ticket that tells it.
        /// </summary>
        public GeoTicketRecord RemoveGeotags(long userPk, IEnumerable<string> mediaIds)
        {
            lock (Lock)
            {
                GeoTicketRecord ticket = new GeoTicketRecord { Ticket = RandomText(16), UserPk = userPk, MediaIds = new List<string>() };
                foreach (string id in mediaIds)
                {
                    MediaRecord record = FindMedia(id.Trim());
                    if (record != null && record.OwnerPk == userPk && record.Lat.HasValue)
                    {
                        record.Location = null;
                        record.Lat = null;
                        record.Lng = null;
                        ticket.MediaIds.Add(record.Id);
                    }
                }

                geoTickets[ticket.Ticket] = ticket;
                return ticket;
            }
        }

        public GeoTicketRecord FindGeoTicket(string ticket)
        {
            lock (Lock)
            {
                GeoTicketRecord record;
                return ticket != null && geoTickets.TryGetValue(ticket, out record) ? record : null;
            }
        }

        /// <summary>
        /// The hashtags (#word, lowercase, each once) of the photo's caption and comments.
        /// </summary>
        public HashSet<string> Hashtags(MediaRecord record)
        {
            HashSet<string> tags = new HashSet<string>();
            foreach (string text in new[] { record.CaptionText }.Concat(Comments(record.Id).Select(c => c.Text)))
            {
                foreach (Match match in Regex.Matches(text ?? "", @"#(\w+)"))
                {
                    tags.Add(match.Groups[1].Value.ToLowerInvariant());
                }
            }

            return tags;
        }

        /// <summary>
        /// Tags the user in the photo at (x, y), or moves their tag there. Null if there is no such
        /// photo or user.
        /// </summary>
        public UserTagRecord AddUserTag(string mediaId, long userPk, double x, double y)
        {
            return AddUserTag(mediaId, userPk, x, y, Now());
        }

        /// <summary>
        /// Tags the user on the photo (or moves their tag); a new tag is news for the user.
        /// </summary>
        public UserTagRecord AddUserTag(string mediaId, long userPk, double x, double y, long time)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                UserRecord user = FindUser(userPk);
                if (record == null || user == null)
                {
                    return null;
                }

                UserTagRecord tag = userTags.FirstOrDefault(t => t.MediaId == record.Id && t.UserPk == userPk);
                if (tag == null)
                {
                    tag = new UserTagRecord { MediaId = record.Id, UserPk = userPk, Approved = !user.UsertagReviewEnabled };
                    userTags.Add(tag);
                    AddEvent(new EventRecord { Kind = EventKind.UserTag, ActorPk = record.OwnerPk, TargetPk = userPk, MediaId = record.Id, Time = time });
                }

                tag.X = x;
                tag.Y = y;
                return tag;
            }
        }

        /// <summary>
        /// The tags on the photo, in the order they were made.
        /// </summary>
        public List<UserTagRecord> UserTags(string mediaId)
        {
            lock (Lock)
            {
                return userTags.Where(t => t.MediaId == mediaId).ToList();
            }
        }

        public UserTagRecord FindUserTag(string mediaId, long userPk)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                return record == null ? null : userTags.FirstOrDefault(t => t.MediaId == record.Id && t.UserPk == userPk);
            }
        }

        private bool InPhotosOf(UserTagRecord tag)
        {
            UserRecord user = FindUser(tag.UserPk);
            return user != null && !tag.Hidden && (tag.Approved || !user.UsertagReviewEnabled);
        }

        /// <summary>
        /// Whether the photo is in the user's photos of them (the feed item's photo_of_you).
        /// </summary>
        public bool IsPhotoOf(long userPk, string mediaId)
        {
            lock (Lock)
            {
                return userTags.Any(t => t.MediaId == mediaId && t.UserPk == userPk && InPhotosOf(t));
            }
        }

        /// <summary>
        /// The photos of the user: those they are tagged in and have not hidden (approved ones only
        /// while they review tags), newest first.
        /// </summary>
        public List<MediaRecord> PhotosOf(long userPk)
        {
            lock (Lock)
            {
                HashSet<string> ids = new HashSet<string>(userTags.Where(t => t.UserPk == userPk && InPhotosOf(t)).Select(t => t.MediaId));
                return media.Where(m => ids.Contains(m.Id)).OrderByDescending(m => m.Pk).ToList();
            }
        }

        public int UsertagCount(long userPk)
        {
            return PhotosOf(userPk).Count;
        }

        /// <summary>
        /// The user's answer to their tag on the photo: approve puts it in their photos of them,
        /// otherwise it is hidden from there (it stays on the photo). False if they are not tagged.
        /// </summary>
        public bool ReviewUserTag(long userPk, string mediaId, bool approve)
        {
            lock (Lock)
            {
                UserTagRecord tag = FindUserTag(mediaId, userPk);
                if (tag == null)
                {
                    return false;
                }

                tag.Approved = approve;
                tag.Hidden = !approve;
                return true;
            }
        }

        /// <summary>
        /// Takes the user's tag off the photo. False if they are not tagged.
        /// </summary>
        public bool RemoveUserTag(long userPk, string mediaId)
        {
            lock (Lock)
            {
                UserTagRecord tag = FindUserTag(mediaId, userPk);
                events.RemoveAll(e => e.Kind == EventKind.UserTag && e.TargetPk == userPk && e.MediaId == mediaId);
                return tag != null && userTags.Remove(tag);
            }
        }

        public bool Like(long userPk, string mediaId)
        {
            return Like(userPk, mediaId, Now());
        }

        public bool Like(long userPk, string mediaId, long time)
        {
            return Like(userPk, mediaId, time, null);
        }

        /// <summary>
        /// Records the like, with the source the app named (null when none). False if there is no such photo.
        /// </summary>
        public bool Like(long userPk, string mediaId, long time, string source)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                if (record == null)
                {
                    return false;
                }

                Tuple<long, string> like = Tuple.Create(userPk, record.Id);
                if (likes.Add(like))
                {
                    AddEvent(new EventRecord { Kind = EventKind.Like, ActorPk = userPk, TargetPk = record.OwnerPk, MediaId = record.Id, Time = time });
                }

                likeSources.Remove(like);
                if (source != null)
                {
                    likeSources[like] = source;
                }

                return true;
            }
        }

        /// <summary>
        /// Drops the like and its news entry. False if there is no such photo.
        /// </summary>
        public bool Unlike(long userPk, string mediaId)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                if (record == null)
                {
                    return false;
                }

                Tuple<long, string> like = Tuple.Create(userPk, record.Id);
                likes.Remove(like);
                likeSources.Remove(like);
                events.RemoveAll(e => e.Kind == EventKind.Like && e.ActorPk == userPk && e.MediaId == record.Id);
                return true;
            }
        }

        /// <summary>
        /// The source the user's like of the photo was made from ("dtap" for a double tap), or null
        /// when the like named none or there is no like.
        /// </summary>
        public string LikeSource(long userPk, string mediaId)
        {
            lock (Lock)
            {
                string source;
                return likeSources.TryGetValue(Tuple.Create(userPk, mediaId), out source) ? source : null;
            }
        }

        public bool HasLiked(long userPk, string mediaId)
        {
            lock (Lock)
            {
                return likes.Contains(Tuple.Create(userPk, mediaId));
            }
        }

        public int LikeCount(string mediaId)
        {
            lock (Lock)
            {
                return likes.Count(l => l.Item2 == mediaId);
            }
        }

        /// <summary>
        /// The users who liked the photo, most recent like first.
        /// </summary>
        public List<UserRecord> Likers(string mediaId)
        {
            lock (Lock)
            {
                Dictionary<long, long> likedAt = new Dictionary<long, long>();
                foreach (EventRecord e in events.Where(e => e.Kind == EventKind.Like && e.MediaId == mediaId))
                {
                    likedAt[e.ActorPk] = e.Time;
                }

                return likes.Where(l => l.Item2 == mediaId)
                    .OrderByDescending(l => likedAt.ContainsKey(l.Item1) ? likedAt[l.Item1] : 0)
                    .Select(l => FindUser(l.Item1)).Where(u => u != null).ToList();
            }
        }

        public CommentRecord AddComment(string mediaId, long userPk, string text)
        {
            return AddComment(mediaId, userPk, text, Now());
        }

        public CommentRecord AddComment(string mediaId, long userPk, string text, long time)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                if (record == null)
                {
                    return null;
                }

                CommentRecord comment = new CommentRecord { Pk = nextCommentPk++, MediaId = record.Id, UserPk = userPk, Text = text, CreatedAt = time };
                comments.Add(comment);
                AddEvent(new EventRecord { Kind = EventKind.Comment, ActorPk = userPk, TargetPk = record.OwnerPk, MediaId = record.Id, Text = text, Time = time });
                return comment;
            }
        }

        public CommentRecord FindComment(long pk)
        {
            lock (Lock)
            {
                return comments.FirstOrDefault(c => c.Pk == pk);
            }
        }

        /// <summary>
        /// Removes the comment and its news entry. False if there is no such comment.
        /// </summary>
        public bool DeleteComment(long pk)
        {
            lock (Lock)
            {
                CommentRecord comment = FindComment(pk);
                if (comment == null)
                {
                    return false;
                }

                comments.Remove(comment);
                events.RemoveAll(e => e.Kind == EventKind.Comment && e.ActorPk == comment.UserPk && e.MediaId == comment.MediaId
                    && e.Time == comment.CreatedAt && e.Text == comment.Text);
                return true;
            }
        }

        /// <summary>
        /// Removes the photo with its likes, comments, tags and news entries. False if there is no such photo.
        /// </summary>
        public bool DeleteMedia(string mediaId)
        {
            lock (Lock)
            {
                MediaRecord record = FindMedia(mediaId);
                if (record == null)
                {
                    return false;
                }

                media.Remove(record);
                likes.RemoveWhere(l => l.Item2 == record.Id);
                foreach (Tuple<long, string> like in likeSources.Keys.Where(l => l.Item2 == record.Id).ToList())
                {
                    likeSources.Remove(like);
                }

                comments.RemoveAll(c => c.MediaId == record.Id);
                userTags.RemoveAll(t => t.MediaId == record.Id);
                events.RemoveAll(e => e.MediaId == record.Id);
                return true;
            }
        }

        /// <summary>
        /// Records a report of the photo, or of its comment commentPk (0 for the photo itself).
        /// </summary>
        public ReportRecord Report(long reporterPk, string mediaId, long commentPk, string reason)
        {
            lock (Lock)
            {
                ReportRecord report = new ReportRecord { ReporterPk = reporterPk, MediaId = mediaId, CommentPk = commentPk, Reason = reason, Time = Now() };
                reports.Add(report);
                return report;
            }
        }

        /// <summary>
        /// The reports sent so far, oldest first.
        /// </summary>
        public List<ReportRecord> Reports()
        {
            lock (Lock)
            {
                return reports.ToList();
            }
        }

        /// <summary>
        /// The photo's comments, oldest first.
        /// </summary>
        public List<CommentRecord> Comments(string mediaId)
        {
            lock (Lock)
            {
                return comments.Where(c => c.MediaId == mediaId).OrderBy(c => c.CreatedAt).ThenBy(c => c.Pk).ToList();
            }
        }

        /// <summary>
        /// Raised with each piece of news for a user as it happens (a follow request too), so the push
        /// stand-in can tell the user's phones.
        /// </summary>
        public event Action<EventRecord> NewsAdded;

        /// <summary>
        /// Keeps the entry in the log (a follow request aside) and raises NewsAdded.
        /// </summary>
        private void AddEvent(EventRecord entry)
        {
            entry.Seq = nextEventSeq++;
            if (entry.Kind != EventKind.FollowRequest)
            {
                events.Add(entry);
            }

            Action<EventRecord> handler = NewsAdded;
            if (handler != null)
            {
                handler(entry);
            }
        }

        /// <summary>
        /// The activity log, newest first.
        /// </summary>
        public List<EventRecord> Events()
        {
            lock (Lock)
            {
                return events.OrderByDescending(e => e.Time).ToList();
            }
        }

        /// <summary>
        /// The activity log, newest first, as pk's news inbox read sees it, and the Seq of the last event
        /// pk's previous read saw (0 if none): the events after it are unread.
        /// </summary>
        public List<EventRecord> ReadNews(long pk, out long seen)
        {
            lock (Lock)
            {
                newsSeen.TryGetValue(pk, out seen);
                newsSeen[pk] = nextEventSeq - 1;
                return Events();
            }
        }

        public void RegisterPushDevice(long pk, string deviceType, string deviceToken)
        {
            lock (Lock)
            {
                List<Tuple<string, string>> devices;
                if (!pushDevices.TryGetValue(pk, out devices))
                {
                    devices = new List<Tuple<string, string>>();
                    pushDevices[pk] = devices;
                }

                devices.RemoveAll(d => d.Item2 == deviceToken);
                devices.Add(Tuple.Create(deviceType, deviceToken));
            }
        }

        public List<Tuple<string, string>> PushDevices(long pk)
        {
            lock (Lock)
            {
                List<Tuple<string, string>> devices;
                return pushDevices.TryGetValue(pk, out devices) ? devices.ToList() : new List<Tuple<string, string>>();
            }
        }

        /// <summary>
        /// The user's push preference for key, or fallback when never set.
        /// </summary>
        public string PushPreference(long pk, string key, string fallback)
        {
            lock (Lock)
            {
                Dictionary<string, string> preferences;
                string value;
                if (pushPreferences.TryGetValue(pk, out preferences) && preferences.TryGetValue(key, out value))
                {
                    return value;
                }

                return fallback;
            }
        }

        public void SetPushPreference(long pk, string key, string value)
        {
            lock (Lock)
            {
                Dictionary<string, string> preferences;
                if (!pushPreferences.TryGetValue(pk, out preferences))
                {
                    preferences = new Dictionary<string, string>();
                    pushPreferences[pk] = preferences;
                }

                preferences[key] = value;
            }
        }

        /// <summary>
        /// The generated profile picture of a user with no picture of their own.
        /// </summary>
        public byte[] Avatar(long pk)
        {
            lock (Lock)
            {
                byte[] jpeg;
                if (!avatars.TryGetValue(pk, out jpeg))
                {
                    jpeg = Images.Avatar(pk, 150);
                    avatars[pk] = jpeg;
                }

                return jpeg;
            }
        }

        // the reports and checks the outside services' stand-ins received, and the app updates published
        private readonly List<BugReportRecord> bugReports = new List<BugReportRecord>();
        private readonly List<string> crashReports = new List<string>();
        private readonly List<AppUpdateRecord> appUpdates = new List<AppUpdateRecord>();
        private readonly List<UpdateCheckRecord> updateChecks = new List<UpdateCheckRecord>();

        /// <summary>
        /// Every user, by pk.
        /// </summary>
        public List<UserRecord> Users()
        {
            lock (Lock)
            {
                return users.Values.OrderBy(u => u.Pk).ToList();
            }
        }

        /// <summary>
        /// The user whose phone number has these digits (other characters aside), or null.
        /// </summary>
        public UserRecord FindUserByPhone(string phone)
        {
            string digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
            lock (Lock)
            {
                if (digits.Length == 0)
                {
                    return null;
                }

                return users.Values.FirstOrDefault(u => new string((u.PhoneNumber ?? "").Where(char.IsDigit).ToArray()) == digits);
            }
        }

        public BugReportRecord AddBugReport(Dictionary<string, string> fields)
        {
            lock (Lock)
            {
                BugReportRecord report = new BugReportRecord { Id = bugReports.Count + 1, Fields = fields, Time = Now() };
                bugReports.Add(report);
                return report;
            }
        }

        public List<BugReportRecord> BugReports()
        {
            lock (Lock)
            {
                return bugReports.ToList();
            }
        }

        public void AddCrashReport(string text)
        {
            lock (Lock)
            {
                crashReports.Add(text);
            }
        }

        public List<string> CrashReports()
        {
            lock (Lock)
            {
                return crashReports.ToList();
            }
        }

        /// <summary>
        /// Publishes a version of the app: update checks from older versions are told of it.
        /// </summary>
        public AppUpdateRecord PublishAppUpdate(string version, string message, string link)
        {
            lock (Lock)
            {
                AppUpdateRecord update = new AppUpdateRecord { Version = version, Message = message, Link = link, Time = Now() };
                appUpdates.Add(update);
                return update;
            }
        }

        /// <summary>
        /// The published version with the highest number, or null.
        /// </summary>
        public AppUpdateRecord LatestAppUpdate()
        {
            lock (Lock)
            {
                return appUpdates.OrderByDescending(u => u.ParsedVersion).FirstOrDefault();
            }
        }

        public void AddUpdateCheck(UpdateCheckRecord check)
        {
            lock (Lock)
            {
                updateChecks.Add(check);
            }
        }

        public List<UpdateCheckRecord> UpdateChecks()
        {
            lock (Lock)
            {
                return updateChecks.ToList();
            }
        }

        private NetworkState networks;

        /// <summary>
        /// The outside networks' accounts and tokens, made on first use (bob and carol then get linked
        /// Facebook accounts).
        /// </summary>
        public NetworkState Networks
        {
            get
            {
                lock (Lock)
                {
                    return networks ?? (networks = new NetworkState(this));
                }
            }
        }

        /// <summary>
        /// A new reset token for the user, with no e-mail sent (a reset through Facebook), or null if
        /// there is no such user.
        /// </summary>
        public string NewResetToken(long pk)
        {
            lock (Lock)
            {
                if (!users.ContainsKey(pk))
                {
                    return null;
                }

                string token = RandomText(24);
                resetTokens[token] = pk;
                return token;
            }
        }

        // (user pk, upload id) -> the JPEG sent, until a configure call makes it a post
        private readonly Dictionary<Tuple<long, string>, byte[]> uploads = new Dictionary<Tuple<long, string>, byte[]>();
        private readonly List<ShareRecord> shares = new List<ShareRecord>();

        /// <summary>
        /// Keeps a photo the user sent under its upload id.
        /// </summary>
        public void AddUpload(long userPk, string uploadId, byte[] jpeg)
        {
            lock (Lock)
            {
                uploads[Tuple.Create(userPk, uploadId)] = jpeg;
            }
        }

        /// <summary>
        /// The photo the user sent under this upload id, taken out of the kept ones; null if none.
        /// </summary>
        public byte[] TakeUpload(long userPk, string uploadId)
        {
            lock (Lock)
            {
                var key = Tuple.Create(userPk, uploadId);
                byte[] jpeg;
                if (uploadId == null || !uploads.TryGetValue(key, out jpeg))
                {
                    return null;
                }

                uploads.Remove(key);
                return jpeg;
            }
        }

        /// <summary>
        /// Adds a photo by ownerPk taken now, served as the JPEG they sent in every width.
        /// </summary>
        public MediaRecord AddUploadedMedia(long ownerPk, string captionText, byte[] jpeg)
        {
            MediaRecord record = AddMedia(ownerPk, captionText, Now());
            lock (Lock)
            {
                record.Draw = null;
                foreach (int width in record.Widths)
                {
                    record.Images[width] = jpeg;
                }
            }

            return record;
        }

        public void AddShare(ShareRecord share)
        {
            lock (Lock)
            {
                shares.Add(share);
            }
        }

        /// <summary>
        /// The shares of the post to other networks, oldest first.
        /// </summary>
        public List<ShareRecord> Shares(string mediaId)
        {
            lock (Lock)
            {
                return shares.Where(s => s.MediaId == mediaId).ToList();
            }
        }
    }
}
