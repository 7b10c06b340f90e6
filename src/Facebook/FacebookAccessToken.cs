/*
 * Carries an access token, its type and an optional lifetime in seconds.
 */
namespace QuaraNo.Cms.OAuth.Client.Facebook
{
	public class FacebookAccessToken
	{
		public string access_token { get; set; }
		public string token_type { get; set; }
		public int? expires_in { get; set; }
	}
}
