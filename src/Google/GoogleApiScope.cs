/*
 * Google permission scopes numbered 0 through 9 in order; unlike OAuthScope, these are plain
 * values, not flags.
 */
namespace QuaraNo.Cms.OAuth.Client.Google
{
    public enum GoogleApiScope
    {
        PlusMe = 0,
        PlusStreamRead = 1,
        PlusStreamWrite = 2,
        PlusLogin,
        Email,
        Profile,
        AccessTypeOffline,
        Calendar,
        PlusCirclesRead,
        PlusCirclesWrite
    }
}
