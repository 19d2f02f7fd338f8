/*
 * Derives the byte-array and string forms of content from the one Stream that a subclass supplies,
 * so every conversion goes through ToByteArray and reads that stream.
 */
using System.IO;
using System.Text;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Partial implementation of <see cref="IContent"/>.
    /// </summary>
    public abstract class AbstractContent : IContent
    {
        public abstract Stream Stream { get; }

        public byte[] ToByteArray()
        {
            return Streams.ToByteArray(Stream);
        }

        public string ToString(Encoding encoding)
        {
            Precondition.NotNull(encoding, "encoding");
            // Decodes the whole body at once; the same bytes give different text under different
            // encodings.
            return encoding.GetString(ToByteArray());
        }

        public string ToUtf8String()
        {
            return ToString(Encoding.UTF8);
        }
    }
}
