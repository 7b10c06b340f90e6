/*
 * These tests check the authorization URL each client builds, by parsing its query back into keys.
 * They cover which scope names each provider asks for and in what order, when state and
 * access_type are sent or left out, and whether client_id and redirect_uri survive escaping. The
 * last test checks that every client counts a callback as an authorization response only when it
 * holds a non-empty code.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using QuaraNo.Cms.OAuth.Client;
using QuaraNo.Cms.OAuth.Client.Facebook;
using QuaraNo.Cms.OAuth.Client.Google;
using QuaraNo.Cms.OAuth.Client.LinkedIn;
using Xunit;

namespace OAuthClientTests
{
    public class AuthorizeUrlTests
    {
        /// <summary>
        /// ParseQuery undoes the percent-escaping, so the asserts compare plain values such as
        /// "s&amp;t".
        /// </summary>
        private static Dictionary<string, StringValues> Query(string url)
        {
            return QueryHelpers.ParseQuery(new System.Uri(url).Query);
        }

        [Fact]
        public void FacebookLeavesOutScopeForSignInAloneAndEmptyState()
        {
            var facebook = SignIn.App(new FacebookApi());
            // Facebook sends no scope parameter for SignIn alone, and no state key when no state
            // is given.
            var signIn = Query(facebook.AuthorizeUrl(OAuthScope.SignIn));
            Assert.False(signIn.ContainsKey("scope"));
            Assert.False(signIn.ContainsKey("state"));
            // "app&id" comes back whole, so the ampersand was escaped in the URL rather than
            // splitting the query.
            Assert.Equal("app&id", signIn["client_id"]);
            Assert.Equal(SignIn.Redirect, signIn["redirect_uri"]);

            var both = Query(facebook.AuthorizeUrl(new List<OAuthScope> { OAuthScope.SignIn, OAuthScope.Email }, "s&t"));
            Assert.Equal("email", both["scope"]);
            Assert.Equal("s&t", both["state"]);
            // Called with only a state, even an empty one, Facebook asks for email.
            Assert.Equal("email", Query(facebook.AuthorizeUrl(""))["scope"]);
        }

        [Fact]
        public void GoogleAsksProfileForSignInAndEmailProfileForBoth()
        {
            var google = SignIn.App(new GoogleApi());
            var signIn = Query(google.AuthorizeUrl(OAuthScope.SignIn));
            Assert.Equal("profile", signIn["scope"]);
            Assert.Equal("code", signIn["response_type"]);
            Assert.False(signIn.ContainsKey("state"));
            Assert.False(signIn.ContainsKey("access_type"));

            var both = Query(google.AuthorizeUrl(new List<OAuthScope> { OAuthScope.SignIn, OAuthScope.Email }, "s"));
            Assert.Equal("profile email", both["scope"]);
            Assert.Equal("s", both["state"]);
            Assert.Equal("app&id", both["client_id"]);
            Assert.Equal(SignIn.Redirect, both["redirect_uri"]);
            Assert.Equal("profile email", Query(google.AuthorizeUrl("s"))["scope"]);
            // The list keeps its order ("profile email"). The combined flags come out email first.
            Assert.Equal("email profile", Query(google.AuthorizeUrl(OAuthScope.Email | OAuthScope.SignIn))["scope"]);
        }

        [Fact]
        public void GoogleAddsOfflineAccessOnlyForAccessTypeOffline()
        {
            var google = SignIn.App(new GoogleApi());
            // AccessTypeOffline becomes access_type=offline rather than a scope, so afterwards
            // ScopeList holds only the calendar URL.
            var offline = Query(google.AuthorizeUrl(new List<GoogleApiScope> { GoogleApiScope.Calendar, GoogleApiScope.AccessTypeOffline }));
            Assert.Equal("offline", offline["access_type"]);
            Assert.Equal("https://www.googleapis.com/auth/calendar", offline["scope"]);
            Assert.Equal(new List<string> { "https://www.googleapis.com/auth/calendar" }, google.ScopeList);
            Assert.False(Query(google.AuthorizeUrl(new List<GoogleApiScope> { GoogleApiScope.Calendar }, "s")).ContainsKey("access_type"));
        }

        [Fact]
        public void LinkedInSendsStateEvenWhenNull()
        {
            var linkedIn = SignIn.App(new LinkedIn());
            var signIn = Query(linkedIn.AuthorizeUrl(OAuthScope.SignIn));
            Assert.True(signIn.ContainsKey("state"));
            // Unlike Facebook and Google, LinkedIn always sends state, as an empty value when none
            // is given.
            Assert.Equal("", signIn["state"]);
            Assert.Equal("r_basicprofile", signIn["scope"]);

            var both = Query(linkedIn.AuthorizeUrl(new List<OAuthScope> { OAuthScope.SignIn, OAuthScope.Email }, "s&t"));
            Assert.Equal("r_basicprofile r_emailaddress", both["scope"]);
            Assert.Equal("s&t", both["state"]);
            Assert.Equal(SignIn.Redirect, both["redirect_uri"]);
            Assert.Equal("r_emailaddress r_basicprofile", Query(linkedIn.AuthorizeUrl(OAuthScope.Email | OAuthScope.SignIn))["scope"]);
            // Setting CurrentScope changes what the state-only overload asks for, as the next
            // assert shows.
            linkedIn.CurrentScope = new List<LinkedInScope> { LinkedInScope.Share, LinkedInScope.CompanyAdmin };
            Assert.Equal("w_share rw_company_admin", Query(linkedIn.AuthorizeUrl("s"))["scope"]);
        }

        public static TheoryData<OAuthClient> Clients => new TheoryData<OAuthClient> { new FacebookApi(), new GoogleApi(), new LinkedIn() };

        [Theory]
        [MemberData(nameof(Clients))]
        public void AuthorizationResponseNeedsNonEmptyCode(OAuthClient client)
        {
            // A callback counts only with a non-empty code. An empty code, or an error callback
            // with no code at all, does not.
            Assert.True(client.IsAuthorizationResponse(QueryHelpers.ParseQuery("?code=abc&state=s")));
            Assert.False(client.IsAuthorizationResponse(QueryHelpers.ParseQuery("?code=&state=s")));
            Assert.False(client.IsAuthorizationResponse(QueryHelpers.ParseQuery("?error=access_denied")));
        }
    }
}
