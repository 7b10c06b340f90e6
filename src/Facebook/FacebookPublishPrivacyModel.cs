namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    /// <summary>
    /// Privacy part of a post. It is not sent by PublishMessage.
    /// </summary>
    public class FacebookPublishPrivacyModel
    {
        /// <summary>
        /// Get or sets the privacy setting permissions
        /// </summary>
        public string value { get; set; }
    }
}
