namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Interface to an HTTP client.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// The shown implementation returns error statuses as responses and throws only for
        /// transport failures.
        /// </summary>
        Response Execute(Request request);
    }
}
