using System.Collections.Generic;
using System.Net.Http;
using Microsoft.AspNetCore.WebUtilities;
using OAuthStandIn;
using QuaraNo.Cms.OAuth.Client;
using QuaraNo.Common.Uri;
using Xunit;

// The tests share UriExtensions.HttpClient, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OAuthClientTests
{
    /// <summary>
    /// Points the library at a new stand-in and signs a client in as the web site would.
    /// </summary>
    public static class SignIn
    {
        public const string Redirect = "https://cms.example.org/sign-in?site=a b";

        public static ProviderStandIn StandIn(Dictionary<uint, string> companies = null)
        {
            var standIn = new ProviderStandIn("app&id", "app-secret", "Ada Lovelace", "ada@example.org", companies);
            UriExtensions.HttpClient = new HttpClient(standIn);
            return standIn;
        }

        public static T App<T>(T client) where T : OAuthClientBase
        {
            client.AppID = "app&id";
            client.AppSecret = "app-secret";
            client.AuthorizationRedirectUrl = Redirect;
            return client;
        }

        /// <summary>
        /// The query of the redirect the provider answers the sign-in URL with.
        /// </summary>
        public static Dictionary<string, Microsoft.Extensions.Primitives.StringValues> Consent(string authorizeUrl)
        {
            return QueryHelpers.ParseQuery(UriExtensions.HttpClient.GetAsync(authorizeUrl).Result.Headers.Location.Query);
        }

        public static T As<T>(T client, params OAuthScope[] scope) where T : OAuthClientBase, OAuthClient
        {
            App(client).GetAccessToken(Consent(client.AuthorizeUrl(new List<OAuthScope>(scope), "state")));
            return client;
        }
    }
}
