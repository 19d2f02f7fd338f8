/*
 * Extends DavEntry with the display name, last-modified time and current-user privileges that a
 * PROPFIND listing reports for a resource. XDavClient.FetchEntries builds one for each matching
 * response. ReadOnly derives write access from the privilege names, and equality and hashing cover
 * every field.
 */
namespace ValtaNex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ZenleRo.Base;

    public class DetailedDavEntry : DavEntry, IEquatable<DetailedDavEntry>
    {
        private string _displayName;
        private readonly DateTime _lastModified;
        private readonly List<string> _privileges;

        public DetailedDavEntry(
            string href,
            string etag,
            string displayName,
            DateTime lastModified,
            List<string> privileges) : base(href, etag)
        {
            _displayName = Precondition.NotNull(displayName, "displayName");
            // DateTime.MinValue when the server reported an empty last-modified value.
            _lastModified = lastModified;
            // Privilege local names in server order; this same list instance is exposed through
            // Privileges.
            _privileges = privileges;
        }

        public DateTime LastModified
        {
            get { return _lastModified; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public bool ReadOnly
        {
            // Writable only when the exact name all or write is present. For example, [read,
            // write-content] gives ReadOnly true, since write-content is not write.
            get { return !(_privileges.Contains(DavPrivileges.All) || _privileges.Contains(DavPrivileges.Write)); }
        }

        public List<string> Privileges
        {
            get { return _privileges; }
        }

        public bool Equals(DetailedDavEntry other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Privileges must match in the same order, so [read, write] and [write, read] are
            // unequal.
            return base.Equals(other) && string.Equals(_displayName, other._displayName) &&
                   _lastModified.Equals(other._lastModified) && _privileges.SequenceEqual(other._privileges);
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

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DetailedDavEntry)obj);
        }

        public override int GetHashCode()
        {
            var privilegesHash = _privileges.Aggregate(0, (h, p) => (h * 397) ^ (p == null ? 0 : p.GetHashCode()));
            // DisplayName has a setter and is part of this hash, so renaming an entry changes its
            // hash code.
            return (((((base.GetHashCode() * 397) ^ _displayName.GetHashCode()) * 397) ^ _lastModified.GetHashCode()) * 397) ^ privilegesHash;
        }

        public override string ToString()
        {
            return string.Format(
                "{0}, Privileges: {1}, LastModified: {2}, DisplayName: {3}",
                base.ToString(),
                string.Join(", ", _privileges.ToArray()),
                _lastModified,
                _displayName);
        }
    }
}
