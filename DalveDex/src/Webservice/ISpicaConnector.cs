/*
 * CanLogin checks a username and password and returns true or false.
 */
namespace DalveDex.Webservice
{
    public interface ISpicaConnector
    {
        bool CanLogin(string username, string password);
    }
}
