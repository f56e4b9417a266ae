using System;
using LdapAuthentication;
using Meltaza.Ldap;
using Novell.Directory.Ldap;
using Xunit;

namespace meltaza.Tests
{
    /// <summary>Start, sign in, sign out, resume; and the LDAP client's errors.</summary>
    public class SignInTests
    {
        [Fact]
        public void StartShowsTheLoadingPageThenTheLoginPage()
        {
            var session = new AppSession();

            Assert.Contains("(LoadingPage)", session.Screen);
            // The loading page comes first, and the last page header shown must be the login
            // page's.
            Assert.EndsWith("(LoginPage)", AppSession.Line(session.Screen, "=="));
            Assert.Null(App.Connection);
        }

        [Theory]
        [InlineData("rbSimplePlain")]
        [InlineData("rbSimpleSSL")]
        [InlineData("rbDigestPlain")]
        [InlineData("rbDigestSSL")]
        public void EachModeSignsInAndOpensTheComputersPage(string mode)
        {
            var session = new AppSession();

            var screen = session.SignIn(mode);

            Assert.Contains("(ComputersPage)", screen);
            Assert.True(App.Connection.Connected);
            Assert.Equal("dc=meltaza,dc=test", App.LoginViewModel.BaseSchema);
            Assert.Equal(800, App.MaxPageSize);
        }

        [Fact]
        public void AWrongPasswordShowsAnAlertAndStaysOnTheLoginPage()
        {
            var session = new AppSession();

            var screen = session.SignIn(password: "wrong");

            Assert.Contains("ALERT Error: ", screen);
            Assert.Contains("(LoginPage)", screen);
            // A failed bind must leave no connection in App.
            Assert.Null(App.Connection);
        }

        [Fact]
        public void OutSignsOutAndShowsTheLoginPage()
        {
            var session = new AppSession();
            session.SignIn("rbDigestSSL");
            // The old connection is kept so the test can check it was closed, not only dropped
            // from App.
            var connection = App.Connection;

            var screen = session.Do("tap Out");

            Assert.Contains("(LoginPage)", screen);
            Assert.Null(App.Connection);
            Assert.False(connection.Connected);
        }

        [Fact]
        public void ResumeSignsInAgainWhenTheServerClosedTheConnection()
        {
            var session = new AppSession();
            session.SignIn();
            session.Do("sleep");
            // Restarting the directory ends the connection on the server side, so the app reports
            // that it is no longer signed in before resume.
            AppSession.RestartDirectory();
            Assert.False(App.IsUserLoggedIn());

            session.Do("resume");
            var screen = session.Do("type SearchBar PC01", "search");

            // After resume the app must be signed in again and its search must work.
            Assert.True(App.IsUserLoggedIn());
            Assert.Contains("label: PC01", screen);
        }

        [Fact]
        public void TheClientRefusesAnUntrustedCertificateAndAMalformedFilter()
        {
            new AppSession();
            var model = new adsignify.ViewModels.LoginViewModel { Username = AppSession.User, Password = AppSession.Password, Host = "127.0.0.2", Simple_IsSSL = true };

            var untrusted = Assert.Throws<LdapException>(() => LdapLogin.Login(model));
            Assert.Contains("TLS", untrusted.Message);

            model.Host = "127.0.0.1";
            LdapLogin.Login(model);
            // The negation in this filter has no parentheses around it, so the search must throw.
            var malformed = Assert.Throws<LdapException>(() => App.Connection.Search(App.LoginViewModel.BaseSchema, LdapConnection.ScopeSub,
                "(&(objectClass=computer)!userAccountControl:1.2.840.113556.1.4.803:=2)", null, false, null));
            Assert.Equal(LdapException.FilterError, malformed.ResultCode);
            // With "PC0" and 0 it expects two computers, just as the screen search in segment 0
            // lists PC01 and PC02.
            Assert.Equal(2, ActiveDirectoryService.FindComputers("PC0", 0).Count);
        }
    }
}
