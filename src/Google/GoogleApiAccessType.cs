/*
 * Google access modes; Offline is first and so has the default value 0.
 */
namespace QuaraNo.Cms.OAuth.Client.Google
{
    public enum GoogleApiAccessType
    {
        Offline,
        Online
    }
}
