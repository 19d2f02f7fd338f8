/*
 * Web addresses the client opens for help, smartphone management, update information and the
 * imprint. They are held as compile-time constants.
 */
namespace DalveDex.Configuration
{
    internal static class Urls
    {
        public const string DalveDexHelp = "http://www.mailprovider.example/service/redir/emailcenter_sync_client_hilfe.htm";
        public const string ManageSmartphone = "http://sync.mailprovider.example/";
        public const string UpdateXml = "https://www.mailprovider.example/service/redir/emailcenter_sync_client_update_xdav.htm";
        public const string Imprint = "http://www.mailprovider.example/service/redir/emailcenter_sync_client_impressum.htm";
    }
}
