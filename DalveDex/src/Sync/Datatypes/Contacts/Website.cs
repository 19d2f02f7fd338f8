/*
 * Holds a contact URL with its type; only the constructor passes url through Precondition.NotNull.
 */
using ZenleRo.Base;

namespace DalveDex.Sync.Datatypes.Contacts
{
    public class Website
    {
        public Website(WebsiteType urlType, string url)
        {
            UrlType = urlType;
            Url = Precondition.NotNull(url, "url");
        }

        public string Url { get; set; }

        public WebsiteType UrlType { get; set; }
    }
}
