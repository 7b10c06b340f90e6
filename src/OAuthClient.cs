using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Primitives;
using QuaraNo.Common.Convert;

namespace QuaraNo.Cms.OAuth.Client
{
    /// <summary>
    /// Possible OAuth Providers
    /// </summary>
    public enum OAuthAccountOrigin 
    {
        /// <summary>
        /// Facebook Client
        /// </summary>
        Facebook        = 1, 
        
        /// <summary>
        /// Google Client
        /// </summary>
        Google          = 2, 
        
        /// <summary>
        /// Windows Live Client
        /// </summary>
        WindowsLiveID   = 3, 
        
        /// <summary>
        /// Linked In Client
        /// </summary>
        LinkedIn        = 4
    }
    /// <summary>
    /// Permission scopes
    /// </summary>
    [Flags]
    public enum OAuthScope
    {
        /// <summary>
        /// Email Permission
        /// </summary>
        Email = 1, 
        
        /// <summary>
        /// Authenticate against the user
        /// </summary>
        SignIn = 2
    }
    /// <summary>
    /// Contract shared by the sign-in providers. Call AuthorizeUrl, then check
    /// IsAuthorizationResponse on the return request, then GetAccessToken, then GetAccountInfo.
    /// </summary>
    public interface OAuthClient
    {
        string AppID { get; }
        string AuthorizationRedirectUrl { get; }
        List<OAuthScope> Scope { get; }

        FileInfo GetAvatar();

        string AuthorizeUrl(OAuthScope scope);
        string AuthorizeUrl(string state);
        string AuthorizeUrl(List<OAuthScope> scope, string state);
        /// <summary>
        /// True when the request is the provider's reply carrying a "code" value.
        /// </summary>
        bool IsAuthorizationResponse(IEnumerable<KeyValuePair<string, StringValues>> request);
        /// <summary>
        /// Exchanges the returned code for a token and reports whether a token was obtained.
        /// </summary>
        bool GetAccessToken(IEnumerable<KeyValuePair<string, StringValues>> currentRequest);
        OAuthClientAccount GetAccountInfo();
    }
    /// <summary>
    /// The account a provider returns from GetAccountInfo.
    /// </summary>
    public interface OAuthClientAccount
    {
    }
}
