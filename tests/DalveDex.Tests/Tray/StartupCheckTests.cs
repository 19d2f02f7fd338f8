/*
 * Checks two startup guards. Without Outlook's App Paths entry, OutlookManager reports Outlook as
 * not installed. Logon throws NoMapiProfilesException when no profile exists.
 */
using DalveDex.Outlook;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace DalveDex.Tests.Tray
{
    [Collection(Setup.SetupCollection.Name)]
    public class StartupCheckTests : Setup.SetupTestFolder
    {
        [Fact]
        public void OutlookWithoutAppPathsEntryIsNotInstalled()
        {
            AssertRegistryInTemp();
            // false means no exception if the key is already missing.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", false);

            Assert.False(new OutlookManager().OutlookInstalled);
        }

        [Fact]
        public void LogonWithoutMapiProfileFails()
        {
            OutlookStandIn.Reset();
            // The count is set after Reset, so Reset cannot undo it.
            OutlookStandIn.ProfileCount = 0;

            Assert.Throws<NoMapiProfilesException>(() => new OutlookConnector(Folder, "DalveDex").Logon());
        }
    }
}
