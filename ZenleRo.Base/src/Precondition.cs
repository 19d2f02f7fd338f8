namespace ZenleRo.Base
{
    #region Using directives

    using System;
    using System.Runtime.CompilerServices;
    #endregion

    /// <summary>
    /// Utility class to test validity constraints for method arguments.
    /// </summary>
    public static class Precondition
    {
        #region Runtime utility methods

        /// <summary>
        /// Asserts that a reference is not <see langword="null" />.
        /// </summary>
        /// <typeparam name="T">Reference type.</typeparam>
        /// <param name="value">The value, cannot be <see langword="null" />.</param>
        /// <param name="argumentName">Argument name to use for an <see cref="ArgumentNullException">exception,</see> in case value is <see langword="null" />. Cannot be <see langword="null" />.</param>
        /// <returns><paramref name="value" /> if it's not <see langword="null" />.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="value" /> is <see langword="null" />.
        /// <para>-or-</para>
        /// <paramref name="argumentName"/> is <see langword="null" />.</exception>
        public static T NotNull<T>(this T value, string argumentName)
            where T : class
        {
            // The name is checked first, so a missing name is reported even when the value is also
            // null.
            if (argumentName == null)
            {
                throw new ArgumentNullException("argumentName");
            }

            // The class constraint keeps value types out, so this is a plain reference comparison
            // with no boxing.
            if (value == null)
            {
                throw new ArgumentNullException(argumentName, "argumentName");
            }

            // Returning the value lets callers validate and assign in one expression.
            return value;
        }

        #endregion
    }
}
