/*
 * Fixed server endpoints and mail hostnames for the account backend. The two DAV URL templates
 * contain the literal placeholder {{USERNAME}}, so they are not usable URLs until a caller
 * replaces it with the account name.
 */
namespace DalveDex.Configuration
{
    public static class BackendConfiguration
    {
        public const string CalDavUrlTemplate = "https://spica.mailprovider.example/spica-xdav/principals/{{USERNAME}}/calendars/";
        public const string CardDavUrlTemplate = "https://spica.mailprovider.example/spica-xdav/principals/{{USERNAME}}/addressBooks/default/";
        public const string SpicaXdavUrl = "https://spica.mailprovider.example/spica-xdav";
        private const string SpicaBaseUrl = "https://spica.mailprovider.example";
        public const string EmailSuffix = "@mailprovider.example";
        public const string ImapHostname = "secureimap.mailprovider.example";
        public const string SmtpHostname = "securesmtp.mailprovider.example";
    }
}
