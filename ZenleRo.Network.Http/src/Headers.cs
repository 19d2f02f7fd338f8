using System.Collections.Generic;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Static collection of convenient <see cref="Header"/> implementations and factories.
    /// </summary>
    public static class Headers
    {
        /// <summary>
        /// Returned as IEnumerable, yet the shared list could still be cast back and modified.
        /// </summary>
        private static readonly List<Header> _none = new List<Header>();
        
        /// <summary>
        /// List with no headers.
        /// </summary>
        public static IEnumerable<Header> None
        {
            get { return _none; }
        }

        /// <summary>
        /// Convenient way to create a list of headers.
        /// </summary>
        public static IEnumerable<Header> Of(params Header[] headers)
        {
            // The array is returned as is, so later changes to it show through.
            Precondition.NotNull(headers, "headers");
            return headers;
        }
    }
}
