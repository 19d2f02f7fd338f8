namespace ZenleRo.Base
{
    #region Using directives

    using System.IO;
    #endregion

    /// <summary>
    /// Defines helper methods for <see cref="Stream"/> instances.
    /// </summary>
    public static class Streams
    {
        #region Public static methods
        /// <summary>
        /// Converts the contents of stream instance by its <see cref="Stream.Position"/> to a byte array.
        /// </summary>
        /// <param name="stream">Stream to convert to byte array. Cannot be <see langword="null" />.</param>
        /// <returns>
        /// Byte array with the contents of given stream.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
        public static byte[] ToByteArray(Stream stream)
        {
            Precondition.NotNull(stream, "stream");

            // ToArray returns a separate array, so the result stays valid after the memory stream
            // is disposed here.
            using (var memoryStream = new MemoryStream())
            {
                // Copies only from the current Position to the end, so earlier bytes are left out.
                // The source stream is left at its end and is not disposed here.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
        #endregion
    }
}
