/*
 * Checks that LinkManager writes a program-folder link and a start menu link, and that the
 * full-setup removal deletes them. Mono's special folders are empty, so links land relative to the
 * current directory, which the test moves to its temp folder. Utility.InstallFolder is static, so
 * the test runs in the serial Setup collection.
 */
using System;
using System.IO;
using Setup.Common;
using Xunit;

namespace DalveDex.Tests.Setup
{
    [Collection(SetupCollection.Name)]
    public class LinkManagerTests : SetupTestFolder
    {
        [Fact]
        public void ShortcutsAreWrittenAndAFullSetupsShortcutsRemoved()
        {
            // Mono has no public desktop, start menu or Startup folder: they are "", i.e. the
            // current directory
            string currentDirectory = Environment.CurrentDirectory;
            // Relative link paths now resolve inside the temp folder. The finally block puts the
            // old directory back even when an assertion fails.
            Environment.CurrentDirectory = Folder;
            Utility.InstallFolder = Path.Combine(Folder, "Programm");
            try
            {
                string starter = Path.Combine(Utility.InstallFolder, AppConstant.FilenameExeStarter), uninstaller = Path.Combine(Folder, AppConstant.FilenameExeUninstaller);
                // The last argument is the icon index, which the IconLocation check below expects
                // as ",1".
                LinkManager.CreateShortcut(Utility.InstallFolder, AppConstant.LNK_STARTMENU_UNINSTALL_PROGRAMFOLDER, AppConstant.LNK_DESCRIPTION_STARTMENU_UNINSTALL, starter, uninstaller, "", 1);
                // The start menu link lands in a DalveDex folder under the current directory, as
                // the assertion below checks.
                LinkManager.CreateShortcut(LinkManager.StartMenuSync, AppConstant.LNK_STARTMENU_SYNC, AppConstant.LNK_DESCRIPTION_STARTMENU_SYNC, starter, starter, AppConstant.LNK_PARAM_STARTMENU, 0);
                string programFolderLink = Path.Combine(Utility.InstallFolder, "DalveDex entfernen.lnk"), desktopAndStartupLink = Path.Combine(Folder, "DalveDex.lnk");
                // An empty file in place of the desktop and Startup link, so the removal has
                // something to delete.
                File.WriteAllText(desktopAndStartupLink, "");

                Assert.Contains("TargetPath=" + uninstaller, File.ReadAllLines(programFolderLink));
                Assert.Contains("IconLocation=" + starter + ",1", File.ReadAllLines(programFolderLink));
                Assert.True(File.Exists(Path.Combine(Folder, "DalveDex", "DalveDex.lnk")));

                LinkManager.DeleteShortcutsSetupTypeFull();

                Assert.False(File.Exists(programFolderLink));
                Assert.False(Directory.Exists(Path.Combine(Folder, "DalveDex")));
                Assert.False(File.Exists(desktopAndStartupLink));
                // The removal deletes the links but keeps the install folder itself.
                Assert.True(Directory.Exists(Utility.InstallFolder));
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
            }
        }
    }
}
