using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuaraNo.Common;
using QuaraNo.Common.Collections;

namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
	/// <summary>
	/// Holds the LinkedIn authorization-code flow state for one sign-in: the chosen scopes and the
	/// token returned by the exchange.
	/// </summary>
	public class LinkedIn : OAuthClientBase, OAuthClient
	{
		private const string LinkedInAuthorizeUrl = "https://www.linkedin.com/oauth/v2/authorization";
		private const string LinkedInAccessToken = "https://www.linkedin.com/oauth/v2/accessToken";

		public LinkedInOAuthToken Token { get; set; }

		protected override string BearerToken => this.Token?.access_token;

		public List<OAuthScope> Scope
		{
			// Reading Scope always returns null; the mapped scopes are only readable through
			// CurrentScope.
			get => null;
			set
			{
				// Only Email and SignIn map across; any other OAuthScope value is dropped, so
				// Share and CompanyAdmin can only be set through CurrentScope directly.
				var linkedInScopes = new List<LinkedInScope>();

				// A null list throws here. An empty list leaves CurrentScope empty, giving an
				// empty scope parameter.
				foreach (OAuthScope scope in value)
				{
					// Uses HasFlag, so a combined flag value adds both Email and SignIn.
					if (scope.HasFlag(OAuthScope.Email))
					{
						linkedInScopes.Add(LinkedInScope.Email);
					}
					if (scope.HasFlag(OAuthScope.SignIn))
					{
						linkedInScopes.Add(LinkedInScope.SignIn);
					}
				}

				CurrentScope = linkedInScopes;
			}
		}
		public List<LinkedInScope> CurrentScope { get; set; }

		/// <summary>
		/// List of scopes
		/// </summary>
		/// <param name="scopes">A minus enum list of scopes</param>
		/// <returns>A callback URL scope string</returns>
		private string GetScope(List<LinkedInScope> scopes)
		{
			// Builds a space-separated scope string, e.g. [SignIn, Email] gives "r_basicprofile
			// r_emailaddress". Duplicates are kept and unknown values are skipped.
			var scopeString = new StringBuilder();

			foreach (LinkedInScope scope in scopes)
			{
				switch (scope)
				{
					case LinkedInScope.SignIn:
						if (scopeString.Length > 0)
						{
							scopeString.Append(" ");
						}

						scopeString.Append("r_basicprofile");
						break;
					
					case LinkedInScope.Email:
						if (scopeString.Length > 0)
						{
							scopeString.Append(" ");
						}

						scopeString.Append("r_emailaddress");
						break;
					
					case LinkedInScope.Share:
						if (scopeString.Length > 0)
						{
							scopeString.Append(" ");
						}

						scopeString.Append("w_share");
						break;
					
					case LinkedInScope.CompanyAdmin:
						if (scopeString.Length > 0)
						{
							scopeString.Append(" ");
						}

						scopeString.Append("rw_company_admin");
						break;
				}
			}

			return scopeString.ToString();
		}

		/// <summary>
		/// Callback url for OAuth login authorization
		/// </summary>
		/// <param name="scope"></param>
		/// <returns></returns>
		public string AuthorizeUrl(OAuthScope scope)
		{
			return AuthorizeUrl(new List<OAuthScope>() { scope }, null);
		}

		/// <summary>
		/// Callback url for OAuth login authorization
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public string AuthorizeUrl(List<OAuthScope> scope, string state)
		{
			// Stores the mapped scopes first, because the state-only overload reads CurrentScope.
			Scope = scope;
			return AuthorizeUrl(state);
		}

		/// <summary>
		/// Callback url for OAuth login authorization
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public string AuthorizeUrl(string state)
		{
			// CurrentScope must already be set; if it is null, GetScope throws when it enumerates
			// it. State is sent even when null, unlike the Google client.
			Dictionary<string, string> parameters = new Dictionary<string, string>
			{
				{ "response_type", "code" },
				{ "client_id", AppID },
				{ "state", state },
				{ "redirect_uri", AuthorizationRedirectUrl },
				{ "scope", GetScope(CurrentScope) }
			};
			UriBuilder uriBuilder = new UriBuilder(LinkedInAuthorizeUrl)
			{
				Query = parameters.AsUriQuery()
			};

			return uriBuilder.ToString();
		}

		/// <summary>
		/// If GET query response code if set then we return true
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public bool IsAuthorizationResponse(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> request)
		{
			// A present but empty code counts as no authorization response.
			return !string.IsNullOrEmpty(GetValue(request, "code"));
		}

		/// <summary>
		/// If access code from callback is returned we check it against the OAuth API and
		/// get a access token
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public bool GetAccessToken(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> request)
		{
			// Returns false rather than throwing when the token endpoint gives no body; Token is
			// overwritten either way, so a failed exchange clears any earlier token.
			return GetAccessToken(GetValue(request, "code"));
		}

		/// <summary>
		/// If access code from callback is returned we check it against the OAuth API and
		/// get a access token
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public bool GetAccessToken(string code)
		{
			var parameters = new Dictionary<string, string>
			{
				{ "grant_type", "authorization_code" },
				{ "code", code },
				{ "redirect_uri", AuthorizationRedirectUrl },
				{ "client_id", AppID },
				{ "client_secret", AppSecret }
			};
			// Token holds the result of the last exchange, which may be null.
			return (this.Token = this.PostFormUrlEncoded<LinkedInOAuthToken>(LinkedInAccessToken, parameters)) != null;
		}

		/// <summary>
		/// People exended info for follow company info etc.
		/// </summary>
		/// <returns></returns>
		public OAuthClientAccount GetAccountInfo()
		{
			return this.Get<LinkedInPeopleModel>(PeopleUrlExtended);
		}

		/// <summary>
		/// Downloads the avatar into the a folder
		/// </summary>
		/// <returns></returns>
		public override FileInfo GetAvatar()
		{
			// Throws when the profile call yields nothing, so callers must expect an exception
			// rather than a null file.
			if (this.GetAccountInfo() is LinkedInPeopleModel account)
			{
				return this.DownloadFile(account.pictureUrl);
			}
			throw new Exception("No account info");
		}

		/// <summary>
		/// Retrives account compnay pages
		/// </summary>
		/// <returns></returns>
		public LinkedInCompaniesModel CompanyPages()
		{
			return this.Get<LinkedInCompaniesModel>(PeopleCompanyPages);
		}

		/// <summary>
		/// Checks if the account as share enabled
		/// </summary>
		/// <param name="companyPageId"></param>
		/// <returns></returns>
		public bool CompanyPageShareEnabled(uint companyPageId)
		{
			// A missing or unparsable answer counts as false.
			return this.Get<bool?>(string.Format(CompanyPageShareEnabledUrl, companyPageId)).GetValueOrDefault();
		}

		/// <summary>
		/// Shares the model to the feed; true when LinkedIn accepted it.
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		public bool Share(LinkedInShareModel model)
		{
			return this.PostJson<string>(ShareUrl, model, null) != null;
		}

		public const string PeopleUrl = "https://api.linkedin.com/v1/people/~";

		/// <summary>
		/// The field selector decides which profile values come back; pictureUrl used by GetAvatar
		/// depends on picture-url staying in this list.
		/// </summary>
		public const string PeopleUrlExtended = "https://api.linkedin.com/v1/people/~:(id,num-connections,picture-url,firstName,lastName,headline,email-address)?format=json";
		public const string PeopleCompanyPages = "https://api.linkedin.com/v1/companies?format=json&is-company-admin=true";
		public const string ShareUrl = "https://api.linkedin.com/v1/people/~/shares?format=json";
		public const string CompanyPageShareEnabledUrl = "https://api.linkedin.com/v1/companies/{0}/is-company-share-enabled?format=json";
	}
}
namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
	public class LinkedInCompaniesModel
	{
        /// <summary>
        /// The paged total arrives as "_total", which does not match a legal member name, so it is
        /// mapped explicitly.
        /// </summary>
        [JsonProperty (PropertyName = "_total")]
        public uint? Total { get; set; }
        public List<LinkedInCompanyPageModel> values { get; set; }
	}
	public class LinkedInCompanyPageModel
	{
		public uint? id { get;set;}
		public string name { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
    public class LinkedInOAuthToken
	{
		public string access_token { get; set; }
		public string expires_in { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
	public class LinkedInShareContent
	{
		public string title { get; set; }
		public string description { get; set; }
		/// <summary>
		/// The hyphenated JSON names cannot be C# identifiers, so they are mapped through
		/// JsonProperty.
		/// </summary>
		[JsonProperty(PropertyName = "submitted-url")]
		public string submittedUrl { get; set; }
		[JsonProperty(PropertyName = "submitted-image-url")]
		public string submittedImageUrl { get; set; }
	}
	public class LinkedInShareModel
	{
		public string comment { get; set; }
		public LinkedInShareContent content { get; set; }
		public LinkedInVisibilityModel visibility { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
	/// <summary>
	/// The fields of PeopleUrlExtended's selector, under LinkedIn's JSON names.
	/// </summary>
	public class LinkedInPeopleModel : OAuthClientAccount
	{
		public string id { get; set; }
		public int? numConnections { get; set; }
		public string pictureUrl { get; set; }
		public string firstName { get; set; }
		public string lastName { get; set; }
		public string headline { get; set; }
		public string emailAddress { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
	public class LinkedInSiteStandardProfileRequestModel {
		public string url { get; set; }
	}
}
namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
	public class LinkedInVisibilityModel
	{
		/// <summary>
		/// New share visibility defaults to anyone unless the caller sets it.
		/// </summary>
		public LinkedInVisibilityCode? code { get; set; } = LinkedInVisibilityCode.anyone;
	}
}
