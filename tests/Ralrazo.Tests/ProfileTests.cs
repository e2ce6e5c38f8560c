/*
 * Drives the profile screens against the test server. Each test signs in through a PhoneDriver,
 * taps and types into named controls, and then checks both the rendered screen lines and the
 * server's user and follow records. Items cuts a named list's entries out of the screen text.
 * Unlike the news tests' version, it also skips any lines between the list's header and its first
 * entry.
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
    /// Profiles and follows, from the app's screen.
    /// </summary>
    public class ProfileTests : FreshPhone
    {
        /// <summary>
        /// User keys of two seeded accounts, used to query Server.State directly.
        /// </summary>
        private const long Alice = 1001;
        private const long Carol = 1003;

        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = Lines(phone);
            int start = System.Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            // SkipWhile steps over any non-entry lines between the header and the first "[" line
            // before TakeWhile collects the entries. For example, a header, "Grid", "[0] a", "[1]
            // b", "x" gives the two entries.
            return lines.Skip(start + 1).SkipWhile(line => !line.StartsWith("[")).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        private static void OpenOwnProfile(PhoneDriver phone)
        {
            phone.Tap("ProfileButton");
            phone.Wait();
        }

        [Fact]
        public void TheProfileTabShowsTheNameCountsAndPostsAsAGridAndAList()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenOwnProfile(phone);
                Assert.EndsWith(": alice", Line(phone, "UsernameText"));
                Assert.EndsWith(": Alice Example", Line(phone, "FullNameText"));
                // The seeded alice has three posts, two followers (bob and carol) and follows one
                // account.
                Assert.EndsWith(": 3 posts", Line(phone, "PostsCountText"));
                Assert.EndsWith(": 2 followers", Line(phone, "FollowersButton"));
                Assert.EndsWith(": 1 following", Line(phone, "FollowingButton"));
                Assert.Equal(new[] { "[0] Sunset from the roof #sky", "[1] Lunch in the park", "[2] First roll of the summer" }, Items(phone, "PhotoGrid"));

                phone.Tap("FeedViewButton");
                phone.Wait();
                // In list view, each entry shows the media id and the username before the caption.
                // Entry 0 matches the first of alice's posts as MediaBy returns them.
                Assert.StartsWith("[0] " + this.Server.State.MediaBy(new[] { Alice })[0].Id + " alice Sunset from the roof", Items(phone, "PhotoGrid")[0]);
            }
        }

        [Fact]
        public void FollowingAUserBringsTheirPostsHomeAndAPrivateOneGetsARequest()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // carol, from her comment on bob's post.
                phone.Tap("FeedList", 1, "carol");
                phone.Wait();
                Assert.Equal("ProfilePage", phone.Page.GetType().Name);
                // Carol has no followers in the seeded data, so the follow below moves the count
                // to 1.
                Assert.EndsWith(": 0 followers", Line(phone, "FollowersButton"));

                phone.Tap("FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, Carol));
                Assert.EndsWith(": 1 followers", Line(phone, "FollowersButton"));
                phone.Back();
                phone.Wait();
                // Back on Home, the feed reloads with carol's posts now included.
                Assert.Contains(Items(phone, "FeedList"), item => item.Contains("carol Night lights"));

                phone.Tap("FeedList", 1, "carol");
                phone.Wait();
                phone.Tap("UnfollowButton");
                phone.Wait();
                Assert.False(this.Server.State.IsFollowing(Alice, Carol));

                // The account turns private on the server while her profile is still open, so the
                // next Follow only records a request.
                this.Server.State.SetPrivate(Carol, true);
                phone.Tap("FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.HasRequestedFollow(Alice, Carol));
                Assert.EndsWith(": requested: True", Line(phone, "RequestedText"));
            }
        }

        [Fact]
        public void TheFollowersListFollowsBack()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenOwnProfile(phone);
                phone.Tap("FollowersButton");
                phone.Wait();
                Assert.Equal("FollowersFollowingPage", phone.Page.GetType().Name);
                // Each follower row lists both button captions, and the buttons are tapped by name
                // within a row.
                Assert.Equal(new[] { "[0] bob Bob Example Follow Unfollow", "[1] carol Carol Example Follow Unfollow" }, Items(phone, "FollowersList"));

                phone.Tap("FollowersList", 1, "FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, Carol));
                phone.Tap("FollowersList", 1, "UnfollowButton");
                phone.Wait();
                Assert.False(this.Server.State.IsFollowing(Alice, Carol));
            }
        }

        [Fact]
        public void EditingTheProfileSavesItAndShowsIt()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenOwnProfile(phone);
                phone.Tap("EditProfileButton");
                // The typed values are sent only when the app bar's Done is pressed, which also
                // returns to the main page.
                phone.Type("FullName", "Alice Lens");
                phone.Type("Website", "example.com/alice");
                phone.Type("Biography", "I take photos");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("MainPage", phone.Page.GetType().Name);
                Assert.EndsWith(": Alice Lens", Line(phone, "FullNameText"));
                Assert.EndsWith(": I take photos", Line(phone, "BiographyText"));
                UserRecord alice = this.Server.State.FindUser(Alice);
                // The website is stored exactly as typed, without a scheme being added.
                Assert.Equal("example.com/alice", alice.ExternalUrl);
                Assert.Equal("I take photos", alice.Biography);
            }
        }

        [Fact]
        public void TheAccountTurnsPrivateAndPublicAndThePasswordNeedsTheOldOne()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenOwnProfile(phone);
                phone.Tap("EditProfileButton");
                // The private switch is saved as soon as it is tapped, with no Done, so the
                // server's flag changes after each Wait.
                phone.Tap("PrivateBox");
                phone.Wait();
                Assert.True(this.Server.State.FindUser(Alice).IsPrivate);
                phone.Tap("PrivateBox");
                phone.Wait();
                Assert.False(this.Server.State.FindUser(Alice).IsPrivate);

                // A wrong current password leaves the stored password unchanged.
                phone.Type("CurrentPassword", "wrongpass");
                phone.Type("NewPassword", "newpass1");
                phone.Type("ConfirmPassword", "newpass1");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("alice123", this.Server.State.FindUser(Alice).Password);

                // Only the current password is retyped. The new and confirm fields still hold the
                // values from the refused attempt, so this Done changes the password.
                phone.Type("CurrentPassword", "alice123");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("newpass1", this.Server.State.FindUser(Alice).Password);
            }
        }

        [Fact]
        public void TheProfilePictureIsChangedFromTheLibraryAndRemoved()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenOwnProfile(phone);
                phone.Tap("ProfilePicture");
                phone.Tap("ChooseFromLibraryButton");
                phone.Wait();
                Assert.Equal("MainPage", phone.Page.GetType().Name);
                // Each change to the picture, a library pick or a removal, raises
                // ProfilePicVersion by one: 1 after the pick and 2 after the removal.
                Assert.Equal(1, this.Server.State.FindUser(Alice).ProfilePicVersion);

                phone.Tap("ProfilePicture");
                phone.Tap("RemovePhotoButton");
                phone.Wait();
                Assert.Equal(2, this.Server.State.FindUser(Alice).ProfilePicVersion);
            }
        }

        [Fact]
        public void LikedPostsPhotosOfYouTagOptionsAndRemovingOneself()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Open("/views/settingspage.xaml");
                // Entry 2 of the settings list opens the page of posts alice liked. The two Backs
                // that follow return to the main page.
                phone.Select("UserListBox", 2);
                phone.Wait();
                Assert.Equal("UserLikedPage", phone.Page.GetType().Name);
                Assert.Equal(new[] { "[0] Old bridge", "[1] Bike ride #weekend" }, Items(phone, "PhotoGrid"));
                phone.Back();
                phone.Back();

                OpenOwnProfile(phone);
                phone.Tap("PhotosOfYouButton");
                phone.Wait();
                Assert.Equal(new[] { "[0] Bike ride #weekend" }, Items(phone, "PhotoGrid"));

                phone.AppBar(StringLibrary.Photos_Of_You_Options);
                phone.Tap("AddManuallyButton");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                // The Photos of You options saved with Done turn on manual review of tags.
                Assert.True(this.Server.State.FindUser(Alice).UsertagReviewEnabled);

                string bike = this.Server.State.MediaBy(null).Single(m => m.CaptionText == "Bike ride #weekend").Id;
                phone.Tap("PhotoGrid", 0, "PhotoButton");
                phone.Wait();
                phone.Tap("TagOptionsButton");
                phone.Wait();
                // After the tag options open, the photo no longer counts as one of alice per
                // IsPhotoOf, while the removal below still has a tag to remove.
                Assert.False(this.Server.State.IsPhotoOf(Alice, bike));

                // A refused removal keeps the tag; the next one removes it.
                this.Server.State.FailNext("/api/v1/usertags/" + bike + "/remove/");
                phone.Tap("RemoveTagButton");
                phone.Wait();
                Assert.DoesNotContain("(disabled)", Line(phone, "RemoveTagButton"));
                phone.Tap("RemoveTagButton");
                phone.Wait();
                Assert.Null(this.Server.State.FindUserTag(bike, Alice));
                // After a successful removal, the tag record is gone and the button is disabled.
                Assert.EndsWith("(disabled)", Line(phone, "RemoveTagButton"));
            }
        }

        [Fact]
        public void TheProfileTabShowsTheServersCountsAfterAFollowAndAnUnfollow()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // No Wait follows these taps. The assertions check the following count the profile
                // tab shows after each return.
                OpenOwnProfile(phone);
                phone.Tap("HomeButton");
                phone.Tap("FeedList", 1, "carol");
                phone.Tap("FollowButton");
                phone.Back();
                OpenOwnProfile(phone);
                // The seeded one followed account plus carol.
                Assert.EndsWith(": 2 following", Line(phone, "FollowingButton"));

                phone.Tap("FollowingButton");
                phone.Tap("FollowingList", 0, "UnfollowButton");
                phone.Tap("FollowingList", 1, "UnfollowButton");
                phone.Back();
                // Both following rows were unfollowed, so the count drops to zero.
                Assert.EndsWith(": 0 following", Line(phone, "FollowingButton"));
            }
        }
    }
}
