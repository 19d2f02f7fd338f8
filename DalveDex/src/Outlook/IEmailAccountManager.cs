/*
 * Creates a mail account in Outlook for the given username.
 */
namespace DalveDex.Outlook
{
    public interface IEmailAccountManager
    {
        void CreateAccount(string username);
    }
}
