/*
 * Immutable pair of an href and an etag that identifies one stored resource in a given state, with
 * value equality over both strings.
 */
using System;
using ZenleRo.Base;

namespace ValtaNex {
    public class DavEntry : IEquatable<DavEntry> {
        public DavEntry(string href, string etag) {
            _href = Precondition.NotNull(href, "href");
            _etag = Precondition.NotNull(etag, "etag");
        }

        public string Href {
            get { return _href; }
        }

        public string Etag {
            get { return _etag; }
        }

        public bool Equals(DavEntry other) {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Both strings are compared ordinally, so the same href with a changed etag is a
            // different entry.
            return string.Equals(_href, other._href) && string.Equals(_etag, other._etag);
        }

        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type test keeps a plain entry from equalling a DetailedDavEntry with the
            // same href and etag when compared as objects.
            if (obj.GetType() != GetType()) return false;
            return Equals((DavEntry) obj);
        }

        public override int GetHashCode() {
            unchecked {
                return (_href.GetHashCode() * 397) ^ _etag.GetHashCode();
            }
        }

        public override string ToString() {
            return string.Format("Href: {0}, Etag: {1}", _href, _etag);
        }

        private readonly string _href;
        private readonly string _etag;
    }
}
