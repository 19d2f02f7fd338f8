namespace ZenleRo.Base
{
    #region Using directives
    using System;
    #endregion

    /// <summary>
    /// Defines helper methods for array instances.
    /// </summary>
    public static class Arrays
    {
        #region Public static methods

        /// <summary>
        /// Returns an <see cref="int"/> hash code for the given byte array.
        /// </summary>
        /// <param name="array">Byte array for which to get an integer hash code. Must not be <see langword="null"/>.</param>
        /// <returns>Computed hash code.</returns>
        public static int GetHashCode(byte[] array)
        {
            // Checked first so a null array is reported as an argument error rather than failing
            // inside the loop.
            Precondition.NotNull(array, "array");

            int hash = 0;

            foreach (byte datum in array)
            {
                // Unchecked lets the multiply wrap on overflow instead of throwing. An empty array
                // yields 0. Example: {1, 2} gives 0*31^1 = 1, then 1*31^2 = 29.
                hash = unchecked(hash * 31) ^ datum;
            }

            return hash;
        }

        #endregion
    }
}
