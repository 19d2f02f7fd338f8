/*
 * Local names of WebDAV privileges as read from a current-user-privilege-set; DetailedDavEntry
 * tests All and Write to decide ReadOnly.
 */
namespace ValtaNex {
    public class DavPrivileges {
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
