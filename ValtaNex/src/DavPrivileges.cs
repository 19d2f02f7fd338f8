/*
 * Local names of WebDAV privilege elements, compared with the names GetPrivileges reads from
 * current-user-privilege-set; DetailedDavEntry.ReadOnly checks All and Write.
 */
namespace ValtaNex
{
    public class DavPrivileges
    {
        public static string All = "all";
        public static string ReadCurrentUserPrivilegeSet = "read-current-user-privilege-set";
        public static string Read = "read";
        public static string Write = "write";
        public static string WriteProperties = "write-properties";
        public static string WriteContent = "write-content";
        public static string Bind = "bind";
        public static string Unbind = "unbind";
    }
}
