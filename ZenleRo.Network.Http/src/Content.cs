using System;
using System.IO;
using System.Linq;
using System.Text;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Static collection of convenient <see cref="IContent"/> implementations and factories.
    /// </summary>
    public static class Content
    {
        /// <summary>
        /// Stream.Null reads as empty, so this content always has zero bytes and can be shared.
        /// </summary>
        private class NoneContent : AbstractContent
        {
            public override Stream Stream
            {
                get { return Stream.Null; }
            }
        }

        /// <summary>
        /// The same stream instance is returned on every access, so once it has been read, later
        /// reads start at its end.
        /// </summary>
        private class WrapStreamContent : AbstractContent
        {
            private readonly Stream _wrappedStream;

            public WrapStreamContent(Stream wrappedStream)
            {
                _wrappedStream = Precondition.NotNull(wrappedStream, "wrappedStream");
            }

            /// <summary>
            /// Equality for this class is reference equality, since it does not override Equals.
            /// </summary>
            public override Stream Stream
            {
                get { return _wrappedStream; }
            }
        }

        private class ByteArrayContent : AbstractContent
        {
            private readonly byte[] _bytes;

            public ByteArrayContent(byte[] bytes)
            {
                _bytes = Precondition.NotNull(bytes, "bytes");
            }

            /// <summary>
            /// A fresh MemoryStream per access lets the bytes be read any number of times, each
            /// time from the start.
            /// </summary>
            public override Stream Stream
            {
                get { return new MemoryStream(_bytes); }
            }

            /// <summary>
            /// Compares contents, not array identity, so two arrays with equal bytes make equal
            /// content.
            /// </summary>
            protected bool Equals(ByteArrayContent other)
            {
                return _bytes.SequenceEqual(other._bytes);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ByteArrayContent) obj);
            }

            public override int GetHashCode()
            {
                return Arrays.GetHashCode(_bytes);
            }
        }

        /// <summary>
        /// NoneContent keeps reference equality, so every "no content" request shares this instance
        /// to compare equal.
        /// </summary>
        private static readonly IContent _noneContent = new NoneContent();

        /// <summary>
        /// Get the shared "no content" object.
        /// </summary>
        public static IContent None()
        {
            return _noneContent;
        }

        /// <summary>
        /// Wrap an existing stream (without copying its contents).
        /// </summary>
        public static IContent WrapStream(Stream stream)
        {
            Precondition.NotNull(stream, "stream");

            return new WrapStreamContent(stream);
        }

        /// <summary>
        /// Create a new object from bytes (without copying the bytes).
        /// </summary>
        public static IContent FromBytes(byte[] array)
        {
            Precondition.NotNull(array, "array");

            return new ByteArrayContent(array);
        }

        /// <summary>
        /// Create a new object from a string (copying the strings contents).
        /// </summary>
        public static IContent FromString(string value, Encoding encoding)
        {
            Precondition.NotNull(value, "value");
            Precondition.NotNull(encoding, "encoding");

            return new ByteArrayContent(encoding.GetBytes(value));
        }

        /// <summary>
        /// Convenient way to call <see cref="FromString"/> with <see cref="Encoding.UTF8"/>.
        /// </summary>
        public static IContent FromUtf8String(string value)
        {
            Precondition.NotNull(value, "value");

            return FromString(value, Encoding.UTF8);
        }
    }
}
