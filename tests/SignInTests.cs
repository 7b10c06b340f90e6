using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.WebUtilities;
using QuaraNo.Cms.OAuth.Client;
using QuaraNo.Cms.OAuth.Client.Facebook;
using QuaraNo.Cms.OAuth.Client.Google;
using QuaraNo.Cms.OAuth.Client.LinkedIn;
using Xunit;

namespace OAuthClientTests
{
    public class SignInTests
    {
        /// <summary>
        /// These names feed the theories; Client maps any name other than facebook or google to
        /// LinkedIn.
        /// </summary>
        public static TheoryData<string> Providers => new TheoryData<string> { "facebook", "google", "linkedin" };

        private static OAuthClient Client(string provider)
        {
            switch (provider)
            {
                case "facebook": return SignIn.App(new FacebookApi());
                case "google": return SignIn.App(new GoogleApi());
                default: return SignIn.App(new LinkedIn());
            }
        }

        [Theory]
        [MemberData(nameof(Providers))]
        public void CodeExchangeGivesAccountAndAvatar(string provider)
        {
            var standIn = SignIn.StandIn();
            OAuthClient client = Client(provider);
            var request = SignIn.Consent(client.AuthorizeUrl(new List<OAuthScope> { OAuthScope.SignIn, OAuthScope.Email }, "state"));
            Assert.True(client.IsAuthorizationResponse(request));
            Assert.Equal("state", request["state"]);

            Assert.True(client.GetAccessToken(request));
            string[] account;
            // Each provider returns its own account model. LinkedIn's name comes in two parts, so
            // they are joined with a space to match "Ada Lovelace".
            switch (client.GetAccountInfo())
            {
                case FacebookAccountModel facebook: account = new[] { facebook.id, facebook.name, facebook.email }; break;
                case GoogleAccountModel google: account = new[] { google.id, google.name, google.email }; break;
                case LinkedInPeopleModel linkedIn: account = new[] { linkedIn.id, linkedIn.firstName + " " + linkedIn.lastName, linkedIn.emailAddress }; break;
                default: throw new Exception("No account info");
            }
            Assert.Equal(new[] { standIn.PersonId, "Ada Lovelace", "ada@example.org" }, account);

            FileInfo avatar = client.GetAvatar();
            Assert.Contains(standIn.PersonId, File.ReadAllText(avatar.FullName));
        }

        [Fact]
        public void GoogleOfflineAccessRefreshesExpiredToken()
        {
            var standIn = SignIn.StandIn();
            // A lifetime of 1 followed by the 1100 ms sleep lets the token expire within the test,
            // after which AccessToken reads null.
            standIn.TokenLifetime = 1;
            var google = SignIn.App(new GoogleApi());
            // AccessTypeOffline is asked so that the exchange also yields a refresh token; the
            // state is null here.
            google.GetAccessToken(SignIn.Consent(google.AuthorizeUrl(new List<GoogleApiScope> { GoogleApiScope.Profile, GoogleApiScope.AccessTypeOffline }, null)));
            string first = google.AccessToken;
            Assert.NotNull(first);
            Assert.NotNull(google.RefreshToken);

            Thread.Sleep(1100);
            Assert.Null(google.AccessToken);
            // Refreshing must give a different access token, and account reads must work with it.
            Assert.True(google.GetRefreshToken(google.RefreshToken));
            Assert.NotNull(google.AccessToken);
            Assert.NotEqual(first, google.AccessToken);
            Assert.Equal("Ada Lovelace", ((GoogleAccountModel)google.GetAccountInfo()).name);
        }

        [Theory]
        [MemberData(nameof(Providers))]
        public void CodeNotIssuedGivesNoToken(string provider)
        {
            SignIn.StandIn();
            OAuthClient client = Client(provider);
            client.AuthorizeUrl(OAuthScope.SignIn);
            Assert.False(client.GetAccessToken(QueryHelpers.ParseQuery("?code=made-up")));
            // With no token, account info comes back null rather than throwing.
            Assert.Null(client.GetAccountInfo());
        }

        [Fact]
        public void ErrorPaths()
        {
            SignIn.StandIn();
            // Facebook's account carries no e-mail address unless Email was asked.
            var facebook = SignIn.As(new FacebookApi(), OAuthScope.SignIn);
            var account = (FacebookAccountModel)facebook.GetAccountInfo();
            Assert.Equal("Ada Lovelace", account.name);
            Assert.Null(account.email);
            // Email combined with SignIn in one value asks for and reads the e-mail address.
            facebook = SignIn.As(new FacebookApi(), OAuthScope.Email | OAuthScope.SignIn);
            Assert.Equal("ada@example.org", ((FacebookAccountModel)facebook.GetAccountInfo()).email);

            // Without a token, Google's and LinkedIn's GetAvatar throw.
            Assert.Equal("No account info", Assert.Throws<Exception>(() => SignIn.App(new GoogleApi()).GetAvatar()).Message);
            Assert.Equal("No account info", Assert.Throws<Exception>(() => SignIn.App(new LinkedIn()).GetAvatar()).Message);

            // A refresh token the provider did not issue gives no access token.
            var google = SignIn.As(new GoogleApi(), OAuthScope.SignIn);
            // As gave an access token first, so the null afterwards shows the failed refresh
            // leaves none.
            Assert.False(google.GetRefreshToken("made-up"));
            Assert.Null(google.AccessToken);
        }
    }
}
