/*
 * Checks login storage. A rejected login throws LoginFailedException and writes no credentials
 * file. A good login stores the credentials where a new CredentialsStore over the same folder
 * reads them back. Logout raises BeforeLogout and then UserLoggedOut, deletes the file and ends
 * the logged-in state.
 */
using System.Collections.Generic;
using System.IO;
using DalveDex.Credential;
using Xunit;

namespace DalveDex.Tests.Tray
{
    [Collection(Setup.SetupCollection.Name)]
    public class LoginTests
    {
        [Fact]
        public void WrongPasswordStoresNothingRightOneIsKeptUntilLogout()
        {
            using (var tray = new TrayProgram())
            {
                // The file whose presence shows whether credentials were stored.
                var credentialsFile = Path.Combine(tray.Folder, "credentials.bin");
                var events = new List<string>();
                tray.LoginManager.BeforeLogout += (sender, e) => events.Add("BeforeLogout");
                tray.LoginManager.UserLoggedOut += (sender, e) => events.Add("UserLoggedOut");

                // The rejected login must not write the file, even partly.
                Assert.Throws<LoginFailedException>(() => tray.LoginManager.Login(TestServer.User, "wrong"));
                Assert.False(File.Exists(credentialsFile));

                tray.LoginManager.Login(TestServer.User, TestServer.Password);
                // what the next start of the program reads
                var stored = new CredentialsStore(tray.Folder).Load().Value;
                Assert.Equal(TestServer.User, stored.Username);
                Assert.Equal(TestServer.Password, stored.Password);

                tray.LoginManager.Logout();
                // The list pins both the order and the count: BeforeLogout before UserLoggedOut,
                // each exactly once.
                Assert.Equal(new[] { "BeforeLogout", "UserLoggedOut" }, events);
                Assert.False(File.Exists(credentialsFile));
                Assert.False(tray.LoginManager.IsLoggedIn());
            }
        }
    }
}
