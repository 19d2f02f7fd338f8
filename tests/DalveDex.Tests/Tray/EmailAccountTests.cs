/*
 * Checks CreateEmailAccount against a faked Outlook install in the registry. It must write an
 * import profile with the IMAP and SMTP hosts, point Outlook's Setup key at it, clear First-Run,
 * and start the OUTLOOK.EXE registered under App Paths. The account counts as installed only after
 * Outlook lists the matching account. The faked keys are removed in finally, whatever the outcome.
 */
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace DalveDex.Tests.Tray
{
    [Collection(Setup.SetupCollection.Name)]
    public class EmailAccountTests : Setup.SetupTestFolder
    {
        private const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";
        private const string OutlookSetup = @"Software\Microsoft\Office\16.0\Outlook\Setup";

        [Fact]
        public void CreatesTheAccountProfileAndStartsOutlookUntilTheImapAccountIsThere()
        {
            AssertRegistryInTemp(true);
            var outlook = Path.Combine(Folder, "OUTLOOK.EXE");
            // A recording program under Outlook's name writes the arguments it is started with
            // into the file "started".
            RecordingProgram.Create(outlook, Path.Combine(Folder, "started"));
            // The empty value name sets the key's default value, which is where App Paths keeps
            // the program path.
            using (var key = Registry.LocalMachine.CreateSubKey(AppPaths)) key.SetValue("", outlook);
            using (var key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer")) key.SetValue("", "Outlook.Application.16");
            using (var key = Registry.CurrentUser.CreateSubKey(OutlookSetup)) key.SetValue("First-Run", new byte[] { 1 });
            try
            {
                using (var tray = new TrayProgram())
                {
                    tray.LoginManager.Login(TestServer.User, TestServer.Password);
                    // This account, added with false, must not make IsEmailAccountInstalled true.
                    OutlookStandIn.AddAccount(TestServer.User, false);
                    Assert.False(tray.ConfigurationManager.IsEmailAccountInstalled());

                    tray.ConfigurationManager.CreateEmailAccount();

                    // Outlook is started with no arguments; it finds the profile through the
                    // ImportPRF value instead.
                    Assert.Equal("", RecordingProgram.Arguments(Path.Combine(Folder, "started")));
                    using (var key = Registry.CurrentUser.OpenSubKey(OutlookSetup))
                    {
                        Assert.Null(key.GetValue("First-Run"));
                        var profile = (string)key.GetValue("ImportPRF");
                        var lines = File.ReadAllLines(profile);
                        // The test deletes the profile file as soon as it has read it, since
                        // nothing else removes it.
                        File.Delete(profile);
                        Assert.Contains("EmailAddress=anna", lines);
                        Assert.Contains("IMAPServer=imap.provider.test", lines);
                        Assert.Contains("SMTPServer=smtp.provider.test", lines);
                    }

                    // the account Outlook made from the profile
                    OutlookStandIn.AddAccount("Anna");
                    // Only after this second account does IsEmailAccountInstalled turn true.
                    Assert.True(tray.ConfigurationManager.IsEmailAccountInstalled());
                }
            }
            finally
            {
                // The later tests in the collection must not see a faked Outlook install.
                Registry.LocalMachine.DeleteSubKeyTree(AppPaths);
                Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application");
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\16.0");
            }
        }
    }
}
