/*
 * Each test starts the app through PhoneDriver, acts on its screen by tapping and signing in, and
 * asserts which page shows and which messages appeared. The last test checks that a session from
 * one start is still there on the next.
 */
using System.Linq;
using System.Windows;
using Ralrazo.Host;
using Ralrazo.Localization;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// The app as the phone starts it, driven from its screen.
    /// </summary>
    public class StartTests : FreshPhone
    {
        [Fact]
        public void AFreshStartShowsTheWelcomePage()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                // The screen is read once, and the button names are matched as substrings of that
                // text.
                string screen = phone.Screen();

                Assert.Equal("WelcomePage", PageOf(phone));
                Assert.Contains("RegisterButton", screen);
                Assert.Contains("SignInButton", screen);
                Assert.Contains("FacebookButton", screen);
            }
        }

        [Fact]
        public void SignInFromTheScreenOpensTheMainPageAndRefusesWhatTheServerRefuses()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("SignInButton");
                Assert.Equal("SignInPage", PageOf(phone));

                // An empty username must bring up the localized dialog text, while the wrong
                // password below expects a literal message.
                SignIn(phone, string.Empty, "alice123");
                Assert.Equal(StringLibrary.SignInNative_Dialog_NoUsername, phone.Messages.Last());

                SignIn(phone, "alice", "wrong");
                Assert.Equal("The password you entered is incorrect. Please try again.", phone.Messages.Last());
                // A refused sign-in must leave the app on the sign-in page.
                Assert.Equal("SignInPage", PageOf(phone));

                SignIn(phone, "alice", "alice123");
                Assert.Equal("MainPage", PageOf(phone));
            }
        }

        [Fact]
        public void TheNextStartOpensTheMainPageWithTheSavedSession()
        {
            using (PhoneDriver phone = SignedIn("bob", "bob12345"))
            {
                // The first phone is closed before NewStart so that the second start can find what
                // the signed-in session left behind.
                phone.Close();
            }

            NewStart();
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                Assert.Equal("MainPage", PageOf(phone));
            }
        }
    }
}
