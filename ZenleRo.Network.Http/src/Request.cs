/*
 * Immutable HTTP request holding URI, method, headers and body, with value equality. The
 * constructor rejects null for every part. Equality and hashing walk the headers in order and
 * leave body comparison to the content's own Equals. Two requests therefore match only with the
 * same headers in the same order and content that counts itself equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// HTTP request.
    /// </summary>
    public class Request : IEquatable<Request>
    {
        private readonly Uri             _uri;
        private readonly string          _method;
        /// <summary>
        /// Holds the sequence the constructor received, and each Equals and GetHashCode call
        /// enumerates it again.
        /// </summary>
        private readonly IEnumerable<Header> _headers;
        private readonly IContent        _content;

        public Request(Uri uri, string method, IEnumerable<Header> headers, IContent content)
        {
            _content = Precondition.NotNull(content, "content");
            _uri     = Precondition.NotNull(uri, "uri");
            _method  = Precondition.NotNull(method, "method");
            _headers = Precondition.NotNull(headers, "headers");
        }

        /// <summary>
        /// URI.
        /// </summary>
        public Uri Uri
        {
            get { return _uri; }
        }

        /// <summary>
        /// Method.
        /// </summary>
        public string Method
        {
            get { return _method; }
        }

        /// <summary>
        /// Headers.
        /// </summary>
        public IEnumerable<Header> Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// Payload.
        /// </summary>
        public IContent Content
        {
            get { return _content; }
        }

        public bool Equals(Request other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Content made by Content.FromBytes or FromString compares byte by byte;
            // wrapped-stream content uses reference equality, and Content.None matches only
            // itself.
            return _uri.Equals(other._uri) && string.Equals(_method, other._method) && _headers.SequenceEqual(other._headers) && _content.Equals(other._content);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Request) obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running hash by 397 and XORs in the next part, so header
            // order changes the result; a running hash of 1 and a header hash of 5 give 397 ^ 5 =
            // 392.
            int hashCode = _uri.GetHashCode();
            hashCode = (hashCode*397) ^ _method.GetHashCode();
            foreach (var header in _headers)
                hashCode = (hashCode*397) ^ header.GetHashCode();
            hashCode = (hashCode*397) ^ _content.GetHashCode();
            return hashCode;
        }
    }
}
