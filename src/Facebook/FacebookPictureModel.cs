/*
 * Shape of the avatar response; GetAvatar downloads the picture from data.url.
 */
namespace QuaraNo.Cms.OAuth.Client.Facebook
{
    public class FacebookPictureModel
    {
        public FacebookPictureInfoModel data { get; set; }

        public class FacebookPictureInfoModel
        {
            public bool? is_silhouette { get; set; }
            public string url { get; set; }
        }
    }
}
