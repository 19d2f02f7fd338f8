/*
 * Immutable name and value pair for one HTTP header. It has value equality, so Request and
 * Response can compare and hash their header lists. Both parts must be non-null at construction.
 */
using System;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// HTTP header.
    /// </summary>
    public class Header : IEquatable<Header>
    {
        private readonly string _name;
        private readonly string _value;

        public Header(string name, string value)
        {
            _name = Precondition.NotNull(name, "name");
            _value = Precondition.NotNull(value, "value");
        }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Value.
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

        public bool Equals(Header other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // string.Equals is ordinal and case-sensitive, so headers named "Accept" and "accept"
            // are unequal.
            return string.Equals(_name, other._name) && string.Equals(_value, other._value);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Header) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the name hash by 397 before the XOR means a header with name and value
            // swapped generally hashes differently.
            return (_name.GetHashCode()*397) ^ _value.GetHashCode();
        }
    }
}
