using System.IO;
using System.Text;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Content, such as request and response bodies.
    /// </summary>
    public interface IContent
    {
        /// <summary>
        /// Stream to read body from.
        /// </summary>
        Stream Stream { get; }

        /// <summary>
        /// Convert content to a string, using specified <paramref name="encoding"/>.
        /// Typically, you'd want to call <see cref="ToUtf8String"/>.
        /// </summary>
        string ToString(Encoding encoding);

        /// <summary>
        /// Convert content to UTF-8 encoded string.
        /// </summary>
        string ToUtf8String();

        /// <summary>
        /// Reads all bytes and returns as a byte array.
        /// </summary>
        byte[] ToByteArray();
    }
}
