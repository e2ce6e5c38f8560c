/*
 * Exercises the News tab, follow requests, push and the server's news pages against an in-process
 * test server. Each UI test seeds data through Server.State, signs in with a PhoneDriver, taps
 * named controls, waits, then reads the rendered screen as text lines. Items cuts one list's
 * entries out of those lines, Index finds an entry by its text, and Banner reads the unread counts
 * from the notifications control on the UI dispatcher. The HtmlParser tests skip the screen:
 * SignedInModel logs a model in, Fetch turns a callback call into a blocking one, and the parser
 * reads the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Ralrazo.Controls;
using Ralrazo.Host;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.Utilities;
using Ralrazo.Server;
using Ralrazo.Utilities;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// The News tab (what others did to the user, what the people they follow did), follow
    /// requests and push, from the app's screen; then HtmlParser on the server's own pages.
    /// </summary>
    public class NewsTests : FreshPhone
    {
        /// <summary>
        /// User keys of the seeded accounts, passed to Server.State calls that take a user key.
        /// </summary>
        private const long Alice = 1001;
        private const long Bob = 1002;
        private const long Carol = 1003;

        /// <summary>
        /// The screen text has a header line that starts with the list's name and " [", then one
        /// line per entry, each starting with "[". The result is the run of "[" lines right after
        /// the header. For example, a header, "[0] a", "[1] b" and then "Other" gives two entries.
        /// If no header matches, FindIndex returns -1, Skip(0) starts at the screen's first line,
        /// and only a run of "[" lines at the very top would be returned.
        /// </summary>
        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = Lines(phone);
            int start = Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            return lines.Skip(start + 1).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        /// <summary>
        /// The index of the first item of the list whose text (after "[i] ") starts so.
        /// </summary>
        private static int Index(PhoneDriver phone, string list, string text)
        {
            // IndexOf(']') + 2 skips the bracket and the following space, so "[3] bob liked your
            // photo. 2h" is compared from "bob". The result is a position in Items' order, so it
            // can be passed as the row index to Tap. It is -1 when no entry matches.
            return Array.FindIndex(Items(phone, list), item => item.Substring(item.IndexOf(']') + 2).StartsWith(text));
        }

        /// <summary>
        /// The counts the main page's unread banner was last given; the banner itself hides again
        /// 3.6 s after it shows.
        /// </summary>
        private static Notifications Banner(PhoneDriver phone)
        {
            // The control belongs to the UI thread, so it is found and read through the
            // dispatcher. FindName looks it up on the current page by name, and the cast fails if
            // the page has none. Reading the Notifications property, rather than the screen text,
            // keeps the counts checkable after the banner has hidden.
            return System.Windows.Deployment.Current.Dispatcher.Invoke(() =>
                ((NewsNotificationsControl)((FrameworkElement)phone.Page).FindName("NotificationsControl")).Notifications);
        }

        private static void OpenNews(PhoneDriver phone)
        {
            // Wait lets the news page finish loading before a test reads its list.
            phone.Tap("NewsButton");
            phone.Wait();
        }

        private MediaRecord Post(string caption)
        {
            // Single throws unless exactly one post has this exact caption, so captions passed
            // here must be unique among the posts MediaBy returns.
            return this.Server.State.MediaBy(null).Single(m => m.CaptionText == caption);
        }

        private UserRecord NewUser(string username)
        {
            // The password is the username plus "1234", so "dave" gets "dave1234", which the
            // following-news test signs in with.
            return this.Server.State.CreateUser(username, username + "1234", username + "@example.com", username);
        }

        [Fact]
        public void AnotherUsersLikeCommentAndFollowAreListedNewestFirstWithTheUnreadCounts()
        {
            UserRecord dave = NewUser("dave");
            string lunch = Post("Lunch in the park").Id;
            long now = ServerState.Now();
            // The offsets below now fix the order: the follow (now - 10) is newest, then the
            // comment (now - 20), then the like (now - 30). That matches entries 0 to 2, all above
            // the seeded news that starts with carol's comment at 1h.
            this.Server.State.Like(dave.Pk, lunch, now - 30);
            this.Server.State.AddComment(lunch, dave.Pk, "so green!", now - 20);
            this.Server.State.Follow(dave.Pk, Alice, now - 10);

            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenNews(phone);
                string[] items = Items(phone, "NewsFeedList");
                Assert.StartsWith("[0] dave started following you. ", items[0]);
                Assert.StartsWith("[1] dave so green! ", items[1]);
                Assert.StartsWith("[2] dave liked your photo. ", items[2]);
                Assert.StartsWith("[3] carol Wow, what colours @alice 1h", items[3]);
                Assert.Contains(items, item => item.Contains("bob took a photo of you. 4d"));
                Assert.Contains(items, item => item.Contains("carol @alice you would like this one 8h"));

                // Nothing was read before: every like, comment (a mention too) and follow counts.
                Notifications banner = Banner(phone);
                // These totals include dave's like, comment and follow on top of the seeded news.
                Assert.Equal(5, banner.Likes);
                Assert.Equal(4, banner.Comments);
                Assert.Equal(3, banner.Relationships);
            }
        }

        [Fact]
        public void TappingAnItemOpensThePhotoOrTheProfileItIsAbout()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenNews(phone);
                // Bob's like is found by its text rather than by a fixed row, so the tap does not
                // depend on how the seeded news is ordered.
                int bobsLike = Index(phone, "NewsFeedList", "bob liked your photo. 2h");
                // The third argument names the element within the row: MediaImage opens the liked
                // photo and ProfileImage opens the actor's profile.
                phone.Tap("NewsFeedList", bobsLike, "MediaImage");
                phone.Wait();
                Assert.Equal("PhotoPage", phone.Page.GetType().Name);
                Assert.Contains("Sunset from the roof", phone.Screen());

                phone.Back();
                phone.Wait();
                phone.Tap("NewsFeedList", bobsLike, "ProfileImage");
                phone.Wait();
                Assert.Equal("ProfilePage", phone.Page.GetType().Name);
                Assert.EndsWith(": bob", Line(phone, "UsernameText"));

                phone.Back();
                phone.Wait();
                // With no news added, carol's comment is row 0, as entry 3 of the first test shows
                // once dave's three entries are gone. Tapping the element named carol opens her
                // profile.
                phone.Tap("NewsFeedList", 0, "carol");
                phone.Wait();
                Assert.Equal("ProfilePage", phone.Page.GetType().Name);
                Assert.EndsWith(": carol", Line(phone, "UsernameText"));
            }
        }

        [Fact]
        public void AFollowRequestToThePrivateAccountIsApprovedOrIgnoredFromTheRequestersProfile()
        {
            // Making alice private first turns each FollowOrRequest below into a pending request
            // rather than a follow.
            this.Server.State.SetPrivate(Alice, true);
            UserRecord dave = NewUser("dave");
            UserRecord erin = NewUser("erin");
            this.Server.State.FollowOrRequest(dave.Pk, Alice);
            this.Server.State.FollowOrRequest(erin.Pk, Alice);

            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenNews(phone);
                string[] items = Items(phone, "NewsFeedList");
                Assert.Equal("[0] dave wants to follow you.", items[0]);
                Assert.Equal("[1] erin wants to follow you.", items[1]);
                // The row after the requests carries no text; the inbox parser test reads the same
                // position as a LineFeedItem.
                Assert.Equal("[2]", items[2]);

                phone.Tap("NewsFeedList", 0, "ProfileImage");
                phone.Wait();
                Assert.EndsWith(": dave", Line(phone, "UsernameText"));
                Assert.Equal("ApproveButton [Button]: Accept", Line(phone, "ApproveButton"));
                phone.Tap("ApproveButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(dave.Pk, Alice));
                Assert.False(this.Server.State.HasRequestedFollow(dave.Pk, Alice));
                // Once a request is answered, both buttons are disabled, so it cannot be answered
                // twice.
                Assert.EndsWith("(disabled)", Line(phone, "ApproveButton"));
                Assert.EndsWith("(disabled)", Line(phone, "IgnoreButton"));

                phone.Back();
                phone.Wait();
                phone.Tap("NewsFeedList", 1, "ProfileImage");
                phone.Wait();
                Assert.EndsWith(": erin", Line(phone, "UsernameText"));
                phone.Tap("IgnoreButton");
                phone.Wait();
                Assert.False(this.Server.State.HasRequestedFollow(erin.Pk, Alice));
                Assert.False(this.Server.State.IsFollowing(erin.Pk, Alice));
                Assert.EndsWith("(disabled)", Line(phone, "IgnoreButton"));

                // The next news the list gets is without the answered requests.
                phone.Back();
                phone.Wait();
                // A timestamp after now puts this like at the top. Its news also makes the list
                // reload, which drops the answered requests.
                this.Server.State.Like(Bob, Post("Lunch in the park").Id, ServerState.Now() + 1);
                phone.Wait();
                items = Items(phone, "NewsFeedList");
                Assert.StartsWith("[0] bob liked your photo. ", items[0]);
                Assert.DoesNotContain(items, item => item.Contains("wants to follow you"));
                // Dave's accepted request now appears as a follow, right below bob's like.
                Assert.Contains(items, item => item.StartsWith("[1] dave started following you. "));
            }
        }

        [Fact]
        public void TheFollowingTabListsWhatThePeopleYouFollowDid()
        {
            UserRecord dave = NewUser("dave");
            long now = ServerState.Now();
            // The follow (now - 10) is newer than the comment (now - 20), which sets the order of
            // entries 0 and 1 on the Following tab.
            this.Server.State.AddComment(Post("Lunch in the park").Id, Bob, "nice light", now - 20);
            this.Server.State.Follow(Bob, dave.Pk, now - 10);

            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenNews(phone);
                phone.Tap("FollowingButton");
                phone.Wait();
                string[] items = Items(phone, "FollowingNewsList");
                Assert.StartsWith("[0] @bob started following @dave. ", items[0]);
                Assert.StartsWith("[1] @bob commented on @alice's photo: nice light ", items[1]);
                Assert.StartsWith("[2] @bob liked @alice's photo. 2h", items[2]);
                Assert.StartsWith("[3] @bob commented on @carol's photo: Great shot @carol 18h", items[3]);
                // Several likes by one person are grouped into one row with a count.
                Assert.StartsWith("[4] @bob liked 2 photos. ", items[4]);
                // Nobody alice does not follow: carol's comments are not there.
                Assert.DoesNotContain(items, item => item.Contains("@carol commented"));

                // PhotoImage on the comment row opens the photo that was commented on, here
                // alice's lunch post.
                phone.Tap("FollowingNewsList", 1, "PhotoImage");
                phone.Wait();
                Assert.Equal("PhotoPage", phone.Page.GetType().Name);
                Assert.Contains("Lunch in the park", phone.Screen());

                phone.Back();
                phone.Wait();
                phone.Tap("FollowingNewsList", 0, "UserButton");
                phone.Wait();
                Assert.Equal("ProfilePage", phone.Page.GetType().Name);
                Assert.EndsWith(": bob", Line(phone, "UsernameText"));
            }
        }

        [Fact]
        public void ThePushChannelIsRegisteredAndTheServersToastRefreshesTheNewsTab()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Signing in registers exactly one push device for alice; Single fails on none or
                // several. Item1 is the platform name, and Item2 is a channel address on the
                // loopback interface.
                Tuple<string, string> device = this.Server.State.PushDevices(Alice).Single();
                Assert.Equal("windowsphone", device.Item1);
                Assert.StartsWith("http://127.0.0.1:", device.Item2);

                OpenNews(phone);
                // The like is dated after now so it becomes entry 0. The push it triggers is what
                // refreshes the open list, since the test never taps to reload.
                this.Server.State.Like(Bob, Post("Lunch in the park").Id, ServerState.Now() + 1);
                phone.Wait();
                Assert.StartsWith("[0] bob liked your photo. ", Items(phone, "NewsFeedList")[0]);
                Notifications banner = Banner(phone);
                // Only bob's like is counted, because the seeded news was already counted as read
                // when the tab opened.
                Assert.Equal(1, banner.Likes);
                Assert.Equal(0, banner.Comments);
                Assert.Equal(0, banner.Relationships);

                // Likes only from people alice follows: carol's like sends no toast, and the list
                // stays as it was until the next news that does.
                this.Server.State.SetPushPreference(Alice, "likes", "2");
                this.Server.State.Like(Carol, Post("Lunch in the park").Id, ServerState.Now() + 2);
                phone.Wait();
                Assert.StartsWith("[0] bob liked your photo. ", Items(phone, "NewsFeedList")[0]);
                // Bob's comment passes the likes preference and sends a toast. The reload that
                // follows also brings in carol's silent like, which lands second because it is
                // older than the comment.
                this.Server.State.AddComment(Post("Lunch in the park").Id, Bob, "nice light", ServerState.Now() + 3);
                phone.Wait();
                string[] items = Items(phone, "NewsFeedList");
                Assert.StartsWith("[0] bob nice light ", items[0]);
                Assert.StartsWith("[1] carol liked your photo. ", items[1]);

                // Signed out and in as someone else: that user's news reaches this phone.
                phone.Open("/views/settingspage.xaml");
                phone.Select("UserListBox", 4);
                phone.Tap("SignInButton");
                SignIn(phone, "bob", "bob12345");
                Assert.Equal("MainPage", phone.Page.GetType().Name);
                // After signing in as bob, this phone registers bob's device, so his news reaches
                // it.
                Assert.Single(this.Server.State.PushDevices(Bob));
            }
        }

        /// <summary>
        /// Makes a callback-based model call blocking. The callback stores the response and sets
        /// the event, and WaitOne waits up to 20 seconds. The result is asserted, so a request that
        /// never answers fails the test instead of hanging it. The exception argument is ignored,
        /// so a failed call returns whatever response the callback was given.
        /// </summary>
        private static string Fetch(ConcreteRalrazoModel model, Action<ConcreteRalrazoModel, Action<string, Exception>> call)
        {
            string html = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                call(model, (response, e) =>
                {
                    html = response;
                    done.Set();
                });
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            }

            return html;
        }

        /// <summary>
        /// Each call builds a fresh model and logs in with a new WebClientHelper. The login
        /// callback only signals completion, so success is judged afterwards by IsAuthenticated
        /// alone.
        /// </summary>
        private static ConcreteRalrazoModel SignedInModel(string username, string password)
        {
            ConcreteRalrazoModel model = NewModel();
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                model.Login(new WebClientHelper(), username, password, (response, e) => done.Set());
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            }

            Assert.True(model.IsAuthenticated);
            return model;
        }

        [Fact]
        public void HtmlParserReadsTheServersNewsInbox()
        {
            // A private alice with one pending request from dave puts a follow request at the top
            // of the inbox page.
            this.Server.State.SetPrivate(Alice, true);
            UserRecord dave = NewUser("dave");
            this.Server.State.FollowOrRequest(dave.Pk, Alice);

            string html = Fetch(SignedInModel("alice", "alice123"), (model, done) => model.GetNews(done));
            IList<NewsFeedItem> items = HtmlParser.ParseNewsFeed(html, null, null);

            FollowRequestFeedItem request = Assert.IsType<FollowRequestFeedItem>(items[0]);
            Assert.Equal("dave", request.Username);
            Assert.StartsWith(this.Server.BaseUrl + "/", request.ProfilePictureUrl);
            // The textless row that follows the requests.
            Assert.IsType<LineFeedItem>(items[1]);

            CommentFeedItem comment = Assert.IsType<CommentFeedItem>(items[2]);
            Assert.Equal("carol", comment.Username);
            Assert.Equal("Wow, what colours @alice", comment.CommentText);
            Assert.Equal(Post("Sunset from the roof #sky").Id, comment.MediaId);
            Assert.StartsWith(this.Server.BaseUrl + "/", comment.MediaThumbnailUrl);
            Assert.Equal("1h", comment.TimestampString);

            LikeFeedItem like = Assert.IsType<LikeFeedItem>(items[3]);
            Assert.Equal("carol", like.Username);
            Assert.Equal(Post("Sunset from the roof #sky").Id, like.LikedMediaId);

            MentionFeeditem mention = items.OfType<MentionFeeditem>().Single();
            Assert.Equal("carol", mention.Username);
            Assert.Equal("@alice you would like this one", mention.MentionText);
            Assert.Equal(Post("Coffee and a good book").Id, mention.MediaId);

            PhotoTaggedFeedItem tag = items.OfType<PhotoTaggedFeedItem>().Single();
            Assert.Equal("bob", tag.Username);
            Assert.Equal(Post("Bike ride #weekend").Id, tag.LikedMediaId);

            Assert.Equal(new[] { "carol", "bob" }, items.OfType<FollowingFeedItem>().Select(f => f.Username));
            // The exact type comparison counts only plain likes, whereas OfType would also count
            // any type derived from LikeFeedItem.
            Assert.Equal(4, items.Count(i => i.GetType() == typeof(LikeFeedItem)));
            Assert.Equal(2, items.OfType<CommentFeedItem>().Count());

            // Never read before: the counts are all of it, a request among the relationships.
            Notifications counts = HtmlParser.ParseNotifications(html);
            Assert.Equal(4, counts.Likes);
            Assert.Equal(3, counts.Comments);
            Assert.Equal(3, counts.Relationships);

            // Read now: the next page counts nothing new.
            html = Fetch(SignedInModel("alice", "alice123"), (model, done) => model.GetNews(done));
            counts = HtmlParser.ParseNotifications(html);
            Assert.Equal(0, counts.Likes + counts.Comments);
            Assert.Equal(1, counts.Relationships);
        }

        [Fact]
        public void HtmlParserReadsTheServersFollowingNews()
        {
            // Alice's following news with only the seeded data: seven rows, in the order the
            // assertions below check.
            string html = Fetch(SignedInModel("alice", "alice123"), (model, done) => model.GetNewsFollowing(done));
            List<FollowingNewsFeedItem> items = HtmlParser.ParseFollowingNewsFeed(html, null, null);

            Assert.Equal(7, items.Count);
            SingleLikeFollowingItem single = Assert.IsType<SingleLikeFollowingItem>(items[0]);
            Assert.Equal("bob", single.UserName);
            Assert.Equal("@bob liked @alice's photo.", single.Description);
            Assert.Equal(Post("Sunset from the roof #sky").Id, single.LikedPhoto.MediaId);
            Assert.True(single.LikedPhoto.ImageUri.IsAbsoluteUri);
            Assert.True(single.AvatarUri.IsAbsoluteUri);

            CommentFollowingItem comment = Assert.IsType<CommentFollowingItem>(items[1]);
            Assert.Equal("Great shot @carol", comment.CommentText);
            Assert.Equal(Post("Night lights").Id, comment.CommentedPhoto.MediaId);

            MultipleLikeFollowingItem grid = Assert.IsType<MultipleLikeFollowingItem>(items[2]);
            Assert.Equal("@bob liked 2 photos.", grid.Description);
            // A grouped-likes row keeps its photos in the order the page lists them.
            Assert.Equal(new[] { Post("Harbour at dawn").Id, Post("Night lights").Id }, grid.LikedPhotos.Select(p => p.MediaId));

            UserFollowingNewsItem follow = Assert.IsType<UserFollowingNewsItem>(items[6]);
            Assert.Equal("@bob started following @alice.", follow.Description);

            // Someone who follows nobody gets the empty row.
            NewUser("dave");
            html = Fetch(SignedInModel("dave", "dave1234"), (model, done) => model.GetNewsFollowing(done));
            Assert.IsType<EmptyFollowNewsFeedItem>(HtmlParser.ParseFollowingNewsFeed(html, null, null).Single());
        }

        [Fact]
        public void TheUnreadBannerShowsTheCountsAndHidesAgain()
        {
            using (PhoneDriver phone = SignedIn("carol", "carol123"))
            {
                // On Home, bob comments twice on a photo of carol's, in one second; each toast reads
                // the news inbox, and the second read counts what came after the first.
                long now = ServerState.Now();
                this.Server.State.AddComment(Post("Harbour at dawn").Id, Bob, "lovely shot", now);
                phone.Wait();
                // Each count has its own text block. The first read counts everything unread, the
                // seeded news as well as bob's comment.
                Assert.Contains("LikesTextBlock [TextBlock]: 3", Lines(phone));
                Assert.Contains("CommentsTextBlock [TextBlock]: 2", Lines(phone));
                this.Server.State.AddComment(Post("Harbour at dawn").Id, Bob, "and the colours", now);
                phone.Wait();
                Assert.Contains("CommentsTextBlock [TextBlock]: 1", Lines(phone));
                // A count of zero shows no text block at all, so only the comment count is on
                // screen after the second read.
                Assert.DoesNotContain(Lines(phone), line => line.StartsWith("LikesTextBlock"));

                // Four seconds is more than the 3.6 s the banner stays shown, so after this the
                // control is gone from the screen text.
                Thread.Sleep(4000);
                phone.Wait();
                Assert.DoesNotContain(Lines(phone), line => line.StartsWith("NotificationsControl"));
            }
        }
    }
}
