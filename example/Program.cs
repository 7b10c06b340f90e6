// The web site's part of a sign-in, against the providers' stand-in in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using OAuthStandIn;
using QuaraNo.Cms.OAuth.Client;
using QuaraNo.Cms.OAuth.Client.Facebook;
using QuaraNo.Cms.OAuth.Client.Google;
using QuaraNo.Cms.OAuth.Client.LinkedIn;
using QuaraNo.Common.Uri;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- \"<name>\" <email>");
    return 1;
}
UriExtensions.HttpClient = new HttpClient(new ProviderStandIn("example-app", "example-secret", args[0], args[1]));

foreach (OAuthClientBase client in new OAuthClientBase[] { new FacebookApi(), new GoogleApi(), new LinkedIn() })
{
    client.AppID = "example-app";
    client.AppSecret = "example-secret";
    client.AuthorizationRedirectUrl = "https://cms.example.org/sign-in";
    // AuthorizeUrl and the token calls are not on OAuthClientBase, so the cast is needed. It
    // throws InvalidCastException for a client that is not an OAuthClient.
    OAuthClient oauth = (OAuthClient)client;

    string url = oauth.AuthorizeUrl(new List<OAuthScope> { OAuthScope.SignIn, OAuthScope.Email }, "example");
    Console.WriteLine($"{client.GetType().Name}: sign in at {url}");
    // The person consents at once; the provider sends the browser back to the redirect URL.
    Uri redirect = UriExtensions.HttpClient.GetAsync(url).Result.Headers.Location;
    // When the answer has no Location, for example a 400, the query is null. ParseQuery then gives
    // an empty set, and the check below ends the run with 1.
    var request = QueryHelpers.ParseQuery(redirect?.Query);
    if (!oauth.IsAuthorizationResponse(request))
    {
        Console.WriteLine($"  no authorization response: {redirect}");
        return 1;
    }
    Console.WriteLine($"  token: {(oauth.GetAccessToken(request) ? "received" : "none")}");
    Console.WriteLine($"  account: {JsonConvert.SerializeObject(oauth.GetAccountInfo())}");
    FileInfo avatar = oauth.GetAvatar();
    Console.WriteLine($"  avatar: {avatar?.FullName} ({avatar?.Length ?? 0} bytes)");
}
return 0;
