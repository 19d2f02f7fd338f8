/*
 * Checks that CheckVersionOutlook picks the newest Office version whose Outlook install folder
 * exists, and that it reports Unknown when none is registered. It writes keys into the Mono
 * registry, which must lie in a temp folder, and reads the result from a static property.
 */
using System.IO;
using Microsoft.Win32;
using Setup.Common;
using Setup.Extension.PimPlugin;
using Xunit;

namespace DalveDex.Tests.Setup
{
    [Collection(SetupCollection.Name)]
    public class PluginHelperTests : SetupTestFolder
    {
        private const string Office = @"SOFTWARE\Wow6432Node\Microsoft\Office";

        [Fact]
        public void FindsTheNewestOutlookWhoseExeIsOnDisk()
        {
            AssertRegistryInTemp();
            File.WriteAllText(Path.Combine(Folder, "Outlook.exe"), "");
            // Version 16.0 points to a folder that does not exist, so it must be skipped. Version
            // 15.0 points to the folder holding Outlook.exe.
            using (var key = Registry.LocalMachine.CreateSubKey(Office + @"\16.0\Outlook\InstallRoot")) key.SetValue("Path", Path.Combine(Folder, "gone"));
            using (var key = Registry.LocalMachine.CreateSubKey(Office + @"\15.0\Outlook\InstallRoot")) key.SetValue("Path", Folder);
            try
            {
                // 64-bit here, so the Wow6432Node hive is read first
                PluginHelper.CheckVersionOutlook();

                Assert.Equal(OutlookVersion.Outlook2013, PluginHelper.CurrentVersionOutlook);
            }
            finally
            {
                // Deletes the whole Office tree, so later tests start with no Outlook registered.
                Registry.LocalMachine.DeleteSubKeyTree(Office);
            }
        }

        [Fact]
        public void NoOutlookRegisteredIsUnknown()
        {
            // Also checks the current-user hive, since that is read as well when nothing is found.
            AssertRegistryInTemp(currentUser: true);

            PluginHelper.CheckVersionOutlook();

            Assert.Equal(OutlookVersion.Unknown, PluginHelper.CurrentVersionOutlook);
        }
    }
}
