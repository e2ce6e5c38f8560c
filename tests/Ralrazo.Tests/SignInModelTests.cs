using System;
using System.Threading;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.Utilities;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// Sign in, the saved session and sign out, through the model as SignInViewModel drives it.
    /// </summary>
    public class SignInModelTests : FreshPhone
    {
        private static LoginResponse Login(ConcreteRalrazoModel model, string username, string password, out Exception error)
        {
            LoginResponse result = null;
            Exception failure = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                model.Login(new WebClientHelper(), username, password, (response, e) =>
                {
                    result = response;
                    failure = e;
                    done.Set();
                });
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            }

            error = failure;
            return result;
        }

        [Fact]
        public void SignInWithASeededUserAuthenticatesAndRaisesUserLogin()
        {
            ConcreteRalrazoModel model = NewModel();
            int logins = 0;
            model.UserLogin += (sender, args) => logins++;

            Exception error;
            LoginResponse response = Login(model, "alice", "alice123", out error);

            Assert.Null(error);
            Assert.True(response.IsValid);
            Assert.True(model.IsAuthenticated);
            Assert.Equal(1, logins);
            Assert.Equal("alice", model.GetCurrentUserInfo().Username);
        }

        [Fact]
        public void AWrongPasswordBringsTheServersMessageAndSignsNobodyIn()
        {
            ConcreteRalrazoModel model = NewModel();
            int logins = 0;
            model.UserLogin += (sender, args) => logins++;

            Exception error;
            LoginResponse response = Login(model, "alice", "wrong", out error);

            Assert.False(response.IsValid);
            Assert.Equal("The password you entered is incorrect. Please try again.", response.Message);
            Assert.False(model.IsAuthenticated);
            Assert.Equal(0, logins);
        }

        [Fact]
        public void TheNextStartFindsTheSavedSession()
        {
            Exception error;
            Login(NewModel(), "bob", "bob12345", out error);

            NewStart();
            ConcreteRalrazoModel model = NewModel();

            Assert.True(model.IsAuthenticated);
            Assert.Equal("bob", model.GetCurrentUserInfo().Username);
        }

        [Fact]
        public void SignOutEndsTheSessionAndRaisesUserLogout()
        {
            ConcreteRalrazoModel model = NewModel();
            Exception error;
            Login(model, "carol", "carol123", out error);
            int logouts = 0;
            model.UserLogout += (sender, args) => logouts++;

            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                model.Logout((response, e) => done.Set());
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            }

            model.LogoutLocally();

            Assert.False(model.IsAuthenticated);
            Assert.Equal(1, logouts);
            NewStart();
            Assert.False(NewModel().IsAuthenticated);
        }
    }
}
