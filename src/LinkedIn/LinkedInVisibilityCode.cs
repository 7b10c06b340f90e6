using System.ComponentModel.DataAnnotations;

namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
    /// <summary>
    /// Possible message visible to selection
    /// </summary>
    public enum LinkedInVisibilityCode
    {
         /// <summary>
        /// The message is visible to everyone
        /// </summary>
        anyone = 0,
        /// <summary>
        /// The message is visible to your connections only
        /// </summary>
        [Display(Name = "connections-only")]
        connectionsOnly = 1
    }
}
