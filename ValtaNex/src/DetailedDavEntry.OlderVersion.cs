/*
 * Adds to an href and etag the display name, last-modified time and privilege names read from a
 * PROPFIND response. Equality and hashing cover every field, and ReadOnly is worked out from the
 * privilege list on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRo.Base;

namespace ValtaNex {
    public class DetailedDavEntry : DavEntry, IEquatable<DetailedDavEntry> {
        /// <summary>
        /// lastModified is DateTime.MinValue when the server sent no date; the privileges list is
        /// stored as given, so later changes to it show through Privileges, ReadOnly and equality.
        /// </summary>
        public DetailedDavEntry(string href, string etag, string displayName, DateTime lastModified, List<string> privileges) : base(href, etag) {
            _displayName = Precondition.NotNull(displayName, "displayName");
            _lastModified = lastModified;
            _privileges = privileges;
        }

        public DateTime LastModified {
            get { return _lastModified; }
        }

        public string DisplayName {
            get { return _displayName; }
        }

        public bool ReadOnly {
            // Only "all" or "write" make an entry writable: ["read", "write-content"] gives true,
            // and an empty list gives true as well.
            get { return !_privileges.Contains(DavPrivileges.All) && !_privileges.Contains(DavPrivileges.Write); }
        }

        public List<string> Privileges {
            get { return _privileges; }
        }

        public bool Equals(DetailedDavEntry other) {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Privileges are compared in order, so the same names in another order make the
            // entries unequal.
            return base.Equals(other) && string.Equals(_displayName, other._displayName)
                   && _lastModified.Equals(other._lastModified) && _privileges.SequenceEqual(other._privileges);
        }

        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DetailedDavEntry) obj);
        }

        public override int GetHashCode() {
            unchecked {
                int hashCode = base.GetHashCode();
                hashCode = (hashCode*397) ^ _displayName.GetHashCode();
                hashCode = (hashCode*397) ^ _lastModified.GetHashCode();
                // The privileges are folded in order, matching the SequenceEqual in Equals.
                hashCode = (hashCode*397) ^ _privileges.Aggregate(0, (h, p) => (h*397) ^ (p == null ? 0 : p.GetHashCode()));
                return hashCode;
            }
        }

        public override string ToString() {
            return string.Format("{0}, Privileges: {1}, LastModified: {2}, DisplayName: {3}", base.ToString(), string.Join(", ", _privileges.ToArray()), _lastModified, _displayName);
        }

        private readonly string _displayName;
        private readonly DateTime _lastModified;
        private readonly List<string> _privileges;
    }
}
