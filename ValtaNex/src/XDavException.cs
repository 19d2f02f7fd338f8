/*
 * Carries the HTTP status of a failed DAV request and, for failed PUTs, the content that was sent.
 */
namespace ValtaNex
{
    using System;

    public class XDavException : Exception
    {
        /// <summary>
        /// RetryFunctions.Retry rethrows at once when this is 401 instead of retrying.
        /// </summary>
        public readonly int StatusCode;
        public readonly string Payload;

        public XDavException(string message, int statusCode, string payload) : base(message)
        {
            StatusCode = statusCode;
            Payload = payload;
        }

        /// <summary>
        /// Payload becomes an empty string when there is no request content to keep.
        /// </summary>
        public XDavException(string message, int statusCode) : this(message, statusCode, string.Empty)
        {
        }
    }
}
