using System;
using System.IO;
using IWshRuntimeLibrary;

namespace Setup.Common
{
    /// <summary>
    /// The shortcuts of an install: on the public desktop, in the start menu folder, in the
    /// program folder and in the user's Startup folder (the same DalveDex.lnk the launcher writes).
    /// </summary>
    public static class LinkManager
    {
        public static string PublicDesktop
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory); }
        }

        /// <summary>
        /// The product's folder in the start menu of all users.
        /// </summary>
        public static string StartMenuSync
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), AppConstant.ProductNames[0]); }
        }

        public static string GetStartupLocation()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
        }

        /// <summary>
        /// DalveDex's data folder, %AppData%\Brirenix\DalveDex.
        /// </summary>
        public static string GetLocationUserData()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppConstant.BRIRENIX_FOLDER, AppConstant.ProductNames[0]);
        }

        /// <summary>
        /// Writes folder\name.lnk starting targetPath with arguments, showing icon iconIndex of
        /// iconPath. A missing folder is created.
        /// </summary>
        public static void CreateShortcut(string folder, string name, string description, string iconPath, string targetPath, string arguments, int iconIndex)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                var shortcut = (IWshShortcut)new WshShell().CreateShortcut(Path.Combine(folder, name + ".lnk"));
                shortcut.TargetPath = targetPath;
                shortcut.Arguments = arguments;
                shortcut.Description = description;
                shortcut.IconLocation = iconPath + "," + iconIndex;
                shortcut.Save();
                LogManager.LogInfo("Shortcut created: " + shortcut.FullName);
            }
            catch (Exception ex)
            {
                LogManager.LogError("CreateShortcut: " + name + " " + ex.Message);
            }
        }

        /// <summary>
        /// Removes every shortcut a full install creates, the start menu folder with it.
        /// </summary>
        public static void DeleteShortcutsSetupTypeFull()
        {
            Utility.DeleteFile(Path.Combine(PublicDesktop, AppConstant.LNK_DESKTOP + ".lnk"));
            Utility.DeleteDirectory(StartMenuSync, true);
            Utility.DeleteFile(Path.Combine(Utility.InstallFolder, AppConstant.LNK_STARTMENU_UNINSTALL_PROGRAMFOLDER + ".lnk"));
            Utility.DeleteFile(Path.Combine(GetStartupLocation(), AppConstant.LNK_AUTOSTART + ".lnk"));
        }
    }
}
