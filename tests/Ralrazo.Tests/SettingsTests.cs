using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Ralrazo.Helpers;
using Ralrazo.Host;
using Ralrazo.Localization;
using Ralrazo.NewCore.Model;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Server;
using Windows.Phone.System.UserProfile;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// Settings, push settings, finding friends, the problem report, about, the lock screen and live
    /// tile, the update check and crash reports, from the app's screen, and a suggested user in two
    /// groups listed once.
    /// </summary>
    public class SettingsTests : FreshPhone
    {
        /// <summary>
        /// User ids the tests pass to Server.State for alice, bob and carol, the users they sign in
        /// as or expect in lists.
        /// </summary>
        private const long Alice = 1001;
        private const long Bob = 1002;
        private const long Carol = 1003;

        /// <summary>
        /// Items finds the first screen line starting with the list name and " [", then returns the
        /// first run of "["-prefixed lines after it. Lines before that run are skipped, as is
        /// everything after it.
        /// </summary>
        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = Lines(phone);
            int start = Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            // Example: "SupportListBox [ListBox]", "x", "[0] Help", "[1] Blog", "Done" gives ["[0]
            // Help", "[1] Blog"]. If the list is absent, FindIndex gives -1, so start + 1 is 0 and
            // the scan starts at the top of the screen.
            return lines.Skip(start + 1).SkipWhile(line => !line.StartsWith("[")).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        /// <summary>
        /// Home is shown again (the update check runs when it is).
        /// </summary>
        private static void ReturnHome(PhoneDriver phone)
        {
            // Moving off the first pivot item and back is what shows Home again; each Wait lets
            // that selection's work finish first.
            phone.Select("MainPivot", 1);
            phone.Wait();
            phone.Select("MainPivot", 0);
            phone.Wait();
        }

        /// <summary>
        /// The Profile tab's app bar menu, then settings.
        /// </summary>
        private static void OpenSettings(PhoneDriver phone)
        {
            // Pivot item 3 is the Profile tab, whose app bar menu holds the settings item.
            phone.Select("MainPivot", 3);
            phone.Wait();
            phone.AppBar(StringLibrary.AppBar_Settings);
            phone.Wait();
        }

        [Fact]
        public void SettingsOpenFromTheProfileTabAndTheSwitchesAreReadBackOnTheNextStart()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Right after sign-in the settings item is not on screen; it only appears once the
                // Profile tab is selected.
                Assert.DoesNotContain("menu: [" + StringLibrary.AppBar_Settings + "]", phone.Screen());
                OpenSettings(phone);
                Assert.Equal("SettingsPage", PageOf(phone));
                // Support rows are numbered from 0 in this order, so About is row 4, which the
                // next test taps.
                Assert.Equal(
                    new[] { StringLibrary.Settings_Button_HelpCenter, StringLibrary.Settings_Button_Blog, StringLibrary.Settings_Button_PrivacyPolicy, StringLibrary.Options_Link_TermsService, StringLibrary.Settings_Button_About }
                        .Select((text, i) => "[" + i + "] " + text),
                    Items(phone, "SupportListBox"));
                // The defaults of a fresh store: video muted, rage shake off.
                Assert.Contains("(checked)", Line(phone, "MuteVideoCheckBox"));
                Assert.Contains("(unchecked)", Line(phone, "RageShakeToggleSwitch"));

                phone.Check("MuteVideoCheckBox", false);
                phone.Check("LiveTileToggleSwitch", false);
                phone.Check("RageShakeToggleSwitch", true);
                phone.Close();
            }

            // NewStart drops what the process held but keeps the store, so the second start must
            // read the three switches back from stored settings.
            NewStart();
            // No sign-in here: OpenSettings still reaches the Profile tab, so the session also
            // carries over with the store.
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                OpenSettings(phone);
                Assert.Contains("(unchecked)", Line(phone, "MuteVideoCheckBox"));
                Assert.Contains("(unchecked)", Line(phone, "LiveTileToggleSwitch"));
                Assert.Contains("(checked)", Line(phone, "RageShakeToggleSwitch"));
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndLibrariesTheLegalNotices()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenSettings(phone);
                // Row 4 of the support list is About, per the order asserted in the first test.
                phone.Tap("SupportListBox", 4);
                Assert.Equal("AboutPage", PageOf(phone));
                Assert.EndsWith(": Ralrazo: v5.0.0.0", Line(phone, "VersionTextBlock"));

                // On the About page, UserListBox row 0 opens the libraries page.
                phone.Tap("UserListBox", 0);
                phone.Wait();
                Assert.Equal("LibrariesPage", PageOf(phone));
                string legal = Line(phone, "LegalTextBlock");
                Assert.Contains("Windows Phone Toolkit", phone.Screen());
                Assert.StartsWith("LegalTextBlock [TextBlock]: Ralrazo uses the following open source libraries.", legal);
            }
        }

        [Fact]
        public void PushSettingsShowTheServersChoicesAndAChangeIsKeptThere()
        {
            // Stored before sign-in, so the page must show it: "2" for likes appears as
            // LikeNotifyFollowing checked, while comments, with nothing stored, show Everyone.
            this.Server.State.SetPushPreference(Alice, "likes", "2");
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenSettings(phone);
                phone.Tap("PushSettingsItem");
                phone.Wait();
                Assert.Equal("PushSettingsPage", PageOf(phone));
                Assert.Contains("(checked)", Line(phone, "LikeNotifyFollowing"));
                Assert.Contains("(unchecked)", Line(phone, "LikeNotifyEveryone"));
                Assert.Contains("(checked)", Line(phone, "CommentNotifyEveryone"));

                // Checking Off sends only the comments choice, stored as "1"; likes keep their
                // "2".
                phone.Check("CommentNotifyOff", true);
                phone.Wait();
                Assert.Equal("1", this.Server.State.PushPreference(Alice, "comments", null));
                Assert.Equal("2", this.Server.State.PushPreference(Alice, "likes", null));

                // Done leaves the page; opening it again reloads the choices, and Off is still
                // checked.
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Tap("PushSettingsItem");
                phone.Wait();
                Assert.Contains("(checked)", Line(phone, "CommentNotifyOff"));
            }
        }

        [Fact]
        public void SuggestedUsersAreListedAndOneIsFollowed()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenSettings(phone);
                // UserListBox row 1 opens friend finding; in FindFriendsListBox row 1 is suggested
                // users and row 0 is contacts.
                phone.Tap("UserListBox", 1);
                phone.Tap("FindFriendsListBox", 1);
                phone.Wait();
                Assert.Equal("SuggestedFriendsPage", PageOf(phone));
                // Carol is the only suggestion here. Each item line holds every text of its
                // template, so both the Follow and Unfollow labels appear.
                Assert.Equal(new[] { "[0] carol Carol Example Follows you Follow Unfollow" }, Items(phone, "SuggestedFriendsList"));

                // The third argument names the button inside item 0 that is tapped.
                phone.Tap("SuggestedFriendsList", 0, "FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, Carol));
            }
        }

        [Fact]
        public void ContactsWhoUseTheAppAreListedAndFollowedOneAndAll()
        {
            // Dana is created with no follows either way, so she must appear among contacts to
            // follow.
            this.Server.State.CreateUser("dana", "dana1234", "dana@mail.example", "Dana Nobody");
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenSettings(phone);
                phone.Tap("UserListBox", 1);
                phone.Tap("FindFriendsListBox", 0);
                phone.Tap("FindContactsButton");
                phone.Wait();
                Assert.Equal("FindFriendsFromContactsPage", PageOf(phone));
                // The contacts notice is the last message box shown on reaching the page.
                Assert.Equal(StringLibrary.AddContacts_MessageBoxDescription, phone.Messages.Last());
                // Bob, whom alice already follows, is listed apart in FollowingFriendsList, not
                // among those to follow.
                Assert.Equal(new[] { "[0] carol Follow Unfollow", "[1] dana Follow Unfollow" }, Items(phone, "FollowFriendsList"));
                Assert.Equal(new[] { "[0] bob Follow Unfollow" }, Items(phone, "FollowingFriendsList"));

                // Following carol alone must leave dana unfollowed; Follow all below then adds
                // dana.
                phone.Tap("FollowFriendsList", 0, "FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, Carol));
                Assert.False(this.Server.State.IsFollowing(Alice, this.Server.State.FindUserByName("dana").Pk));

                phone.AppBar(StringLibrary.AppBar_FollowAll);
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, this.Server.State.FindUserByName("dana").Pk));
            }
        }

        [Fact]
        public void OnboardingFindsTheContactsThroughNuxFindContactsPage()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                // Registering instead of signing in; the two Done steps pass the register pages,
                // and Skip leaves friend finding for contacts.
                phone.Tap("RegisterButton");
                phone.Type("Username", "newbie");
                phone.Type("Password", "abcdef");
                phone.Type("Email", "newbie@example.com");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.AppBar(StringLibrary.AppBar_Done);
                Assert.Equal("NuxFindFriendsPage", PageOf(phone));
                phone.AppBar(StringLibrary.AppBar_Skip);
                Assert.Equal("NuxFindContactsPage", PageOf(phone));

                phone.Tap("FindContactsButton");
                phone.Wait();
                // The new user follows nobody, so all three seeded users appear with only a Follow
                // label.
                Assert.Equal(new[] { "[0] alice Follow", "[1] bob Follow", "[2] carol Follow" }, Items(phone, "ListSelector"));
                // Once the list shows, no request of the page's view model may still be running.
                Assert.Equal(0, ((ViewModelBase)phone.Page.DataContext).RunningOperationCount);
                // Newbie's id exists only after registration created it on the server, so it is
                // read here.
                long newbie = this.Server.State.FindUserByName("newbie").Pk;

                // Row 1 is bob; following him must not follow alice until Follow all is tapped.
                phone.Tap("ListSelector", 1, "FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(newbie, Bob));
                Assert.False(this.Server.State.IsFollowing(newbie, Alice));

                phone.Tap("FollowAllButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(newbie, Alice));
                Assert.True(this.Server.State.IsFollowing(newbie, Carol));
            }
        }

        [Fact]
        public void AProblemReportReachesTheReportServiceWithItsText()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Signed into Facebook: the settings show the feedback row.
                SettingsModel.Instance.FacebookAccessToken = "fb-token-alice";
                OpenSettings(phone);
                // With a Facebook token set, feedback is row 0, which shifts the other support
                // rows down.
                Assert.Equal("[0] " + StringLibrary.Settings_Button_Feedback, Items(phone, "SupportListBox")[0]);
                phone.Tap("SupportListBox", 0);
                Assert.Equal("RageShakePage", PageOf(phone));

                // The ampersand checks that the text reaches the report service unchanged.
                phone.Type("DescriptionTextBoxControl", "Likes & comments do not refresh");
                phone.AppBar("report");
                phone.Wait();
                Assert.Equal("Bug successfully reported", phone.Messages.Last());
                // Single requires exactly one report. Its fields carry the typed text, the
                // Facebook token set above, and info naming the signed-in user in quotes.
                BugReportRecord report = this.Server.State.BugReports().Single();
                Assert.Equal("Likes & comments do not refresh", report.Fields["desc"]);
                Assert.Equal("fb-token-alice", report.Fields["access_token"]);
                Assert.Contains("\"alice\"", report.Fields["info"]);
            }
        }

        [Fact]
        public void AnUpdateAlertShowsTheMessageAndOkOpensItsLink()
        {
            // LaunchedTasks outlives each test, so it is cleared before launches are counted.
            LaunchedTasks.Clear();
            this.Server.State.PublishAppUpdate("5.1.0.0", "Ralrazo 5.1 is out", "http://store.example/ralrazo");
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The update check runs when Home is shown again; exactly one check must be
                // recorded.
                ReturnHome(phone);
                UpdateCheckRecord check = this.Server.State.UpdateChecks().Single();
                Assert.Equal("5.0.0.0", check.ApplicationVersion);
                // Action is 2 here and 0 in the next test, where the published version equals the
                // app's.
                Assert.Equal(2, check.Action);
                Assert.Contains(Windows.Phone.Apps.AppResources.DefaultAlertText, phone.Messages);
                // The phone answers message boxes with OK, given at start, and OK must launch a
                // WebBrowserTask for the link.
                Assert.Contains("launched: WebBrowserTask http://store.example/ralrazo", Lines(phone));
            }
        }

        [Fact]
        public void NoAlertWhenTheAppIsTheNewestVersion()
        {
            LaunchedTasks.Clear();
            this.Server.State.PublishAppUpdate("5.0.0.0", "Ralrazo 5.0", "http://store.example/ralrazo");
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                ReturnHome(phone);
                Assert.Equal(0, this.Server.State.UpdateChecks().Single().Action);
                Assert.DoesNotContain(Windows.Phone.Apps.AppResources.DefaultAlertText, phone.Messages);
                Assert.Empty(LaunchedTasks.All);
            }
        }

        [Fact]
        public void ACrashSavedAtOneStartIsSentAtTheNext()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                // Throwing on the dispatcher gives the app an unhandled error, which the phone
                // records in Errors.
                Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("Something broke"); });
                phone.Wait();
                Assert.Single(phone.Errors);
                // Nothing is sent during the run that crashed; the report waits in the store.
                Assert.Empty(this.Server.State.CrashReports());
                phone.Close();
            }

            NewStart();
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                // The next start sends the saved report with no user step.
                string report = this.Server.State.CrashReports().Single();
                Assert.StartsWith("ralrazo ", report);
                Assert.Contains("Something broke", report);
            }

            NewStart();
            // A third start must still leave one report on the server, so the report is removed
            // from the phone once sent.
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                // Sent once: the report is gone from the phone.
                Assert.Single(this.Server.State.CrashReports());
            }
        }

        /// <summary>
        /// Alice signed in, once the agent that sign-in registers has run (2 s later) and filled the tile.
        /// </summary>
        private static PhoneDriver SignedInAfterTheAgent()
        {
            // The last test's sign-in may start its agent 2 s later, here: that run is let pass, so the
            // scheduler runs this sign-in's agent.
            System.Threading.Thread.Sleep(2000);
            // Resetting the scheduler and emptying the tile's images means the loop below sees
            // images only when this sign-in's agent fills them.
            Microsoft.Phone.Scheduler.ScheduledActionService.Reset();
            ShellTile.ActiveTiles.First().Update(new CycleTileData { CycleImages = new Uri[0] });
            PhoneDriver phone = SignedIn("alice", "alice123");
            // Polls up to 100 times at 100 ms, about 10 s, with Wait each time so app work keeps
            // running. If the tile never fills, it returns anyway and the caller's checks fail.
            for (int i = 0; i < 100 && !((CycleTileData)ShellTile.ActiveTiles.First().Data).CycleImages.Any(); i++)
            {
                System.Threading.Thread.Sleep(100);
                phone.Wait();
            }

            // Lets work queued after the tile was filled finish before the test reads anything.
            phone.Wait();
            return phone;
        }

        [Fact]
        public void TheLockScreenIsAMosaicOfTheChosenFeedsPictures()
        {
            using (PhoneDriver phone = SignedInAfterTheAgent())
            {
                OpenSettings(phone);

                // The home feed, your posts, then a hashtag: each draws and sets a new lock screen.
                for (int feed = 0; feed < 3; feed++)
                {
                    // The URI before each pass, so each Done must set a new one.
                    Uri before = LockScreen.GetImageUri();
                    phone.Tap("LockScreenButton");
                    phone.Wait();
                    // AskUser is left unset, so the first request is granted, and later requests
                    // stay granted.
                    Assert.True(LockScreenManager.IsProvidedByCurrentApplication);
                    // Feed 0 is the home feed, 1 your posts, 2 a hashtag, which needs the tag
                    // typed.
                    phone.Select("FeedPicker", feed);
                    if (feed == 2)
                    {
                        // Typed with "#", but the setting keeps "weekend" without it.
                        phone.Type("HashtagTextBoxControl", "#weekend");
                    }

                    phone.AppBar(StringLibrary.AppBar_Done);
                    phone.Wait();
                    Assert.NotEqual(before, LockScreen.GetImageUri());
                    // The phone prints the lock screen URI it was given.
                    Assert.Contains("lock screen: " + LockScreen.GetImageUri(), Lines(phone));
                }

                Assert.Equal(LockScreenFeedType.Hashtag, App.SettingsModel.LockScreenFeed);
                Assert.Equal("weekend", App.SettingsModel.LockScreenHashtag);

                // The tag's one post fills every tile: the mosaic has that picture's colours.
                MediaRecord post = this.Server.State.MediaBy(new[] { Alice, Bob, Carol }).Single(m => this.Server.State.Hashtags(m).Contains("weekend"));
                // Mean colour of the whole post picture, at the first width of at least 612.
                double[] photo = MeanColour(this.Server.State.MediaImage(post, post.Widths.First(width => width >= 612)), 0, 0, 1, 1);
                byte[] mosaic;
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream file = store.OpenFile(LockScreen.GetImageUri().AbsolutePath.Substring("/local/".Length), System.IO.FileMode.Open))
                {
                    // The store path is the URI's AbsolutePath without "/local/": "/local/a/b.jpg"
                    // becomes "a/b.jpg". The whole file is then read.
                    mosaic = new byte[file.Length];
                    file.Read(mosaic, 0, mosaic.Length);
                }

                double[] drawn = MeanColour(mosaic, 0, 0, 1, 1);
                for (int c = 0; c < 3; c++)
                {
                    // The range is lopsided: each channel may be up to 12 below or 6 above. For a
                    // photo red of 100, drawn red must be 88 to 106.
                    Assert.InRange(drawn[c], photo[c] - 12, photo[c] + 6);
                }

                // A hashtag nobody has used, or whose one post has no picture large enough, leaves
                // nothing to draw: the lock screen stays, without an error.
                this.Server.State.AddMedia(Bob, "Words only #wordsonly", ServerState.Now()).Widths.Clear();
                // The last good image, which both empty tags must leave in place.
                Uri last = LockScreen.GetImageUri();
                foreach (string tag in new[] { "#nobodyusesthis", "#wordsonly" })
                {
                    phone.Tap("LockScreenButton");
                    phone.Wait();
                    phone.Type("HashtagTextBoxControl", tag);
                    phone.AppBar(StringLibrary.AppBar_Done);
                    phone.Wait();
                    Assert.Equal(last, LockScreen.GetImageUri());
                }

                // The empty tags must fail quietly, with no recorded error.
                Assert.Empty(phone.Errors);
            }
        }

        [Fact]
        public void AfterSignInTheAgentCyclesTheFeedsPhotosOnTheTile()
        {
            // The newest posts have no image versions of their own, or none 612 wide: the tile takes the next ones.
            MediaRecord bare = this.Server.State.AddMedia(Bob, "Words only", ServerState.Now());
            // This post has no widths at all; the next loses only 640, so neither may give a tile
            // image unless it has some width of at least 612.
            bare.Widths.Clear();
            this.Server.State.AddMedia(Bob, "Small only", ServerState.Now()).Widths.Remove(640);

            // The agent runs once after sign-in registers it, as the phone runs it later.
            using (PhoneDriver phone = SignedInAfterTheAgent())
            {
                // Expected count: alice's timeline posts with some width of at least 612, which
                // excludes both posts added above.
                int photos = this.Server.State.Timeline(Alice).Count(m => m.Widths.Any(width => width >= 612));
                CycleTileData tile = (CycleTileData)ShellTile.ActiveTiles.First().Data;
                Assert.Equal(photos, tile.CycleImages.Count());
                // Tile images are stored as Shared/ShellContent/Ralrazo_N.jpg, numbered from 0.
                Assert.Contains(Lines(phone), line => line.StartsWith("tile: Ralrazo BETA, cycling isostore:/Shared/ShellContent/Ralrazo_0.jpg"));
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // One stored file for each cycling image, no more.
                    Assert.Equal(photos, store.GetFileNames("Shared/ShellContent/Ralrazo_*").Length);
                }
            }
        }

        [Fact]
        public void ASuggestedUserInTwoGroupsIsListedOnce()
        {
            // Carol follows alice, is followed by bob whom alice follows, and has the most followers.
            this.Server.State.Follow(Bob, Carol);
            // Carol now fits two groups: she follows alice, and bob, whom alice follows, follows
            // her.
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenSettings(phone);
                phone.Tap("UserListBox", 1);
                phone.Tap("FindFriendsListBox", 1);
                phone.Wait();
                // She is listed once, with a single label, "Followed by bob", not "Follows you".
                Assert.Equal(new[] { "[0] carol Carol Example Followed by bob Follow Unfollow" }, Items(phone, "SuggestedFriendsList"));
            }
        }
    }
}
