// Stand-in for the Facebook, Google and LinkedIn servers, which can't be reached here. It is an
// HttpMessageHandler that answers the endpoints the library calls from in-memory state: one app
// (client id and secret) and one person signed in at the provider, who consents at once and
// administers the LinkedIn companies given to the constructor. Codes and tokens are new random
// strings it remembers and checks; what is posted is kept in Posts, Events, Activities and Shares.
// Not part of the library: the example and the tests compile it in and set
// UriExtensions.HttpClient to new HttpClient(standIn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OAuthStandIn
{
    public class ProviderStandIn : HttpMessageHandler
    {
        private class Grant
        {
            public string Provider, RedirectUri, Scope;
            public bool Offline;
        }

        private const string PictureHost = "avatars.stand-in.test";
        private readonly string clientId, clientSecret;
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> tokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();

        public string PersonId { get; } = new Random().NextInt64(100000000, long.MaxValue).ToString();
        public string Name { get; }
        public string Email { get; }
        /// <summary>
        /// The expires_in of the tokens it issues, in seconds.
        /// </summary>
        public int TokenLifetime { get; set; } = 3600;
        public Dictionary<uint, string> Companies { get; }
        public List<Dictionary<string, string>> Posts { get; } = new List<Dictionary<string, string>>();
        public List<JObject> Events { get; } = new List<JObject>();
        public List<JObject> Activities { get; } = new List<JObject>();
        public List<JObject> Shares { get; } = new List<JObject>();

        public ProviderStandIn(string clientId, string clientSecret, string name, string email, Dictionary<uint, string> companies = null)
        {
            this.Companies = companies ?? new Dictionary<uint, string>();
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.Name = name;
            this.Email = email;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(this.Answer(request));
        }

        private HttpResponseMessage Answer(HttpRequestMessage request)
        {
            Uri uri = request.RequestUri;
            string body = request.Content?.ReadAsStringAsync().Result ?? "";
            // Parameters come from the query and, for a form post, the body.
            var values = new Dictionary<string, string>();
            foreach (var item in QueryHelpers.ParseQuery(uri.Query).Concat(QueryHelpers.ParseQuery(request.Content is FormUrlEncodedContent ? body : null)))
            {
                values[item.Key] = item.Value;
            }
            string provider = new[] { "facebook", "google", "linkedin" }.FirstOrDefault(uri.Host.Contains);
            string path = uri.Host + uri.AbsolutePath;
            switch (path)
            {
                case "www.facebook.com/dialog/oauth":
                case "accounts.google.com/o/oauth2/auth":
                case "www.linkedin.com/oauth/v2/authorization":
                    return this.Authorize(provider, values);
                case "graph.facebook.com/v3.2/oauth/access_token":
                case "www.googleapis.com/oauth2/v3/token":
                case "www.linkedin.com/oauth/v2/accessToken":
                    return this.IssueToken(provider, values);
            }
            if (uri.Host == PictureHost)
            {
                return uri.AbsolutePath == "/" + this.PersonId
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Encoding.UTF8.GetBytes("avatar of " + this.PersonId)) }
                    : Json(HttpStatusCode.NotFound, new { error = "not_found" });
            }

            string token = provider == "linkedin"
                ? (request.Headers.Authorization?.Scheme == "Bearer" ? request.Headers.Authorization.Parameter : null)
                : values.GetValueOrDefault("access_token");
            // A token stays valid here for as long as the handler lives. TokenLifetime only sets
            // the reported expires_in, whereas the real providers refuse a token once it has
            // expired.
            if (string.IsNullOrEmpty(token) || !this.tokens.TryGetValue(token, out Grant grant) || grant.Provider != provider)
            {
                return Json(HttpStatusCode.Unauthorized, new { error = "invalid_token" });
            }
            bool email = grant.Scope.Split(' ', ',').Any(scope => scope == "email" || scope == "r_emailaddress");
            string picture = "https://" + PictureHost + "/" + this.PersonId;
            string[] names = this.Name.Split(' ', 2);
            switch (request.Method.Method + " " + path)
            {
                case "GET graph.facebook.com/me":
                    // Answers the fields asked for; email only when the scope granted it.
                    var fields = (values.GetValueOrDefault("fields") ?? "id,name").Split(',');
                    var profile = new Dictionary<string, object>
                    {
                        { "id", this.PersonId },
                        { "name", this.Name },
                        { "picture", new { data = new { is_silhouette = false, url = picture } } }
                    };
                    if (email)
                    {
                        profile.Add("email", this.Email);
                    }
                    return Json(HttpStatusCode.OK, profile.Where(item => fields.Contains(item.Key)).ToDictionary(item => item.Key, item => item.Value));
                case "GET graph.facebook.com/me/picture":
                    return Json(HttpStatusCode.OK, new { data = new { is_silhouette = false, url = picture } });
                case "GET www.googleapis.com/oauth2/v1/userinfo":
                    return Json(HttpStatusCode.OK, new { id = this.PersonId, name = this.Name, picture, email = email ? this.Email : null });
                case "POST graph.facebook.com/me/feed":
                    if (string.IsNullOrEmpty(values.GetValueOrDefault("message")) && string.IsNullOrEmpty(values.GetValueOrDefault("link")))
                    {
                        return Json(HttpStatusCode.BadRequest, new { error = "message or link required" });
                    }
                    values.Remove("access_token");
                    this.Posts.Add(values);
                    return Json(HttpStatusCode.OK, new { id = this.PersonId + "_" + this.Posts.Count });
                case "GET www.googleapis.com/calendar/v3/calendars/primary/events":
                    int maxResults = int.TryParse(values.GetValueOrDefault("maxResults"), out int max) ? max : int.MaxValue;
                    return Json(HttpStatusCode.OK, new { items = this.Events.Take(maxResults) });
                case "POST www.googleapis.com/calendar/v3/calendars/primary/events":
                    return Store(this.Events, body, "id", item => item);
                case "GET api.linkedin.com/v1/companies":
                    return Json(HttpStatusCode.OK, new { _total = this.Companies.Count, values = this.Companies.Select(item => new { id = item.Key, name = item.Value }) });
                case "POST api.linkedin.com/v1/people/~/shares":
                    string[] codes = { "anyone", "connections-only" };
                    return Store(this.Shares, body, "updateKey",
                        share => new { updateKey = share["updateKey"], updateUrl = "https://www.linkedin.com/updates?topic=" + share["updateKey"] },
                        share => codes.Contains((string)(share["visibility"] as JObject)?["code"]) && (!string.IsNullOrEmpty((string)share["comment"]) || share["content"] is JObject));
            }
            string[] segments = uri.AbsolutePath.Split('/');
            if (request.Method == HttpMethod.Post && path.StartsWith("www.googleapis.com/plusDomains/v1/people/") && segments.Length == 6 && segments[5] == "activities"
                && (segments[4] == "me" || segments[4] == this.PersonId))
            {
                return Store(this.Activities, body, "id", activity => new { id = activity["id"] });
            }
            if (request.Method == HttpMethod.Get && path.StartsWith("api.linkedin.com/v1/companies/") && segments.Length == 5 && segments[4] == "is-company-share-enabled")
            {
                return Json(HttpStatusCode.OK, uint.TryParse(segments[3], out uint company) && this.Companies.ContainsKey(company));
            }
            if (request.Method == HttpMethod.Get && path.StartsWith("api.linkedin.com/v1/people/~:("))
            {
                return Json(HttpStatusCode.OK, new { id = this.PersonId, firstName = names[0], lastName = names.ElementAtOrDefault(1), pictureUrl = picture, emailAddress = email ? this.Email : null });
            }
            return Json(HttpStatusCode.NotFound, new { error = "not_found" });
        }

        /// <summary>
        /// Keeps a JSON body under a new id and answers it; 400 when it is no JSON object or is not valid.
        /// </summary>
        private static HttpResponseMessage Store(List<JObject> list, string body, string id, Func<JObject, object> answer, Func<JObject, bool> valid = null)
        {
            JObject item;
            try
            {
                item = JObject.Parse(body);
            }
            catch (JsonReaderException)
            {
                return Json(HttpStatusCode.BadRequest, new { error = "invalid JSON" });
            }
            if (valid != null && !valid(item))
            {
                return Json(HttpStatusCode.BadRequest, new { error = "invalid" });
            }
            item[id] = Guid.NewGuid().ToString("N");
            list.Add(item);
            return Json(HttpStatusCode.OK, answer(item));
        }

        private HttpResponseMessage Authorize(string provider, Dictionary<string, string> values)
        {
            string redirectUri = values.GetValueOrDefault("redirect_uri");
            if (values.GetValueOrDefault("client_id") != this.clientId || string.IsNullOrEmpty(redirectUri))
            {
                return Json(HttpStatusCode.BadRequest, new { error = "invalid_request" });
            }
            string code = Guid.NewGuid().ToString("N");
            this.codes.Add(code, new Grant
            {
                Provider = provider,
                RedirectUri = redirectUri,
                Scope = values.GetValueOrDefault("scope") ?? "",
                Offline = values.GetValueOrDefault("access_type") == "offline"
            });
            var answer = new Dictionary<string, string> { { "code", code } };
            if (!string.IsNullOrEmpty(values.GetValueOrDefault("state")))
            {
                answer.Add("state", values["state"]);
            }
            var response = new HttpResponseMessage(HttpStatusCode.Found);
            response.Headers.Location = new Uri(QueryHelpers.AddQueryString(redirectUri, answer));
            return response;
        }

        private HttpResponseMessage IssueToken(string provider, Dictionary<string, string> values)
        {
            Grant grant;
            bool app = values.GetValueOrDefault("client_id") == this.clientId && values.GetValueOrDefault("client_secret") == this.clientSecret;
            if (values.GetValueOrDefault("grant_type") == "refresh_token")
            {
                if (!app || !this.refreshTokens.TryGetValue(values.GetValueOrDefault("refresh_token") ?? "", out grant) || grant.Provider != provider)
                {
                    return Json(HttpStatusCode.BadRequest, new { error = "invalid_grant" });
                }
            }
            else if (!app || !this.codes.TryGetValue(values.GetValueOrDefault("code") ?? "", out grant) || grant.Provider != provider
                || grant.RedirectUri != values.GetValueOrDefault("redirect_uri") || !this.codes.Remove(values["code"]))
            {
                return Json(HttpStatusCode.BadRequest, new { error = "invalid_grant" });
            }
            string accessToken = Guid.NewGuid().ToString("N");
            this.tokens.Add(accessToken, grant);
            var answer = new Dictionary<string, object> { { "access_token", accessToken }, { "token_type", "Bearer" }, { "expires_in", this.TokenLifetime } };
            if (provider == "google" && grant.Offline && values.GetValueOrDefault("grant_type") != "refresh_token")
            {
                string refreshToken = Guid.NewGuid().ToString("N");
                this.refreshTokens.Add(refreshToken, grant);
                answer.Add("refresh_token", refreshToken);
            }
            return Json(HttpStatusCode.OK, answer);
        }

        private static HttpResponseMessage Json(HttpStatusCode status, object answer)
        {
            return new HttpResponseMessage(status)
            {
                Content = new StringContent(JsonConvert.SerializeObject(answer, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), Encoding.UTF8, "application/json")
            };
        }
    }
}
