namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    /// <summary>
    /// The post message model
    /// </summary>
    public class FacebookPublishMessageModel
    {
        /// <summary>
        /// The post message
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// The post article/image/video URL
        /// </summary>
        public string picture { get; set; }

        /// <summary>
        /// The URL for the post
        /// </summary>
        public string link { get; set; }

        /// <summary>
        /// A name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// A caption
        /// </summary>
        public string caption { get; set; }

        /// <summary>
        /// The privacy settings
        /// </summary>
        public FacebookPublishPrivacyModel privacy { get; set; }
    }
}
