/*
 * Drives the account screens end to end and then checks what the test server stored. Each test
 * starts a PhoneDriver, taps and types by control name, reads the rendered screen as text, and
 * asserts on the page reached, the messages shown and the server's records. Tests that need a
 * second launch close the first phone, call NewStart and start another, so what must outlast a run
 * (a reset link, a sign-out) is what gets checked.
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
    /// Register, forgot password, the checkpoint and sign out, from the app's screen.
    /// </summary>
    public class AccountTests : FreshPhone
    {
        private static string CheckName(PhoneDriver phone, string username)
        {
            // The name is checked when the user leaves its field.
            phone.Tap("Username");
            phone.Type("Username", username);
            phone.Tap("Password");
            // The screen renders one control per line as name, colon, value; Single fails the test
            // if the availability line is missing or appears twice.
            return phone.Screen().Split('\n').Single(line => line.Contains("UserNameAvailability")).Trim();
        }

        [Fact]
        public void RegisterChecksTheNameRefusesAShortPasswordAndCreatesTheAccount()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("RegisterButton");
                // alice is an existing account, so her name is reported unavailable; the assert
                // matches the localized label after the colon.
                Assert.EndsWith(": " + StringLibrary.Register_Label_UsernameUnavailable, CheckName(phone, "alice"));
                Assert.EndsWith(": " + StringLibrary.Register_Label_UsernameAvailable, CheckName(phone, "newbie"));

                // Three letters are refused with the too-short error and the page stays put; the
                // six-letter password typed below is accepted.
                phone.Type("Password", "abc");
                phone.Type("Email", "newbie@example.com");
                phone.AppBar(StringLibrary.AppBar_Done);
                Assert.Equal(StringLibrary.ERROR_ChangePassword_PasswordTooShort, phone.Messages.Last());
                Assert.Equal("RegisterPage", PageOf(phone));

                // The picture is taken with the camera.
                phone.Tap("ChangeProfilePicCamera");
                // The camera shot must finish before the form is submitted; the record's
                // ProfilePicVersion of 1 checked at the end depends on it.
                phone.Wait();
                phone.Type("Password", "abcdef");
                phone.AppBar(StringLibrary.AppBar_Done);
                Assert.Equal("OptionalRegisterPage", PageOf(phone));

                phone.Type("FullName", "New Bie");
                phone.Type("Phone", "555 1234");
                phone.AppBar(StringLibrary.AppBar_Done);
                Assert.Equal("NuxFindFriendsPage", PageOf(phone));
                // The account exists once the optional page is done, and its record holds the full
                // name and phone typed there.
                UserRecord user = this.Server.State.FindUserByName("newbie");
                Assert.Equal("New Bie", user.FullName);
                Assert.Equal("555 1234", user.PhoneNumber);
                Assert.Equal(1, user.ProfilePicVersion);
            }
        }

        [Fact]
        public void ForgotPasswordSendsTheLinkAndTheLinkSetsANewPassword()
        {
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.Tap("SignInButton");
                phone.Tap("ForgotPasswordButton");
                phone.Tap("UsernameEmailButton");
                phone.Type("UsernameEmailTextBoxControl", "alice@example.com");
                phone.Tap("FindButton");
                // Finding the account by its e-mail opens the reset page for that user.
                Assert.Equal("ProfileResetPasswordPage", PageOf(phone));

                phone.Tap("SendEmailButton");
                Assert.Equal(StringLibrary.ResetPassword_Button_ResetEmailSentDescription, phone.Messages.Last());
                Assert.Equal("WelcomePage", PageOf(phone));
                // Closing here lets the link be opened on a fresh launch, as a phone would when
                // the link is tapped in mail.
                phone.Close();
            }

            // The link is opened from the e-mail: the phone starts the app and hands it the link.
            string link = this.Server.State.LastResetLink("alice");
            // The link is read from the server's state, so a null here means the send never
            // reached the server.
            Assert.NotNull(link);
            NewStart();
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                // Open hands the link to the app as a navigation, which lands on the reset page.
                phone.Open(link);
                Assert.Equal("ResetPasswordPage", PageOf(phone));
                phone.Type("NewPasswordTextInputControl", "newpass1");
                // The two entries differ, so Done is refused and the page stays.
                phone.Type("ConfirmPasswordTextInputControl", "newpass2");
                phone.AppBar(StringLibrary.AppBar_Done);
                Assert.Equal(StringLibrary.ERROR_ChangePassword_PasswordsDoNotMatch, phone.Messages.Last());
                Assert.Equal("ResetPasswordPage", PageOf(phone));

                phone.Type("ConfirmPasswordTextInputControl", "newpass1");
                phone.AppBar(StringLibrary.AppBar_Done);
                // With matching entries the new password is stored and the user lands on the main
                // page.
                Assert.Equal("MainPage", PageOf(phone));
                Assert.Equal("newpass1", this.Server.State.FindUserByName("alice").Password);
            }
        }

        [Fact]
        public void ACheckpointShowsTheFormAndThePassedFormRunsTheCallAgain()
        {
            using (PhoneDriver phone = SignedIn("bob", "bob12345"))
            {
                // True means bob was flagged; the very next call, loading the news, lands on the
                // validation page.
                Assert.True(this.Server.State.MarkCheckpoint("bob"));

                phone.Tap("NewsButton");
                Assert.Equal("ValidateUserPage", PageOf(phone));

                string code = this.Server.State.CheckpointCode(1002);
                // The server's own code is posted as the answer through the page's browser; the
                // checkpoint is then cleared and the app returns to the main page.
                phone.Browse("ValidateUserWebBrowser", "PostCaptcha?next=&answer=" + code);
                Assert.Equal("MainPage", PageOf(phone));
                Assert.False(this.Server.State.IsAtCheckpoint(1002));
            }
        }

        [Fact]
        public void SignOutFromSettingsShowsTheWelcomePageAndTheNextStartStaysSignedOut()
        {
            using (PhoneDriver phone = SignedIn("carol", "carol123"))
            {
                Assert.Equal("MainPage", PageOf(phone));

                phone.Open("/views/settingspage.xaml");
                // The settings entry at index 4 signs out, as the welcome page that follows shows.
                phone.Select("UserListBox", 4);
                Assert.Equal("WelcomePage", PageOf(phone));
                phone.Close();
            }

            // A launch with no sign-in shows the welcome page, so the sign-out was kept across
            // runs.
            NewStart();
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                Assert.Equal("WelcomePage", PageOf(phone));
            }
        }
    }
}
