/*
 * Tests the app's links to other networks and its Facebook-driven sign-up, password reset and
 * friend finding, each from a fresh server and phone store set up by FreshPhone. The helpers reach
 * the share settings from the Profile tab and fill the xAuth form that Twitter and Tumblr share.
 * They finish Facebook's login by navigating its browser to the OAuth dialog address. The e-mail
 * given there names which seeded Facebook account answers. Each test then checks the page shown,
 * the rows of a list, the app's SettingsModel, and the ApiServer's Networks and user records.
 */
using System;
using System.Linq;
using System.Windows;
using Ralrazo.Host;
using Ralrazo.Localization;
using Ralrazo.Server;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// The linked networks from the share settings, Facebook's settings, signing up and resetting a
    /// password with Facebook, and the Facebook friends who use the app, from the app's screen.
    /// </summary>
    public class NetworkTests : FreshPhone
    {
        /// <summary>
        /// Server pks of the three seeded users, passed to the server's follow and share-likes
        /// queries.
        /// </summary>
        private const long Alice = 1001;
        private const long Bob = 1002;
        private const long Carol = 1003;
        /// <summary>
        /// Redirect address placed in the Facebook dialog URL that FacebookSignIn navigates to.
        /// </summary>
        private const string RedirectUri = "http://photoapp.example/api/fb/authorize/";

        /// <summary>
        /// Unlike the feed tests' version, this skips any lines between the list header and its
        /// first "[" row before taking rows. A list with heading lines still yields its items, and
        /// the first line that is not a row ends them.
        /// </summary>
        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = Lines(phone);
            int start = Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            return lines.Skip(start + 1).SkipWhile(line => !line.StartsWith("[")).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        /// <summary>
        /// The Profile tab's app bar menu, settings, then its "Share settings" row.
        /// </summary>
        private static void OpenShareSettings(PhoneDriver phone)
        {
            // Pivot item 3 is the Profile tab, whose app bar offers Settings; row 0 of the
            // preferences list leads to the share settings.
            phone.Select("MainPivot", 3);
            phone.Wait();
            phone.AppBar(StringLibrary.AppBar_Settings);
            phone.Wait();
            phone.Select("PreferencesListBox", 0);
            phone.Wait();
            Assert.Equal("ShareSettingsPage", PageOf(phone));
        }

        /// <summary>
        /// The person signs in on the Facebook page's login form with this e-mail address.
        /// </summary>
        private static void FacebookSignIn(PhoneDriver phone, string email)
        {
            // Precondition: the Facebook page is up and its login browser shows email= with no
            // value. The e-mail then put in the dialog address picks the Facebook account that
            // signs in.
            Assert.Equal("FacebookPage", PageOf(phone));
            Assert.Contains("[email=]", Line(phone, "FacebookLoginWebBrowser"));
            phone.Browse("FacebookLoginWebBrowser", "https://www.facebook.com/dialog/oauth?app_id=x&redirect_uri=" + RedirectUri + "&email=" + email);
            phone.Wait();
        }

        /// <summary>
        /// Fills and submits the form the Twitter and Tumblr pages share; the caller checks which
        /// page it ends on.
        /// </summary>
        private static void SignInToXAuth(PhoneDriver phone, string username, string password)
        {
            phone.Type("Username", username);
            phone.Type("Password", password);
            phone.AppBar(StringLibrary.AppBar_Done);
            phone.Wait();
        }

        [Fact]
        public void TwitterAndTumblrLinkWithTheirNamesAndUnlinkClearsTheRow()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenShareSettings(phone);
                // Row 1 is Twitter and row 2 Tumblr; once linked, a row shows the linked account's
                // name.
                phone.Select("AccountsList", 1);
                Assert.Equal("TwitterPage", PageOf(phone));
                SignInToXAuth(phone, "alicetw", "secret1");
                Assert.Equal("ShareSettingsPage", PageOf(phone));
                Assert.Equal("[1] Twitter alicetw", Items(phone, "AccountsList")[1]);
                // The server records the linked account as following photoappofficial, so linking
                // does more than store a token.
                Assert.Contains("photoappofficial", this.Server.State.Networks.FindXAuthAccount("alicetw").Following);

                phone.Select("AccountsList", 2);
                Assert.Equal("TumblrPage", PageOf(phone));
                SignInToXAuth(phone, "alicetu", "secret2");
                Assert.Equal("[2] Tumblr alicetu", Items(phone, "AccountsList")[2]);
                Assert.Contains("http://blog.photo-app.example/", this.Server.State.Networks.FindXAuthAccount("alicetu").Following);

                // Selecting a linked row opens the unlink page instead of the sign-in page.
                phone.Select("AccountsList", 1);
                Assert.Equal("UnlinkAccountPage", PageOf(phone));
                phone.Tap("UnlinkButton");
                phone.Wait();
                Assert.Equal("ShareSettingsPage", PageOf(phone));
                Assert.Equal("[1] Twitter", Items(phone, "AccountsList")[1]);
                Assert.Equal("[2] Tumblr alicetu", Items(phone, "AccountsList")[2]);
                // Unlinking Twitter empties its token in the app settings and leaves Tumblr's link
                // as it was.
                Assert.Equal(string.Empty, App.SettingsModel.TwitterAccessToken);
            }
        }

        [Fact]
        public void AWrongTwitterOrTumblrPasswordShowsTheErrorAndLinksNothing()
        {
            // Creates alicetw with secret1 on the server first, so "wrong" fails as a bad password
            // for a known account.
            this.Server.State.Networks.XAuthSignIn("alicetw", "secret1");
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenShareSettings(phone);
                phone.Select("AccountsList", 1);
                SignInToXAuth(phone, "alicetw", "wrong");
                Assert.Equal("TwitterPage", PageOf(phone));
                // Twitter's failure is checked against a fixed English text, Tumblr's against the
                // app's string library.
                Assert.Equal("The user name or password is not right.", phone.Messages.Last());

                phone.Back();
                phone.Select("AccountsList", 2);
                SignInToXAuth(phone, "alicetw", "wrong");
                Assert.Equal("TumblrPage", PageOf(phone));
                Assert.Equal(StringLibrary.Tumblr_Auth_Error, phone.Messages.Last());

                phone.Back();
                // After both failures neither row shows a name, so nothing was linked.
                Assert.Equal("[1] Twitter", Items(phone, "AccountsList")[1]);
                Assert.Equal("[2] Tumblr", Items(phone, "AccountsList")[2]);
            }
        }

        [Fact]
        public void FacebookLinksFromTheShareSettingsAndItsUnlinkTellsTheServer()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenShareSettings(phone);
                phone.Select("AccountsList", 0);
                // SignedIn starts the phone answering OK, so the share-likes question that follows
                // the link is accepted and share likes end up on at the server.
                FacebookSignIn(phone, "alice.fb@example.com");

                // The share-likes question is answered OK.
                Assert.Contains(StringLibrary.Facebook_ShareLikesMessage, phone.Messages);
                Assert.Equal("ShareSettingsPage", PageOf(phone));
                // The Facebook row shows the linked account's display name.
                Assert.Equal("[0] Facebook Alice Fb", Items(phone, "AccountsList")[0]);
                FacebookAccountRecord account = this.Server.State.Networks.FindFacebookAccountByEmail("alice.fb@example.com");
                Assert.Equal(Alice, account.LinkedPk);
                Assert.True(this.Server.State.Networks.SharesLikes(Alice));

                phone.Select("AccountsList", 0);
                Assert.Equal("FacebookSettingsPage", PageOf(phone));
                phone.Tap("UnlinkButton");
                phone.Wait();
                Assert.Equal("ShareSettingsPage", PageOf(phone));
                Assert.Equal("[0] Facebook", Items(phone, "AccountsList")[0]);
                // The record was fetched before unlinking, so this check needs the server to have
                // changed that same record.
                Assert.Equal(0, account.LinkedPk);
                Assert.False(this.Server.State.Networks.SharesLikes(Alice));
            }
        }

        [Fact]
        public void FacebookSettingsTurnShareLikesOnAndOffAndPickAPage()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenShareSettings(phone);
                // Cancel answers the share-likes question after the Facebook sign-in, so share
                // likes start off; OK is restored before the settings page opens.
                phone.AutoAnswer = MessageBoxResult.Cancel;
                phone.Select("AccountsList", 0);
                FacebookSignIn(phone, "alice.fb@example.com");
                phone.AutoAnswer = MessageBoxResult.OK;
                Assert.False(this.Server.State.Networks.SharesLikes(Alice));

                phone.Select("AccountsList", 0);
                phone.Wait();
                // The settings page shows the Facebook name in lower case, unlike the capitalized
                // row in the accounts list.
                Assert.Equal("FacebookUserNameTextBlock [TextBlock]: alice fb", Line(phone, "FacebookUserNameTextBlock"));
                Assert.Contains("(unchecked)", Line(phone, "ShareLikesCheckBox"));
                Assert.DoesNotContain("(disabled)", Line(phone, "ShareLikesCheckBox"));
                // Each change of the check box reaches the server before the next step, checked
                // after each Wait.
                phone.Check("ShareLikesCheckBox", true);
                phone.Wait();
                Assert.True(this.Server.State.Networks.SharesLikes(Alice));
                phone.Check("ShareLikesCheckBox", false);
                phone.Wait();
                Assert.False(this.Server.State.Networks.SharesLikes(Alice));

                // Until a page is picked, sharing goes to the timeline; the pages list holds the
                // one page of alice's Facebook account.
                Assert.Equal("ShareLocationTextBlock [TextBlock]: Timeline (Default)", Line(phone, "ShareLocationTextBlock"));
                phone.Tap("ShareLocationButton");
                phone.Wait();
                Assert.Equal(new[] { "[0] Alice Fb's page" }, Items(phone, "PagesList"));
                phone.Tap("PagesList", 0, "PageRadioButton");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("FacebookSettingsPage", PageOf(phone));
                Assert.Equal("ShareLocationTextBlock [TextBlock]: Alice Fb's page", Line(phone, "ShareLocationTextBlock"));
                FacebookAccountRecord account = this.Server.State.Networks.FindFacebookAccountByEmail("alice.fb@example.com");
                // Picking the page stores both its id and its page access token in the app
                // settings, matching the server's record.
                Assert.Equal(account.PageId, App.SettingsModel.FacebookPageId);
                Assert.Equal(account.PageToken, App.SettingsModel.FacebookPageAccessToken);
            }
        }

        [Fact]
        public void FlickrFoursquareAndVKontakteSignInInTheBrowser()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                OpenShareSettings(phone);
                // Rows 3 to 5 show whether a token is held: False before any sign-in.
                Assert.Equal(new[] { "[3] Flickr False", "[4] Foursquare False", "[5] VKontakte False" }, Items(phone, "AccountsList").Skip(3));

                // Each select signs in through the browser and comes back to the share settings,
                // with no page check between them.
                phone.Select("AccountsList", 3);
                phone.Wait();
                phone.Select("AccountsList", 4);
                phone.Wait();
                phone.Select("AccountsList", 5);
                phone.Wait();
                Assert.Equal("ShareSettingsPage", PageOf(phone));
                Assert.Equal(new[] { "[3] Flickr True", "[4] Foursquare True", "[5] VKontakte True" }, Items(phone, "AccountsList").Skip(3));
                Assert.NotNull(this.Server.State.Networks.FindToken("flickr", App.SettingsModel.FlickrAccessToken));
                // Flickr's token comes with a secret, which the app must store alongside it.
                Assert.Equal(this.Server.State.Networks.FindToken("flickr", App.SettingsModel.FlickrAccessToken).Secret, App.SettingsModel.FlickrAccessTokenSecret);
                Assert.NotNull(this.Server.State.Networks.FindToken("foursquare", App.SettingsModel.FoursquareAccessToken));
                Assert.NotNull(this.Server.State.Networks.FindToken("vkontakte", App.SettingsModel.VKontakteAccessToken));

                // Selecting the linked Foursquare row reaches its unlink button, and the row goes
                // back to False.
                phone.Select("AccountsList", 4);
                phone.Tap("UnlinkButton");
                phone.Wait();
                Assert.Equal("[4] Foursquare False", Items(phone, "AccountsList")[4]);
            }
        }

        [Fact]
        public void FacebookSignUpSignsInTheAccountLinkedToFacebook()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("FacebookButton");
                phone.Wait();
                FacebookSignIn(phone, "bob@example.com");
                Assert.Equal("MainPage", PageOf(phone));
                Assert.Equal("bob", App.ApiModel.GetCurrentUserInfo().Username);
            }
        }

        [Fact]
        public void FacebookSignUpOfANewFacebookUserFillsInRegister()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("FacebookButton");
                phone.Wait();
                // No app user is linked to this Facebook account, so the register page opens
                // filled in with its e-mail and full name.
                FacebookSignIn(phone, "dave.smith@example.com");
                Assert.Equal("RegisterPage", PageOf(phone));
                Assert.Equal("Email [TextBox]: \"dave.smith@example.com\"", Line(phone, "Email"));
                Assert.Equal("FullName [TextBox]: \"Dave Smith\"", Line(phone, "FullName"));

                phone.Type("Username", "dave");
                phone.Type("Password", "dave1234");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("NuxFindFriendsPage", PageOf(phone));
                UserRecord dave = this.Server.State.FindUserByName("dave");
                Assert.Equal("Dave Smith", dave.FullName);
                FacebookAccountRecord account = this.Server.State.Networks.FindFacebookAccountByEmail("dave.smith@example.com");
                Assert.Equal(dave.Pk, account.LinkedPk);

                // The uploaded profile picture is the Facebook one: its figure and its background.
                byte[] facebook = Images.Avatar(long.Parse(account.Id), 160);
                foreach (double[] box in new[] { new[] { 0.45, 0.35, 0.55, 0.45 }, new[] { 0.0, 0.0, 0.1, 0.1 } })
                {
                    double[] expected = MeanColour(facebook, box[0], box[1], box[2], box[3]);
                    double[] uploaded = MeanColour(this.Server.State.Avatar(dave.Pk), box[0], box[1], box[2], box[3]);
                    for (int c = 0; c < 3; c++)
                    {
                        // Each mean channel may differ by up to 8 levels, so the pictures match
                        // without equal bytes. If the picture is 160 by 160, the first box covers
                        // x 72 to 87 and y 56 to 71, 256 pixels.
                        Assert.InRange(uploaded[c], expected[c] - 8, expected[c] + 8);
                    }
                }
            }
        }

        [Fact]
        public void APasswordIsResetThroughFacebook()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("SignInButton");
                // The reset goes through Facebook: signing in there with bob's Facebook e-mail
                // decides whose password is reset.
                phone.Tap("ForgotPasswordButton");
                phone.Tap("FacebookButton");
                phone.Wait();
                FacebookSignIn(phone, "bob@example.com");
                Assert.Equal("ResetPasswordPage", PageOf(phone));

                phone.Type("NewPasswordTextInputControl", "newpass99");
                phone.Type("ConfirmPasswordTextInputControl", "newpass99");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("MainPage", PageOf(phone));
                // The new password is checked on bob's server record after the app reaches the
                // main page.
                Assert.Equal("newpass99", this.Server.State.FindUser(Bob).Password);
            }
        }

        [Fact]
        public void FacebookFriendsWhoUseTheAppAreFollowedOneByOneOrAll()
        {
            // Alice starts out not following bob, so following him later cannot come from seeded
            // state.
            this.Server.State.Unfollow(Alice, Bob);
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("FindFacebookFriendsButton");
                phone.Wait();
                phone.Tap("FindFacebookFriendsButton");
                phone.Wait();
                FacebookSignIn(phone, "alice.fb@example.com");
                Assert.Equal("FacebookFriendsPage", PageOf(phone));
                // Both friends who use the app are listed, each row with Follow and Unfollow text.
                Assert.Equal(new[] { "[0] bob Follow Unfollow", "[1] carol Follow Unfollow" }, Items(phone, "FollowFriendsList"));

                // Following carol alone must leave bob unfollowed, so one row's follow changes one
                // user only.
                phone.Tap("FollowFriendsList", 1, "FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, Carol));
                Assert.False(this.Server.State.IsFollowing(Alice, Bob));

                // Follow all then follows bob as well.
                phone.AppBar(StringLibrary.AppBar_FollowAll);
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(Alice, Bob));
            }
        }

        [Fact]
        public void TheNewFacebookUserFollowsFriendsOnTheFindFriendsStep()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("FacebookButton");
                phone.Wait();
                FacebookSignIn(phone, "dave.smith@example.com");
                phone.Type("Username", "dave");
                phone.Type("Password", "dave1234");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("NuxFindFriendsPage", PageOf(phone));
                // The new user's find-friends step lists bob and carol, each with a Follow button.
                Assert.Equal(new[] { "[0] bob Follow", "[1] carol Follow" }, Items(phone, "ListSelector"));

                long dave = this.Server.State.FindUserByName("dave").Pk;
                phone.Tap("ListSelector", 0, "FollowButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(dave, Bob));
                Assert.False(this.Server.State.IsFollowing(dave, Carol));

                // After bob is followed from his row, Follow all also follows carol.
                phone.Tap("FollowAllButton");
                phone.Wait();
                Assert.True(this.Server.State.IsFollowing(dave, Carol));
            }
        }
    }
}
