using System;
using System.Text;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Implementation of the "Authorization" header using "basic" authentication.
    /// </summary>
    public class BasicAuthenticationHeader : Header
    {
        public BasicAuthenticationHeader(string username, string password)
            : base("Authorization", "Basic " + CreateToken(username, password))
        {
        }

        /// <summary>
        /// Username and password are joined with a colon, so a colon in the username makes the
        /// split ambiguous for the receiver.
        /// </summary>
        private static string CreateToken(string username, string password)
        {
            var credentials = username + ':' + password;
            // UTF-8 keeps characters outside ASCII, such as accented letters; "a:b" becomes "YTpi".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
        }
    }
}
