/*
 * Checks that RegisterSoftware's values are read back by the Setup readers and by the launcher's
 * own lookup, and that DeleteFromRegistry removes them so each reader returns its empty result.
 */
using System.IO;
using Microsoft.Win32;
using Setup.Common;
using Setup.Common.SystemRegistry;
using Xunit;

namespace DalveDex.Tests.Setup
{
    [Collection(SetupCollection.Name)]
    public class RegistryActualTests : SetupTestFolder
    {
        // what DalveDex.Launcher's launcher reads as its install folder
        private static string LauncherInstallFolder => (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Brirenix\\DalveDex", "", null);

        [Fact]
        public void RegisteredSoftwareIsReadBackFoundByTheLauncherAndRemoved()
        {
            AssertRegistryInTemp();
            string install = Path.Combine(Folder, "DalveDex"), uninstall = Path.Combine(Folder, "Uninstall");

            RegistryActual.RegisterSoftware(install, uninstall);
            RegistryActual.ReadSoftwareVersionHklm(out var version, out var installRead, out var uninstallRead);

            // After registering, the stored version must count as the current one.
            Assert.Equal(SoftwareVersion.Actual, Utility.VersionStatus(version));
            Assert.Equal(install, installRead);
            Assert.Equal(uninstall, uninstallRead);
            Assert.Equal(install, LauncherInstallFolder);
            Assert.Equal(install, RegistryActual.ReadInstallLocationHklm());

            RegistryActual.DeleteFromRegistry();
            RegistryActual.ReadSoftwareVersionHklm(out version, out installRead, out uninstallRead);

            Assert.Equal(SoftwareVersion.Unknown, Utility.VersionStatus(version));
            // With nothing registered, the install folder read back falls back to
            // Utility.InstallFolder.
            Assert.Equal(Utility.InstallFolder, installRead);
            Assert.Null(LauncherInstallFolder);
            // The install-location reader returns an empty string when nothing is registered, not
            // null.
            Assert.Equal("", RegistryActual.ReadInstallLocationHklm());
        }
    }
}
