namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    /// <summary>
    /// The profile fields GetAccountInfo asks for; email is there only when the Email scope was
    /// granted.
    /// </summary>
    public class FacebookAccountModel : OAuthClientAccount
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public FacebookPictureModel picture { get; set; }
    }
}
