/*
 * Login session contract: log in with a username and password, query the current user and log out.
 * Events fire on login and before logout.
 */
using System;

namespace DalveDex.Credential
{
    public interface ILoginManager
    {
        event EventHandler OnLogin;
        event EventHandler BeforeLogout;

        bool IsLoggedIn();
        void Login(string username, string password);
        Credentials GetCurrentUser();
        void Logout();
    }
}
