/*
 * Immutable HTTP response holding status code, reason phrase, body and headers, the form
 * DefaultHttpClient builds from a reply. The status code is stored as given with no range check,
 * while the other three parts must be non-null. Equality compares all four parts, headers in order
 * and the body through its own Equals. The hash mixes the same parts, so equal responses hash
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// HTTP response.
    /// </summary>
    public class Response : IEquatable<Response>
    {
        private readonly int _statusCode;
        private readonly string _reasonPhrase;
        private readonly IContent _content;
        private readonly IEnumerable<Header> _headers;

        public Response(int statusCode, string reasonPhrase, IContent content, IEnumerable<Header> headers)
        {
            // Any int is accepted here, including 0 or a negative value.
            _statusCode = statusCode;
            _reasonPhrase = Precondition.NotNull(reasonPhrase, "reasonPhrase");
            _content = Precondition.NotNull(content, "content");
            _headers = Precondition.NotNull(headers, "headers");
        }

        /// <summary>
        /// HTTP status code.
        /// </summary>
        public int StatusCode
        {
            get { return _statusCode; }
        }

        /// <summary>
        /// HTTP reason phrase.
        /// </summary>
        public string ReasonPhrase
        {
            get { return _reasonPhrase; }
        }

        /// <summary>
        /// Body.
        /// </summary>
        public IContent Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Headers.
        /// </summary>
        public IEnumerable<Header> Headers
        {
            get { return _headers; }
        }

        public bool Equals(Response other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Bodies made by Content.FromBytes, as DefaultHttpClient makes them, compare byte by
            // byte, so two fetches returning identical data, reason and headers are equal.
            return _statusCode == other._statusCode && string.Equals(_reasonPhrase, other._reasonPhrase) && _content.Equals(other._content) && _headers.SequenceEqual(other._headers);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Response) obj);
        }

        public override int GetHashCode()
        {
            // Starting from the status code, 200 becomes 200 * 397 = 79400 before the reason
            // phrase hash is XORed in; later steps multiply again, and the int wraps when it
            // overflows in an unchecked context.
            int hashCode = _statusCode;
            hashCode = (hashCode*397) ^ _reasonPhrase.GetHashCode();
            hashCode = (hashCode*397) ^ _content.GetHashCode();
            foreach (var header in _headers)
                hashCode = (hashCode*397) ^ header.GetHashCode();
            return hashCode;
        }
    }
}
