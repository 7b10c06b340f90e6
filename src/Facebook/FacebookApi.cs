/*
 * Runs the Facebook OAuth sign-in flow and a few Graph API calls for one signed-in user. A caller
 * builds the login dialog URL with an AuthorizeUrl overload, which also stores the requested
 * scopes in Scope. When the user comes back, IsAuthorizationResponse checks for a code and
 * GetAccessToken trades it for a token kept in _token and AccessToken. GetAccountInfo, GetAvatar
 * and PublishMessage then send AccessToken, and GetAccountInfo reads Scope again, so one instance
 * must carry this state across the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Microsoft.Extensions.Primitives;
using QuaraNo.Common.Collections;
using QuaraNo.Common.Uri;

namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    public class FacebookApi : OAuthClientBase, OAuthClient
    {
        /// <summary>
        /// Holds the last token response; it is replaced on every GetAccessToken call, even when
        /// that call fails.
        /// </summary>
        protected FacebookAccessToken _token = null;

        public virtual List<OAuthScope> Scope { get; set; }
        public virtual string AccessToken { get; set; }

        public virtual string AuthorizeUrl(OAuthScope scope)
        {
            // No state is passed, so the built URL carries no state parameter.
            return this.AuthorizeUrl(new List<OAuthScope>() { scope }, null);
        }

        public virtual string AuthorizeUrl(List<OAuthScope> scope, string state)
        {
            // A null list keeps the scopes from an earlier call, so later calls still see them.
            this.Scope = scope ?? this.Scope;
            return this.AuthorizeUrl(state);
        }

        public virtual string AuthorizeUrl(string state)
        {
            List<string> scope = new List<string>();
            // Scope must already be set; every branch reaching here needs a non-null list.
            foreach (var s in this.Scope)
            {
                // Uses HasFlag, so a combined flag value asks for email too. SignIn adds no
                // permission name, so a SignIn-only request leaves out the scope parameter.
                if (s.HasFlag(OAuthScope.Email))
                {
                    scope.Add("email");
                }
            }
            return this.AuthorizeUrl(state, scope);
        }

        public virtual string AuthorizeUrl(string state, List<string> scopeList)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("client_id", this.AppID);
            query.Add("redirect_uri", this.AuthorizationRedirectUrl);
            // The scope parameter is added only when at least one permission name was collected.
            if (!scopeList.IsEmpty())
            {
                query.Add("scope", scopeList.Combine(","));
            }
            // Null and empty state are treated alike: both leave the parameter out.
            if (!string.IsNullOrEmpty(state))
            {
                query.Add("state", state);
            }
            UriBuilder uri = new UriBuilder(this.FBAuthorizeUrl);
            uri.Query = query.AsUriQuery();

            return uri.ToString();
        }

        public virtual bool IsAuthorizationResponse(IEnumerable<KeyValuePair<string, StringValues>> requestQuery)
        {
            // Any non-empty code value marks the request as the provider's redirect back; an error
            // response without a code returns false.
            return !string.IsNullOrEmpty(this.GetValue(requestQuery, "code"));
        }

        public virtual bool GetAccessToken(IEnumerable<KeyValuePair<string, StringValues>> requestQuery)
        {
            Dictionary<string, StringValues> userQuery = new Dictionary<string, StringValues>();
            userQuery.Add("client_id", this.AppID);
            userQuery.Add("redirect_uri", this.AuthorizationRedirectUrl);
            userQuery.Add("client_secret", this.AppSecret);
            // The code comes from the redirect request, so this must be called on that request.
            userQuery.Add("code", this.GetValue(requestQuery, "code"));

            
            var uri = new Uri(this.FBGetAccessToken);
            // Parameters already in FBGetAccessToken are kept, and AddOrReplace lets the four
            // values above override any with the same name.
            var query = QueryHelpers.ParseQuery(uri.Query);
            foreach (var item in userQuery)
            {
                query.AddOrReplace(item.Key, item.Value);
            }
            UriBuilder builder = new UriBuilder(uri);
            builder.Query = query.AsUriQuery();
            uri = builder.Uri;
            // The parameters travel in the URL, so no body is posted.
            this._token = uri.Post<FacebookAccessToken>(null);
            // A null response leaves AccessToken null, which makes the method return false.
            this.AccessToken = this._token?.access_token;
            return !string.IsNullOrEmpty(this.AccessToken);
        }

        public virtual OAuthClientAccount GetAccountInfo()
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("access_token", this.AccessToken);
            List<string> fields = new List<string>() { "id", "name", "picture" };
            // Email is requested only if some stored scope has the Email flag, matching what
            // AuthorizeUrl asked for. For example, Scope [SignIn] yields id, name and picture
            // only.
            if (!this.Scope.IsEmpty() && this.Scope.Exists(s => s.HasFlag(OAuthScope.Email)))
            {
                fields.Add("email");
            }
            if (!query.IsEmpty())
            {
                query.Add("fields", fields.Combine(","));
            }
            return this.Get<FacebookAccountModel>(this.FBPublicProfile, query);
        }

        /// <summary>
        /// Returns null when the response, its data or its url is missing; otherwise it downloads
        /// the image through the base class.
        /// </summary>
        public override FileInfo GetAvatar()
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("access_token", this.AccessToken);
            // With redirect=false the picture request returns a JSON description, from which
            // data.url is read, rather than the image itself.
            query.Add("redirect", "false");
            query.Add("type", "large");

            FileInfo avatar = null;
            FacebookPictureModel picture = this.Get<FacebookPictureModel>(this.FBAvatar, query);
            if (picture != null && picture.data != null && !string.IsNullOrEmpty(picture.data.url))
            {
                avatar = base.DownloadFile(picture.data.url);
            }
            return avatar;
        }

        /// <summary>
        /// Get or set the feed publish url
        /// </summary>
        public virtual string UrlPublish { get; protected set; } = "https://graph.facebook.com/{0}/feed";

        /// <summary>
        /// To publish a mesasge in a facebook wall
        /// </summary>
        /// <returns></returns>
        public virtual FacebookResponseModel PublishMessage(FacebookPublishMessageModel model)
        {
            // Always posts to the current user's feed; model must not be null.
            string url = string.Format(this.UrlPublish, "me");
            Dictionary<string, string> query = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(model.message)) { query.Add("message", model.message); }
            if (!string.IsNullOrEmpty(model.picture)) { query.Add("picture", model.picture); }
            if (!string.IsNullOrEmpty(model.link)) { query.Add("link", model.link); }
            if (!string.IsNullOrEmpty(model.name)) { query.Add("name", model.name); }
            if (!string.IsNullOrEmpty(model.caption)) { query.Add("caption", model.caption); }
            // Privacy is sent only when its value is set, and then as serialized JSON rather than
            // a plain string.
            if (!string.IsNullOrEmpty(model.privacy?.value)) { query.Add("privacy", JsonConvert.SerializeObject(model.privacy)); }

            query.Add("access_token", this.AccessToken);

            return this.Post<FacebookResponseModel>(url, query);
        }


        /// <summary>
        /// Get or set the Facebook's authorization URL
        /// </summary>
        public virtual string FBAuthorizeUrl { get; protected set; } = "https://www.facebook.com/dialog/oauth";

        /// <summary>
        /// Get or sets Facebook's public profile URL
        /// </summary>
        public virtual string FBPublicProfile { get; protected set; } = "https://graph.facebook.com/me";

        /// <summary>
        /// Get or sets Facebook's get access token URL.
        /// </summary>
        public virtual string FBGetAccessToken { get; protected set; } = "https://graph.facebook.com/v3.2/oauth/access_token";

        /// <summary>
        /// Get or set Facebook's Download avatar URL.
        /// </summary>
        public virtual string FBAvatar { get; protected set; } = "https://graph.facebook.com/me/picture";

    }
}
