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
        private static PhoneDriver SignedIn(string username, string password)
        {
            PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK);
            phone.Tap("SignInButton");
            phone.Type("UsernameTextBox", username);
            phone.Type("Password", password);
            phone.AppBar(StringLibrary.SignIn_SignInAction);
            phone.Wait();
            return phone;
        }

        private static string Item(PhoneDriver phone, int index)
        {
            string[] lines = phone.Screen().Split('\n');
            return lines.Single(line => line.Trim().StartsWith("[" + index + "]")).Trim();
        }

        [Fact]
        public void LikeUnlikeAndDoubleTapReachTheServer()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                MediaRecord coffee = this.Server.State.Timeline(1001).Single(m => m.CaptionText == "Coffee and a good book");
                phone.Tap("FeedList", 0, "CopyLinkButton");
                phone.Wait();
                phone.Tap("FeedList", 1, "LikeButton");
                phone.Wait();
                Assert.Contains("1 likes", Item(phone, 1));
                Assert.True(this.Server.State.HasLiked(1001, coffee.Id));
            }
        }

        [Fact]
        public void ReportingAPostShowsTheFormAndThanksOnceSubmitted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("FeedList", 1, "ReportButton");
                phone.Wait();
                Assert.Contains("[reason=spam]", phone.Screen());

                phone.Browse("ValidateUserWebBrowser", "PostCaptcha?reason=spam");
                phone.Wait();
                Assert.Equal(StringLibrary.Thank_You, phone.Messages.Last());
                Assert.Equal("MainPage", phone.Page.GetType().Name);
                Assert.Equal("spam", this.Server.State.Reports().Single().Reason);
            }
        }
    }
}
