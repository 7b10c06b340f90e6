namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    /// <summary>
    /// Privacy part of a post. PublishMessage sends it as a JSON object, e.g. {"value":"SELF"}.
    /// </summary>
    public class FacebookPublishPrivacyModel
    {
        /// <summary>
        /// Get or sets the privacy setting permissions
        /// </summary>
        public string value { get; set; }
    }
}
