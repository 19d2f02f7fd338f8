/*
 * Immutable pair of a resource href and its ETag, returned by adds and updates and used to address
 * a resource in later requests. Both parts must be non-null and both take part in equality, so the
 * same href with a new ETag is a different entry.
 */
namespace ValtaNex
{
    using System;

    using ZenleRo.Base;

    public class DavEntry : IEquatable<DavEntry>
    {
        private readonly string _href;
        private readonly string _etag;

        public DavEntry(string href, string etag)
        {
            _href = Precondition.NotNull(href, "href");
            _etag = Precondition.NotNull(etag, "etag");
        }

        public string Href
        {
            get { return _href; }
        }

        public string Etag
        {
            get { return _etag; }
        }

        /// <summary>
        /// Compares href and ETag with ordinal, case-sensitive string comparison and ignores the
        /// runtime type, so a DetailedDavEntry argument matches a DavEntry with the same two
        /// values.
        /// </summary>
        public bool Equals(DavEntry other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(_href, other._href) && string.Equals(_etag, other._etag);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Unlike the typed overload, this one requires the exact same runtime type.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DavEntry)obj);
        }

        public override int GetHashCode()
        {
            return (_href.GetHashCode() * 397) ^ _etag.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Href: {0}, Etag: {1}", _href, _etag);
        }
    }
}
