/*
 * Drives the app through PhoneDriver against a fresh ApiServer and phone store that FreshPhone
 * sets up for each test, and signs in as the seeded user alice. After an action, most steps call
 * Wait before reading the screen. Each test then checks two sides: list rows parsed from the
 * screen's text dump, and the server's state, reached through a post found by its caption. The
 * tests rely on seeded data: alice's sunset post with two likes, and bob's coffee post with no
 * likes and one comment, shown in alice's feed.
 */
using System.Linq;
using System.Windows;
using Ralrazo.Host;
using Ralrazo.Localization;
using Ralrazo.Server;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// The home feed, one photo, likes and comments, from the app's screen.
    /// </summary>
    public class FeedTests : FreshPhone
    {
        /// <summary>
        /// Server pk of the seeded user who signs in as alice; server queries such as HasLiked and
        /// LikeSource take this number, not the user name.
        /// </summary>
        private const long Alice = 1001;

        /// <summary>
        /// Finds the first trimmed screen line that begins with the list name and " [", then keeps
        /// the lines after it while they start with "[", so the first line of any other kind ends
        /// the list. If no header matches, FindIndex gives -1 and the scan starts at the top of the
        /// screen.
        /// </summary>
        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = phone.Screen().Split('\n').Select(line => line.Trim()).ToArray();
            int start = System.Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            return lines.Skip(start + 1).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        /// <summary>
        /// Single throws when no post, or more than one, has this caption, so every caption the
        /// tests look up must be unique in the seeded data.
        /// </summary>
        private MediaRecord Post(string caption)
        {
            return this.Server.State.MediaBy(null).Single(m => m.CaptionText == caption);
        }

        [Fact]
        public void TheHomeFeedListsTheFollowedPostsNewestFirstAndPagesToTheEnd()
        {
            // Pks that cross from three to four digits between two pages: "987_1002" must count as
            // older than "1007_1002".
            this.Server.State.NextMediaPk = 970;
            // Adds 51 posts by user 1002, which the feed shows as bob. Each is thirty days old and
            // one second newer than the last, so i = 50 is the newest. Its caption reads "Walk
            // 1020" and the oldest's "Walk 970".
            for (int i = 0; i < 51; i++)
            {
                this.Server.State.AddMedia(1002, "Walk " + (970 + i), ServerState.Now() - 86400 * 30 + i);
            }

            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                string[] items = Items(phone, "FeedList");
                // 57 rows are the six newer posts plus all 51 walks, so the list must have loaded
                // every page to reach the oldest one.
                Assert.Equal(57, items.Length);
                Assert.StartsWith("[0] alice Sunset from the roof #sky 2 likes liked: False Like 2 comments", items[0]);
                Assert.StartsWith("[1] bob Coffee and a good book 0 likes", items[1]);
                // Rows 6 and 56 pin both ends of the walks in time order; the trailing space makes
                // the number match whole rather than as a prefix.
                Assert.StartsWith("[6] bob Walk 1020 ", items[6]);
                Assert.StartsWith("[56] bob Walk 970 ", items[56]);
            }
        }

        [Fact]
        public void LikeUnlikeAndDoubleTapReachTheServer()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Row 1 of the feed is this post. It starts at 0 likes, so one tap must show
                // exactly one like and one liker.
                string coffee = Post("Coffee and a good book").Id;
                phone.Tap("FeedList", 1, "LikeButton");
                phone.Wait();
                Assert.Contains("1 likes liked: True", Items(phone, "FeedList")[1]);
                Assert.Contains("1 likers", Items(phone, "FeedList")[1]);
                Assert.True(this.Server.State.HasLiked(Alice, coffee));
                // A like from the button records no source on the server, unlike the double tap
                // further down.
                Assert.Null(this.Server.State.LikeSource(Alice, coffee));

                phone.Tap("FeedList", 1, "LikeButton");
                phone.Wait();
                Assert.Contains("0 likes liked: False", Items(phone, "FeedList")[1]);
                Assert.False(this.Server.State.HasLiked(Alice, coffee));

                // A double tap likes, and the server is told it was one; a second one does not unlike.
                phone.DoubleTap("FeedList", 1, "FeedImage");
                phone.Wait();
                phone.DoubleTap("FeedList", 1, "FeedImage");
                phone.Wait();
                // Read after both double taps, so a second tap that toggled would have left 0
                // likes here.
                Assert.Contains("1 likes liked: True", Items(phone, "FeedList")[1]);
                Assert.Equal("dtap", this.Server.State.LikeSource(Alice, coffee));
            }
        }

        [Fact]
        public void TheLikersOfAPostAreListed()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Row 0 is alice's sunset post, seeded with two likes; its likers button opens a
                // separate page read back through LikersList.
                phone.Tap("FeedList", 0, "LikersButton");
                phone.Wait();
                Assert.Equal("LikersPage", phone.Page.GetType().Name);
                // Each row gives user name then full name, in the order the page lists the likers.
                Assert.Equal(new[] { "[0] carol Carol Example", "[1] bob Bob Example" }, Items(phone, "LikersList"));
            }
        }

        [Fact]
        public void ACommentIsPostedButAnEmptyOneIsNotAndOnesOwnCommentIsDeleted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                string coffee = Post("Coffee and a good book").Id;
                phone.Tap("FeedList", 1, "CommentsButton");
                phone.Wait();
                Assert.Equal("CommentsPage", phone.Page.GetType().Name);
                // The page lists two rows while the server holds a single comment for this post,
                // so a newly posted comment appears as row 2.
                Assert.Equal(2, Items(phone, "CommentsList").Length);

                // Blank text is not sent.
                phone.Type("CommentTextBox", "   ");
                phone.AppBar(StringLibrary.AppBar_Post);
                phone.Wait();
                Assert.Equal(2, Items(phone, "CommentsList").Length);
                // Both sides are unchanged: no row was added and the server still has only the
                // seeded comment.
                Assert.Single(this.Server.State.Comments(coffee));
                phone.Type("CommentTextBox", "hello there");
                phone.AppBar(StringLibrary.AppBar_Post);
                phone.Wait();
                Assert.StartsWith("[2] alice hello there", Items(phone, "CommentsList")[2]);
                Assert.Equal("hello there", this.Server.State.Comments(coffee).Last().Text);

                // Deleting one's own comment removes it on the server too, bringing both counts
                // back to where they started.
                phone.Tap("CommentsList", 2, "DeleteMenuItem");
                phone.Wait();
                Assert.Equal(2, Items(phone, "CommentsList").Length);
                Assert.Single(this.Server.State.Comments(coffee));
            }
        }

        [Fact]
        public void APhotoLinkOpensThePost()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The app is opened through its link scheme with the post id as the query, as a
                // link from outside would, with no tap in the feed.
                phone.Open("ralrazo://media?id=" + Post("Old bridge").Id);
                phone.Wait();
                Assert.Equal("PhotoPage", phone.Page.GetType().Name);
                string screen = phone.Screen();
                // The photo page shows the owner's name on its action button and the caption as
                // the owner's comment.
                Assert.Contains("ActionButton [Button]: bob", screen);
                Assert.Contains("OwnerCommentText [TextBlock]: Old bridge", screen);
            }
        }

        [Fact]
        public void OnesOwnPostIsDeletedAndAPostsLinkIsCopied()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                MediaRecord sunset = Post("Sunset from the roof #sky");
                // Row 0 is alice's own post, so both its copy-link and delete buttons act on it.
                phone.Tap("FeedList", 0, "CopyLinkButton");
                phone.Wait();
                Assert.Equal(StringLibrary.PhotoLinkCopiedToClipboard, phone.Messages.Last());
                // The copied link is built from the server base URL and the post's code, not its
                // id: BaseUrl + "/p/" + code + "/".
                Assert.Equal(this.Server.BaseUrl + "/p/" + sunset.Code + "/", Clipboard.GetText());

                phone.Tap("FeedList", 0, "DeleteButton");
                phone.Wait();
                Assert.Null(this.Server.State.FindMedia(sunset.Id));
                // With the sunset gone, bob's coffee post moves up to row 0, which the
                // disabled-delete check below relies on.
                Assert.StartsWith("[0] bob Coffee and a good book", Items(phone, "FeedList")[0]);

                // Another's post stays: its Delete is disabled.
                Assert.Throws<System.InvalidOperationException>(() => phone.Tap("FeedList", 0, "DeleteButton"));
                Assert.NotNull(this.Server.State.FindMedia(Post("Coffee and a good book").Id));
            }
        }

        [Fact]
        public void ReportingAPostShowsTheFormAndThanksOnceSubmitted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("FeedList", 1, "ReportButton");
                phone.Wait();
                // The report form opens with reason=spam showing on the screen.
                Assert.Contains("[reason=spam]", phone.Screen());

                // Navigating the form's browser to the PostCaptcha address is how the test submits
                // it. The app then files the report, shows its thanks and returns to the main
                // page.
                phone.Browse("ValidateUserWebBrowser", "PostCaptcha?reason=spam");
                phone.Wait();
                Assert.Equal(StringLibrary.Thank_You, phone.Messages.Last());
                Assert.Equal("MainPage", phone.Page.GetType().Name);
                Assert.Equal("spam", this.Server.State.Reports().Single().Reason);
            }
        }

        [Fact]
        public void AReportOnAPostDeletedMeanwhileIsRefusedAndTheFormStays()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("FeedList", 1, "ReportButton");
                phone.Wait();
                // The post is deleted on the server after the form has opened, so the submission
                // names a post that no longer exists.
                this.Server.State.DeleteMedia(Post("Coffee and a good book").Id);

                phone.Browse("ValidateUserWebBrowser", "PostCaptcha?reason=spam");
                phone.Wait();
                Assert.DoesNotContain(StringLibrary.Thank_You, phone.Messages);
                // A refused report leaves the person on the form, with no thanks message and
                // nothing filed.
                Assert.Equal("ReportCommentPage", phone.Page.GetType().Name);
                Assert.Empty(this.Server.State.Reports());
            }
        }

        [Fact]
        public void TappingTheCaptionOwnersNameOpensTheirProfile()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Item 0's caption is alice's own: her name leads the comments text.
                phone.Tap("CommentsPresenter", null, "alice");
                phone.Wait();
                Assert.Equal("ProfilePage", phone.Page.GetType().Name);
                // The user name on the opened profile confirms the tap reached alice's profile.
                Assert.Contains("UsernameText [TextBlock]: alice", phone.Screen());
            }
        }

        [Fact]
        public void ADeletedCommentThatFailedToPostDoesNotComeBackInTheFeed()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                string coffee = Post("Coffee and a good book").Id;
                phone.Tap("FeedList", 1, "CommentsButton");
                phone.Wait();

                // The server refuses the post; the retry offer is declined.
                this.Server.State.FailNext("/api/v1/media/" + coffee + "/comment/");
                phone.AutoAnswer = MessageBoxResult.Cancel;
                phone.Type("CommentTextBox", "lost words");
                phone.AppBar(StringLibrary.AppBar_Post);
                phone.Wait();
                // The refused comment is still listed locally as row 2, although the server never
                // stored it.
                Assert.StartsWith("[2] alice lost words", Items(phone, "CommentsList")[2]);

                // OK again before deleting, so any question the delete asks is accepted.
                phone.AutoAnswer = MessageBoxResult.OK;
                phone.Tap("CommentsList", 2, "DeleteMenuItem");
                phone.Wait();
                Assert.Equal(2, Items(phone, "CommentsList").Length);

                // Back in the feed, the post's row must not bring back the deleted comment that
                // never reached the server.
                phone.Back();
                phone.Wait();
                Assert.DoesNotContain("lost words", Items(phone, "FeedList")[1]);
                Assert.Single(this.Server.State.Comments(coffee));
            }
        }

        [Fact]
        public void ARefusedCommentIsPostedOnceOnRetryAndAPostedOnesRetryIsDisabled()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                string coffee = Post("Coffee and a good book").Id;
                phone.Tap("FeedList", 1, "CommentsButton");
                this.Server.State.FailNext("/api/v1/media/" + coffee + "/comment/");
                phone.AutoAnswer = MessageBoxResult.Cancel;
                phone.Type("CommentTextBox", "second try");
                phone.AppBar(StringLibrary.AppBar_Post);
                phone.Wait();
                Assert.Single(this.Server.State.Comments(coffee));

                phone.AutoAnswer = MessageBoxResult.OK;
                // Skip(1) passes over the seeded comment; the exact one-element list shows the
                // retry posted "second try" once.
                phone.Tap("CommentsList", 2, "RetryButton");
                phone.Wait();
                Assert.Equal(new[] { "second try" }, this.Server.State.Comments(coffee).Skip(1).Select(c => c.Text));

                // Posted now, as bob's comment before it: their Retry takes no tap.
                Assert.Throws<System.InvalidOperationException>(() => phone.Tap("CommentsList", 2, "RetryButton"));
                Assert.Throws<System.InvalidOperationException>(() => phone.Tap("CommentsList", 1, "RetryButton"));
                Assert.Equal(2, this.Server.State.Comments(coffee).Count());
            }
        }

        [Fact]
        public void TwoPhotoLinksWithBackBetweenShowTheirPostsAndAReportAfterThemIsThanked()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The first link is opened and left with Back before the second, so the photo page
                // must show the second post, not the first.
                phone.Open("ralrazo://media?id=" + Post("Old bridge").Id);
                phone.Back();
                phone.Open("ralrazo://media?id=" + Post("Coffee and a good book").Id);
                Assert.Equal("PhotoPage", PageOf(phone));
                Assert.EndsWith(": Coffee and a good book", Line(phone, "OwnerCommentText"));

                phone.Back();
                // A report made after these link visits must still be thanked and return to the
                // main page.
                phone.Tap("FeedList", 1, "ReportButton");
                phone.Browse("ValidateUserWebBrowser", "PostCaptcha?reason=spam");
                Assert.Equal(StringLibrary.Thank_You, phone.Messages.Last());
                Assert.Equal("MainPage", PageOf(phone));
            }
        }
    }
}
