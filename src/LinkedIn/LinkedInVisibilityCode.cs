using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuaraNo.Cms.OAuth.Client.LinkedIn
{
    /// <summary>
    /// Possible message visible to selection
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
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
        [EnumMember(Value = "connections-only")]
        connectionsOnly = 1
    }
}
