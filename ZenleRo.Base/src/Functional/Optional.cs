namespace ZenleRo.Functional
{
    #region Using directives
    using System;
    #endregion

    /// <summary>
    /// A value that may be absent.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public sealed class Optional<T>
    {
        #region Fields
        private readonly bool _isSome;
        private readonly T _value;
        #endregion

        #region Constructors
        internal Optional(bool isSome, T value)
        {
            _isSome = isSome;
            _value = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets whether a value is present.
        /// </summary>
        public bool IsSome
        {
            get { return _isSome; }
        }

        /// <summary>
        /// Gets whether no value is present.
        /// </summary>
        public bool IsNone
        {
            get { return !_isSome; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <exception cref="InvalidOperationException">No value is present.</exception>
        public T Value
        {
            get
            {
                if (!_isSome)
                {
                    throw new InvalidOperationException("Optional has no value");
                }

                return _value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Creates <see cref="Optional{T}"/> instances.
    /// </summary>
    public static class Optional
    {
        #region Public static methods
        /// <summary>
        /// Returns an optional holding <paramref name="value"/>.
        /// </summary>
        public static Optional<T> Some<T>(T value)
        {
            return new Optional<T>(true, value);
        }

        /// <summary>
        /// Returns an optional holding no value.
        /// </summary>
        public static Optional<T> None<T>()
        {
            return new Optional<T>(false, default(T));
        }

        /// <summary>
        /// Returns None for <see langword="null"/>, otherwise an optional holding <paramref name="value"/>.
        /// </summary>
        public static Optional<T> FromNullable<T>(T value)
            where T : class
        {
            return value == null ? None<T>() : Some(value);
        }
        #endregion
    }
}
