namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    /// <summary>
    /// Result of a post. The id names the created item.
    /// </summary>
    public class FacebookResponseModel
    {
        /// <summary>
        /// Get or sets the publish ID
        /// </summary>
        public string id { get; set; }
    }
}
