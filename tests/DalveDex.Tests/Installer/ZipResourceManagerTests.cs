using System.IO;
using System.Linq;
using DalveDex.Tests.Setup;
using Setup.Common;
using Setup.Lib;
using Xunit;

namespace DalveDex.Tests.Installer
{
    public class ZipResourceManagerTests : SetupTestFolder
    {
        [Fact]
        public void InstallUnpacksTheBuiltProgramAndUninstaller()
        {
            string install = Path.Combine(Folder, "DalveDex"), uninstall = Path.Combine(Folder, "Uninstall");
            var zipman = new ZipResourceManager();

            // as MainWindow.UnpackResourceFull does
            zipman.InstallZipResource(AppConstant.SOURCE_PROGRAM_FILES_UNINSTALL, uninstall);
            zipman.InstallZipResource(AppConstant.SOURCE_PROGRAM_FILES, install);

            // the removal deletes just Uninstall.exe, so nothing else is installed beside it
            Assert.Equal(new[] { AppConstant.FilenameExeUninstaller }, Directory.GetFiles(uninstall).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(install, AppConstant.FilenameExeStarter)));
            // where the launcher starts DalveDex for a 32-bit and a 64-bit Outlook
            Assert.True(File.Exists(Path.Combine(install, "x86", AppConstant.FilenameExe)));
            Assert.True(File.Exists(Path.Combine(install, "x64", AppConstant.FilenameExe)));
            Assert.True(File.Exists(Path.Combine(install, "x64", "ValtaNex.dll")));
        }
    }
}
