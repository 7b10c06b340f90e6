/*
 * Drives Google's OAuth 2.0 authorization-code flow, then calls Google APIs with the token it
 * gets. A caller first builds the consent URL with an AuthorizeUrl overload, which turns generic
 * or Google-specific scopes into scope strings and query parameters. When the callback carries a
 * code, GetAccessToken exchanges it at the token endpoint and stores the response in the private
 * token field. AccessToken, GetAccountInfo, FetchResult, Call and WriteActivity all read that
 * shared field and send the token as an access_token query parameter. The remaining classes are
 * data shapes for token, account, calendar, distance matrix and activity JSON.
 */
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using QuaraNo.Common;
using QuaraNo.Common.Collections;
using QuaraNo.Common.Convert;
using QuaraNo.Common.Uri;

namespace QuaraNo.Cms.OAuth.Client.Google
{
	/// <summary>
	/// Token endpoint response, kept as the client's current token.
	/// </summary>
	public class GoogleAccessTokenModel
	{
		public string access_token { get; set; }
		public string refresh_token { get; set; }
		public int? expires_in { get; set; }
		public string token_type { get; set; }
		public string scope { get; set; }
		/// <summary>
		/// Only construction sets this, and the AccessToken getter counts expires_in from it.
		/// </summary>
		public DateTime Created { get; private set; } = DateTime.Now;
	}
	public class GoogleApi : OAuthClientBase, OAuthClient
	{
        /// <summary>
        /// Every token-reading member uses this field. GetAccessToken and GetRefreshToken replace
        /// it whole, and the AccessToken setter creates it on demand.
        /// </summary>
        private GoogleAccessTokenModel _token;
		/// <summary>
		/// AuthorizeUrl(string) iterates this list, so it must be set before that overload runs.
		/// </summary>
		public virtual List<OAuthScope> Scope { get; set; }
        /// <summary>
        /// Holds the Google scope strings from the last URL built, for callers to inspect.
        /// </summary>
        public virtual List<string> ScopeList { get; set; }
        public virtual string GoogleOauthEndpoint { get; set; } = "https://accounts.google.com/o/oauth2/auth";
        /// <summary>
        /// Both the code exchange and the refresh grant post to this endpoint.
        /// </summary>
        public virtual string GoogleAccessToken { get; set; } = "https://www.googleapis.com/oauth2/v3/token";
        public virtual string GoogleAccessV4Token { get; set; } = "https://www.googleapis.com/oauth2/v4/token";
        /// <summary>
        /// WriteActivity fills {0} with the person id, or with me when the id is null.
        /// </summary>
        public virtual string GoogleWriteActivityUrl { get; set; } = "https://www.googleapis.com/plusDomains/v1/people/{0}/activities";
		public virtual string AccessToken
		{
			get {
                int expiresIn;
				// The token counts as expired when expires_in converts to a positive count and
				// Created plus that many seconds is already past. For example, Created at 10:00
				// with expires_in 3600 returns null from 11:00 on. A zero or negative lifetime is
				// never treated as expired here.
				if (this._token == null || ((expiresIn = ConvertValue.To<int>(this._token.expires_in)) > 0 && this._token.Created.AddSeconds(expiresIn) < DateTime.Now))
				{
					return null;
				}
				return this._token.access_token;
			}
			set
			{
                if (this._token == null)
				{
					// A fresh model stamps Created with the current time. An existing model keeps
					// its Created, refresh token and expires_in, so the expiry check still counts
					// from the old Created.
					this._token = new GoogleAccessTokenModel();
				}
                this._token.access_token = value;
			}
		}
		public virtual string RefreshToken
		{
			get {
				// Reads the last token response stored by GetAccessToken or GetRefreshToken.
				return this._token.refresh_token;
			}
		}
		public virtual string AuthorizeUrl(OAuthScope scope)
		{
			return this.AuthorizeUrl(new List<OAuthScope>() { scope }, null);
		}
		public virtual string AuthorizeUrl(List<OAuthScope> scopes, string state) {
			// Stores the scopes so that AuthorizeUrl(string) can read them.
			this.Scope = scopes;
			return this.AuthorizeUrl(state);
		}
		public virtual string AuthorizeUrl(string state)
		{
			List<GoogleApiScope> googleApiScope = new List<GoogleApiScope>();
			foreach (OAuthScope item in this.Scope) {
				// HasFlag lets a value carrying both flags add both email and profile. Repeated
				// entries add repeated scopes.
				if (item.HasFlag(OAuthScope.Email))
				{
					googleApiScope.Add(GoogleApiScope.Email);
				}
				if (item.HasFlag(OAuthScope.SignIn))
				{
					googleApiScope.Add(GoogleApiScope.Profile);
				}
			}
			return this.AuthorizeUrl(googleApiScope, state);
		}
		public virtual string AuthorizeUrl(List<GoogleApiScope> scope)
		{
			return this.AuthorizeUrl(scope, null);
		}
        public virtual string AuthorizeUrl(List<GoogleApiScope> scope, string state)
        {
            // Stays Online unless the list contains AccessTypeOffline, which is a marker and adds
            // no scope string.
            GoogleApiAccessType googleApiAccessType = GoogleApiAccessType.Online;
            List<string> scopeStrings = new List<string>();
            foreach (GoogleApiScope googleApiScope in scope)
            {
                // Values without a case add nothing.
                switch (googleApiScope)
                {
                    case GoogleApiScope.Email:
                        {
                            scopeStrings.Add("email");
                            break;
                        }
                    case GoogleApiScope.Profile:
                        {
                            scopeStrings.Add("profile");
                            break;
                        }
                    case GoogleApiScope.PlusMe:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/plus.me");
                            break;
                        }
                    case GoogleApiScope.PlusStreamRead:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/plus.stream.read");
                            break;
                        }
                    case GoogleApiScope.PlusStreamWrite:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/plus.stream.write");
                            break;
                        }
                    case GoogleApiScope.PlusLogin:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/plus.login");
                            break;
                        }
                    case GoogleApiScope.AccessTypeOffline:
                        {
                            googleApiAccessType = GoogleApiAccessType.Offline;
                            break;
                        }
                    case GoogleApiScope.Calendar:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/calendar");
                            break;
                        }
                    case GoogleApiScope.PlusCirclesRead:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/plus.circles.read");
                            break;
                        }
                    case GoogleApiScope.PlusCirclesWrite:
                        {
                            scopeStrings.Add("https://www.googleapis.com/auth/plus.circles.write");
                            break;
                        }
                }
            }
            ScopeList = scopeStrings;
            // For example, [Email, Profile, AccessTypeOffline] with state abc gives a scope of
            // email and profile joined by Combine with a space. It also gives response_type code,
            // state abc and access_type offline.
            Dictionary<string, string> query = new Dictionary<string, string>
            {
                { "client_id", base.AppID },
                { "redirect_uri", base.AuthorizationRedirectUrl },
                { "scope", scopeStrings.Combine(" ") },
                { "response_type", "code" }
            };
            // A null or empty state is left out of the URL.
            if (!string.IsNullOrEmpty(state))
            {
                query.Add("state", state);
            }
            if (googleApiAccessType == GoogleApiAccessType.Offline)
            {
                query.Add("access_type", "offline");
            }
            return string.Format("{0}?{1}", this.GoogleOauthEndpoint, query.AsUriQuery());
        }
		public virtual bool IsAuthorizationResponse(IEnumerable<KeyValuePair<string, StringValues>> request)
		{
			// A callback counts as an authorization response when it carries a non-empty code
			// value.
			return !string.IsNullOrEmpty(base.GetValue(request, "code"));
		}
		public virtual bool GetAccessToken(IEnumerable<KeyValuePair<string, StringValues>> request)
		{
			return this.GetAccessToken(base.GetValue(request, "code"));
		}
        public virtual bool GetAccessToken(string code)
		{
			var parameters = new Dictionary<string, string>
			{
				{ "client_id", base.AppID },
				{ "redirect_uri", base.AuthorizationRedirectUrl },
				{ "client_secret", base.AppSecret },
				{ "code", code },
				{ "grant_type", "authorization_code" }
			};
			// Replaces the stored token even when the post returns null, and after that
			// AccessToken returns null.
			return (this._token = this.PostFormUrlEncoded<GoogleAccessTokenModel>(GoogleAccessToken, parameters)) != null;
		}
        public virtual bool GetRefreshToken(string refreshToken)
		{
			var parameters = new Dictionary<string, string>
			{
				{ "refresh_token", refreshToken },
				{ "client_id", base.AppID },
				{ "client_secret", base.AppSecret },
				{ "grant_type", "refresh_token" }
			};
			// Success also needs an access_token in the response, and the stored token is replaced
			// either way.
			return (this._token = this.PostFormUrlEncoded<GoogleAccessTokenModel>(GoogleAccessToken, parameters)) != null && this._token.access_token != null;
		}
		public virtual OAuthClientAccount GetAccountInfo()
		{
			// Goes through the AccessToken getter, so expiry is checked at call time.
			var parameters = new Dictionary<string, string>()
			{
				{ "access_token", AccessToken }
			};
            
			return new Uri("https://www.googleapis.com/oauth2/v1/userinfo").AppendQueryParameters(parameters).Get<GoogleAccountModel>();
		}
		public override FileInfo GetAvatar()
		{
            // Throws when the account lookup yields anything other than a GoogleAccountModel, null
            // included.
            if (this.GetAccountInfo() is GoogleAccountModel account)
			{
				return this.DownloadFile(account.picture);
			}
			throw new Exception("No account info");
		}
		public virtual string FetchResult(string url)
		{
			// The token is added to the query already on the url.
			var query = new Dictionary<string, string>().AddOrReplace("access_token", this.AccessToken);
			UriBuilder uriBuilder = new UriBuilder(url);
			if (!query.IsEmpty())
			{
				uriBuilder = new UriBuilder(uriBuilder.Uri.AppendQueryParameters(query));
			}
			// Sent through the base class GET, while Call uses the Uri extension methods instead.
			return base.Get(uriBuilder.ToString());
		}
        public virtual string Call(string method, string url, Dictionary<string, string> parameters, object model)
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, string>();
			}
			// When a dictionary is passed, this writes into the caller's own dictionary and
			// replaces any access_token it held.
			parameters.AddOrReplace("access_token", this.AccessToken);
			Uri uri = new Uri(url).AppendQueryParameters(parameters);
			// Any method that does not convert to Post, such as PUT or DELETE, is sent as a GET,
			// and the model is then ignored.
			if (ConvertValue.To<HttpMethod>(method) != HttpMethod.Post)
			{
				return uri.Get();
			}
			// A null model posts a null body; otherwise Newtonsoft serializes the model to JSON.
			return uri.PostJson<string>(model == null ? null : JsonConvert.SerializeObject(model));
		}
        public virtual T Call<T>(string method, string url, Dictionary<string, string> parameters, object model)
        {
            // Deserializes the raw response text returned by Call into T.
            return JsonConvert.DeserializeObject<T>(this.Call(method, url, parameters, model));
        }
        public virtual GooglePostActivityReponseModel WriteActivity(string Id, GoogleActivityMessageModel model)
		{
			// Always empty here, so the key parameter is never added.
			var apiKey = string.Empty;
			// The text is the model's message; the post is always restricted to the domain.
			GoogleWriteActivityModel googleWriteActivityModel = new GoogleWriteActivityModel()
			{
				objModel = new GooglePlusActivityObjectModel()
				{
					originalContent = model.message
				},
				access = new GooglePlusActivityAccessModel()
				{
					kind = "plus#acl",
					domainRestricted = true,
					items = new List<GooglePlusActivityAccessItemModel>()
					{
						new GooglePlusActivityAccessItemModel()
						{
							type = "domain"
						}
					}
				}
			};
            
			Dictionary<string, string> query = new Dictionary<string, string>() { { "access_token", this.AccessToken } };
            if (!string.IsNullOrEmpty(apiKey))
            {
                query.Add("key", apiKey);
            }
			// A null Id posts to people/me/activities, with the token carried in the query string.
			var url = string.Format(this.GoogleWriteActivityUrl, Id ?? "me") + "?" + query.AsUriQuery();
			// Returns the response body deserialized into the response model.
			return base.PostJson<GooglePostActivityReponseModel>(url, googleWriteActivityModel, null);
		}
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	/// <summary>
	/// Calendar event shape, where start and end carry their times as unparsed strings.
	/// </summary>
	public class GoogleApiCalenderEvent
	{
		public string summary { get; set; }
		public string location { get; set; }
		public string sequence { get; set; }
		public string description { get; set; }
		public GoogleApiCalenderEventsDate end { get; set; }
		public GoogleApiCalenderEventsDate start { get; set; }
	}
 
	public class GoogleApiCalenderEventsDate
	{
		public string dateTime { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	/// <summary>
	/// The DataMember names map the response's snake_case keys onto these properties.
	/// </summary>
	[DataContract]
	public class GoogleDistanceMatrixModel
	{
		[DataMember(Name = "status")]
		public string Status { get; set; }
		[DataMember(Name = "origin_addresses")]
		public List<string> OriginAddresses { get; set; }
		[DataMember(Name = "destination_addresses")]
		public List<string> DestinationAddresses { get; set; }
		[DataMember(Name = "rows")]
		public List<GoogleDistanceMatrixRowModel> Rows { get; set; }
	}
	
	[DataContract]
	public class GoogleDistanceMatrixElementModel
	{
		/// <summary>
		/// Each element has its own status, separate from the status of the whole response.
		/// </summary>
		[DataMember(Name = "status")]
		public string Status { get; set; }
		[DataMember(Name = "duration")]
		public GoogleIntegerElementModel Duration { get; set; }
		[DataMember(Name = "distance")]
		public GoogleIntegerElementModel Distance { get; set; }
	}
	
	[DataContract]
	public class GoogleDistanceMatrixRowModel
	{
		[DataMember(Name = "elements")]
		public List<GoogleDistanceMatrixElementModel> Elements { get; set; }
	}
	
	[DataContract]
	public class GoogleIntegerElementModel
	{
		/// <summary>
		/// Holds a numeric value next to its display text, and the value stays null when absent.
		/// </summary>
		[DataMember(Name = "value")]
		public int? Value { get; set; }
		[DataMember(Name = "text")]
		public string Text { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	/// <summary>
	/// Holds the result of the userinfo call in GetAccountInfo, and GetAvatar downloads from its
	/// picture URL.
	/// </summary>
	public class GoogleAccountModel : OAuthClientAccount
	{
		public string id { get; set; }
		public string email { get; set; }
		public string name { get; set; }
		public string picture { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	public class GoogleActivityMessageModel
	{
		/// <summary>
		/// The activity's text
		/// </summary>
		public string message { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	public class GooglePlusActivityAccessItemModel
	{
		public string type { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
    //Activity
	public class GooglePlusActivityAccessModel	{
		public List<GooglePlusActivityAccessItemModel> items { get; set; }
		public bool? domainRestricted { get; set; }
		public string kind { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	public class GooglePlusActivityObjectModel
	{
		public string originalContent { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	public class GooglePostActivityReponseModel
	{
		public string id { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.Google
{
	
	[DataContract]
	public class GoogleWriteActivityModel
	{
		/// <summary>
		/// Serialized under the name object, which is a C# keyword and so can't be the property
		/// name.
		/// </summary>
		[DataMember(Name = "object")]
		public GooglePlusActivityObjectModel objModel { get; set; }
		[DataMember(Name = "access")]
		public GooglePlusActivityAccessModel access { get; set; }
	}
}
