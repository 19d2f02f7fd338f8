/*
 * Cleanup steps for the uninstaller: stopping the product's processes, removing shortcuts,
 * per-user application data, a sync data folder at the drive root, the uninstaller executable,
 * leftover temp folders and the install folder. Each step is a static method with no shared state,
 * reading its paths and names from AppConstant and Utility. DeleteUsersData, CleanTemp and
 * DeleteApplicationFolder catch exceptions and log them through LogManager, so a failure inside
 * them does not reach the caller.
 */
using System;
using System.IO;
using System.Security.Principal;
using Setup.Common;
using Setup.Common.SystemEnvironment;
using Setup.Common.SystemSecurity;

namespace Setup.Lib
{
    public class UninstallManager
    {

        /// <summary>
        /// Targets the processes named by ProductNames entries 0 and 6 and by the extension-less
        /// file names of the starter, main and tool executables. There is no catch here, so an
        /// exception from StopProcess reaches the caller.
        /// </summary>
        static internal void StopApplication()
        {
            Utility.StopProcess(AppConstant.ProductNames[0]);
            Utility.StopProcess(Path.GetFileNameWithoutExtension(AppConstant.FilenameExeStarter));
            Utility.StopProcess(Path.GetFileNameWithoutExtension(AppConstant.FilenameExe));
            Utility.StopProcess(AppConstant.ProductNames[6]);
            Utility.StopProcess(Path.GetFileNameWithoutExtension(AppConstant.FilenameExeTool));
      }


        static internal void DeleteShortcuts()
        {
            LinkManager.DeleteShortcutsSetupTypeFull();
        }

        /// <summary>
        /// Finds every user profile by walking up from the current user's Desktop. The Desktop's
        /// parent is the profile folder, and that folder's parent holds all profiles. The part of
        /// the ApplicationData path below the profile is then reapplied to each profile. Example:
        /// Desktop C:\Users\a\Desktop and ApplicationData C:\Users\a\AppData\Roaming give endPath
        /// AppData\Roaming and profilesRoot C:\Users.
        /// </summary>
        static internal void DeleteUsersData()
        {
            try
            {
                string appDataRoot;
                string profileFolder;
                string profilesRoot;
                DirectoryInfo usersDir;

                appDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                profileFolder = Path.GetDirectoryName(
                   Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                if (string.IsNullOrEmpty(profileFolder)) return;
                // The +1 skips the separator that follows the profile folder in the
                // ApplicationData path.
                string endPath = appDataRoot.Substring(profileFolder.Length + 1);

                profilesRoot = Path.GetDirectoryName(profileFolder);

                if (string.IsNullOrEmpty(profilesRoot)) return;

                string[] userFolders = Directory.GetDirectories(profilesRoot);
                foreach (var userFolder in userFolders)
                {
                    foreach (string productName in AppConstant.ProductNames)
                    {

                        string userPath = Path.Combine(userFolder, endPath);
                        userPath = Path.Combine(userPath, AppConstant.BRIRENIX_FOLDER);
                        string userAppDataPath = Path.Combine(userPath, productName);
                        if (Directory.Exists(userAppDataPath))
                        {
                            SecurityManager.PrepareFolder(userAppDataPath);

                            // Checked again after PrepareFolder. When the folder is gone, only the
                            // parent cleanup below runs.
                            if (Directory.Exists(userAppDataPath))
                            {

                                string[] files = Directory.GetFiles(userAppDataPath);
                                // A failed delete stops the remaining files in this folder, but
                                // CleanPath still runs on it.
                                try
                                {
                                    foreach (var file in files)
                                    {
                                        var fullFilePath = Path.Combine(userAppDataPath, file);
                                        // Only files whose extension is ".pst", in any letter
                                        // case, are kept.
                                        if (!string.Equals(Path.GetExtension(fullFilePath), ".pst", StringComparison.OrdinalIgnoreCase))
                                            File.Delete(fullFilePath);
                                    }
                                }
                                catch
                                { }
                                LogManager.CleanPath(userAppDataPath);
                            }
                            // Removes the vendor folder in this profile once it is empty, which
                            // happens after the last product folder inside it is gone.
                            if (Directory.GetDirectories(userPath).Length == 0 && Directory.GetFiles(userPath).Length == 0
                                && Directory.Exists(userPath))
                                Directory.Delete(userPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk over all remaining profiles, but the sync data
                // cleanup below still runs.
                LogManager.LogError("DeleteUsersData: " + e.Message);
            }
            try
            {
                string pathFolderSyncData;
                // The sync data folder sits at the root of the drive holding LocalApplicationData.
                // For example, C:\ is combined with FOLDER_SyncData.
                string driveRoot = Directory.GetDirectoryRoot(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                pathFolderSyncData = Path.Combine(driveRoot, AppConstant.FOLDER_SyncData);
                if (!Directory.Exists(pathFolderSyncData))
                {
                    LogManager.LogInfo("Directory does not exist: " + pathFolderSyncData);
                    // This return only skips the sync folder deletion, since nothing else follows
                    // in the method.
                    return;
                }
                SecurityManager.PrepareFolder(pathFolderSyncData);
                LogManager.DeleteDirectoryRecursive(pathFolderSyncData);

            }
            catch (Exception e)
            {
                LogManager.LogError("DeleteUsersData2: " + e.Message);
            }
        }


        /// <summary>
        /// There is no catch here, so a failed delete reaches the caller.
        /// </summary>
        static internal void DeleteUninstallerFile()
        {
            string filePath = Path.Combine(Utility.UninstallFolder, AppConstant.FilenameExeUninstaller);
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        /// <summary>
        /// Deletes each top-level temp subfolder that is either completely empty, or has no
        /// subfolders and contains syncsetup.exe. Any failure stops the scan of the remaining
        /// folders and is logged.
        /// </summary>
        static internal void CleanTemp()
        {
            try
            {
                string[] dirs = Directory.GetDirectories(Path.GetTempPath());
                foreach (string dir in dirs)
                {
                    if (Directory.GetDirectories(dir).Length == 0 && Directory.GetFiles(dir).Length == 0)
                    {
                        Utility.DeleteDirectory(dir, true);
                    }
                    else if (Directory.GetDirectories(dir).Length == 0 &&
                        File.Exists(Path.Combine(dir, "syncsetup.exe")))
                    {
                        Utility.DeleteDirectory(dir, true);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.LogError("CleanTemp: " + e.Message);
            }
        }

        /// <summary>
        /// When the install folder exists, it is deleted and the method returns. Otherwise the
        /// method falls back to the vendor folder under Program Files, deletes each product's
        /// subfolder, and deletes the vendor folder only when nothing else remains in it.
        /// </summary>
        static internal void DeleteApplicationFolder()
        {
            try
            {
                string folder = Utility.InstallFolder;
                if (Directory.Exists(folder))
                {
                    Utility.DeleteDirectory(folder, true);
                    return;
                }
                if (!Directory.Exists(folder))
                {
                    folder = Path.Combine(Utility.ProgramFilesFolder, AppConstant.BRIRENIX_FOLDER);
                }

                foreach (string productName in AppConstant.ProductNames)
                {
                    Utility.DeleteDirectory(Path.Combine(folder, productName), true);
                }
                // If the fallback folder does not exist, GetFiles throws, and the catch below logs
                // the exception.
                if (Directory.GetFiles(folder).Length == 0 && Directory.GetDirectories(folder).Length == 0)
                {
                    Utility.DeleteDirectory(folder, true);
                }
                 
            }
            catch (Exception e)
            {
                LogManager.LogError("Exception, DeleteApplicationFolder: " + e.Message);
            }

        }
    }
}
