/*
 * Shared constants: a user-agent template with a placeholder, and a retry count.
 */
namespace DalveDex.Configuration
{
    public class Constants
    {
        public const string UserAgentTemplate = "DalveDex Outlook ({{VERSION}})";
        public const int NumberOfRetries = 4;
    }
}
