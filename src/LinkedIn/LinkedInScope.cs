namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
    /// <summary>
    /// List of available scopes to a LinkedIn app
    /// </summary>
    public enum LinkedInScope
    {
        /// <summary>
        /// Authenticate against the user
        /// </summary>
        SignIn, 
        
        /// <summary>
        /// Get the user's email
        /// </summary>
        Email,
        
        /// <summary>
        /// Post in the user's connections feed
        /// </summary>
        Share,
        
        /// <summary>
        /// Listed last, so SignIn, Email and Share keep the values 0, 1 and 2.
        /// </summary>
        CompanyAdmin
    }
}
