namespace QuaraNo.Common
{
    /// <summary>
    /// HTTP methods the clients send.
    /// </summary>
    public enum HttpMethod
    {
        Get,
        Post
    }
}
