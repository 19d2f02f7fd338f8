/*
 * Builds a fake installed program and user data under the test folder, then runs the installer's
 * registry step and the uninstaller's steps in a child csharp process. It then checks what is gone
 * and what stays. The child gets HOME, TMPDIR and the Mono registry path inside the folder, so
 * every path the uninstaller derives lands there. A running copy of the product must be ended by
 * the uninstall, and .pst files in the user data must be kept whatever the case of their
 * extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DalveDex.Tests.Setup;
using Setup.Common;
using Setup.Common.SystemRegistry;
using Setup.Lib;
using Xunit;

namespace DalveDex.Tests.Uninstaller
{
    [Collection(SetupCollection.Name)]
    public class UninstallManagerTests : SetupTestFolder
    {
        [Fact]
        public void UninstallRemovesWhatTheInstallerLeftButKeepsPstFiles()
        {
            // The install folder and its launcher. Child registers the same path, so the uninstall
            // steps act on it.
            string install = Path.Combine(Folder, "Programme", "Brirenix", "DalveDex"), launcher = Path.Combine(install, AppConstant.FilenameExeStarter);
            // User data holds two .pst files, one with an upper-case extension, and a settings
            // file. otherUser is a second folder under .config that must also go.
            string userData = Path.Combine(Folder, "home", ".config", "Brirenix", "DalveDex"), kept = Path.Combine(userData, "Archiv.pst"), keptUpper = Path.Combine(userData, "Alt.PST"), otherUser = Path.Combine(Folder, "other", ".config", "Brirenix");
            // Every listed file is created empty together with its folders: install files, user
            // data, the uninstaller under ProgramData, and setup leftovers in tmp.
            foreach (var file in new[] { launcher, Path.Combine(install, "x86", "DalveDex.exe"), kept, keptUpper, Path.Combine(userData, "settings.xml"), Path.Combine(otherUser, "DalveDex Sync", "settings.xml"),
                Path.Combine(Folder, "ProgramData", "Brirenix", "DalveDex", AppConstant.FilenameExeUninstaller), Path.Combine(Folder, "tmp", "setup", "syncsetup.exe"), Path.Combine(Folder, "tmp", "other", "file") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "");
            }

            // An empty tmp folder, which the cleanup must also remove; only tmp/other may survive.
            Directory.CreateDirectory(Path.Combine(Folder, "tmp", "empty"));
            // Mono has no public desktop, start menu or Startup folder: they are "", the child's working folder
            LinkManager.CreateShortcut(Path.Combine(Folder, LinkManager.PublicDesktop), AppConstant.LNK_DESKTOP, AppConstant.LNK_DESCRIPTION_DESKTOP, launcher, launcher, "", 0);
            LinkManager.CreateShortcut(Path.Combine(Folder, LinkManager.StartMenuSync), AppConstant.LNK_STARTMENU_SYNC, AppConstant.LNK_DESCRIPTION_STARTMENU_SYNC, launcher, launcher, "", 0);
            // This shortcut goes into the install folder itself and points at Uninstall.exe rather
            // than the launcher.
            LinkManager.CreateShortcut(install, AppConstant.LNK_STARTMENU_UNINSTALL_PROGRAMFOLDER, AppConstant.LNK_DESCRIPTION_STARTMENU_UNINSTALL, launcher, "Uninstall.exe", "", 1);
            // a running DalveDex: a copy of sleep, which Mono lists as "DalveDex" (Mono's own processes are "mono-sgen")
            string running = Path.Combine(install, "x64", "DalveDex.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(running));
            File.Copy("/bin/sleep", running);
            // The argument 60 keeps the process alive well past the uninstall unless the uninstall
            // stops it.
            using (var product = Process.Start(new ProcessStartInfo(running, "60") { UseShellExecute = false }))
            {
                try
                {
                    // Mono reads TMPDIR once per process, so the removal runs in a child with HOME, TMPDIR and the registry in Folder
                    var info = new ProcessStartInfo("csharp", "-r:\"" + new Uri(typeof(UninstallManagerTests).Assembly.CodeBase).LocalPath + "\" -e \"DalveDex.Tests.Uninstaller.UninstallManagerTests.Child.InstallAndUninstall();\"")
                    { UseShellExecute = false, WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true };
                    info.EnvironmentVariables["HOME"] = Path.Combine(Folder, "home");
                    info.EnvironmentVariables["TMPDIR"] = Path.Combine(Folder, "tmp");
                    info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
                    // Without XDG_CONFIG_HOME the config folder falls back to HOME/.config, which
                    // is where userData and otherUser lie.
                    info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
                    using (var child = Process.Start(info))
                    {
                        // Both streams are read to the end before waiting, and any output at all
                        // fails the test.
                        string output = child.StandardOutput.ReadToEnd() + child.StandardError.ReadToEnd();
                        Assert.True(child.WaitForExit(60000));
                        Assert.Equal("", output);
                    }

                    // The product was told to sleep 60 seconds, so exiting within 5 seconds of the
                    // child's end shows the uninstall stopped it.
                    Assert.True(product.WaitForExit(5000));
                }
                finally
                {
                    // Kills the product if it is still running, so a failed assert leaves no
                    // process behind.
                    if (!product.HasExited) product.Kill();
                }
            }

            Assert.False(Directory.Exists(Path.Combine(Folder, "Programme", "Brirenix")));
            Assert.False(File.Exists(Path.Combine(Folder, "DalveDex.lnk")));
            Assert.False(Directory.Exists(Path.Combine(Folder, "DalveDex")));
            // No registry key named dalvedex may remain at any depth in the child's registry
            // folder.
            Assert.Empty(Directory.GetDirectories(Path.Combine(Folder, "registry"), "dalvedex", SearchOption.AllDirectories));
            // Only the two .pst files remain. Ordinal order puts Alt.PST before Archiv.pst because
            // 'l' sorts before 'r'.
            Assert.Equal(new[] { keptUpper, kept }, Directory.GetFiles(userData).OrderBy(f => f, StringComparer.Ordinal));
            Assert.False(Directory.Exists(otherUser));
            Assert.Equal(new[] { "other" }, Directory.GetDirectories(Path.Combine(Folder, "tmp")).Select(Path.GetFileName));
            // The log is in Folder/tmp because the child's GetTempPath follows TMPDIR.
            Assert.True(File.Exists(Path.Combine(Folder, "tmp", AppConstant.LogUninstall)));
            Assert.False(File.Exists(Path.Combine(Folder, "ProgramData", "Brirenix", "DalveDex", AppConstant.FilenameExeUninstaller)));
        }

        /// <summary>
        /// Public and static so that the -e line can call it by its full name.
        /// </summary>
        public static class Child
        {
            /// <summary>
            /// Run by the child: the installer's registry entries, then the uninstaller's steps as
            /// MainWindow joins them (InitializeUninstallerFirst, InitializeUninstaller, UninstallSoftware).
            /// </summary>
            public static void InstallAndUninstall()
            {
                // stands in for %ProgramData%\Brirenix\DalveDex, which Mono puts in /usr/share
                Utility.UninstallFolder = Path.Combine(Environment.CurrentDirectory, "ProgramData", "Brirenix", "DalveDex");
                // Writes the registry entries for the install and uninstall folders, so
                // ReadInstallLocationHklm below reads back the install path.
                RegistryActual.RegisterSoftware(Path.Combine(Environment.CurrentDirectory, "Programme", "Brirenix", "DalveDex"), Utility.UninstallFolder);

                LogManager.PathLog = Path.Combine(Path.GetTempPath(), AppConstant.LogUninstall);
                Utility.InstallFolder = RegistryActual.ReadInstallLocationHklm();
                // The product is stopped before its folder is deleted, and the uninstaller file is
                // removed last, after every other step.
                UninstallManager.StopApplication();
                UninstallManager.DeleteShortcuts();
                RegistryActual.DeleteFromRegistry();
                UninstallManager.DeleteApplicationFolder();
                UninstallManager.CleanTemp();
                UninstallManager.DeleteUsersData();
                ShellManager.RefreshDesktop();
                // The assert that the install folder's parent is gone rests on this call on that
                // parent.
                LogManager.CleanPath(Path.GetDirectoryName(Utility.InstallFolder));
                UninstallManager.DeleteUninstallerFile();
            }
        }
    }
}
