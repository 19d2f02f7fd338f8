using System;
using System.Diagnostics;
using System.IO;

namespace Setup.Common
{
    /// <summary>
    /// The folders an install works with, and the file, process and version steps of installing
    /// and uninstalling. Failures are logged, not thrown.
    /// </summary>
    public static class Utility
    {
        public static string ProgramFilesFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
        }

        /// <summary>
        /// Starts at %ProgramFiles%\Brirenix\DalveDex; the installer replaces it with the chosen
        /// or registered folder.
        /// </summary>
        public static string InstallFolder { get; set; } = Path.Combine(ProgramFilesFolder, AppConstant.BRIRENIX_FOLDER, AppConstant.FolderInstall);

        public static string UninstallFolder { get; set; } = AppConstant.DefaultUninstallLocation;

        public static string UserDataFolder { get; set; }

        /// <summary>
        /// The version an install registers and installed versions are measured against.
        /// </summary>
        internal static Version ProductVersion
        {
            get { return typeof(Utility).Assembly.GetName().Version; }
        }

        public static void StopProcess(string processName)
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    process.Kill();
                    process.WaitForExit();
                    LogManager.LogInfo("Process stopped: " + processName);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("StopProcess: " + processName + " " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the files directly in the folder; subfolders stay.
        /// </summary>
        public static void DeleteFiles(string path)
        {
            if (!Directory.Exists(path)) return;
            foreach (string file in Directory.GetFiles(path))
            {
                DeleteFile(file);
            }
        }

        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    LogManager.LogInfo("File deleted: " + path);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("DeleteFile: " + path + " " + ex.Message);
            }
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive);
                    LogManager.LogInfo("Directory deleted: " + path);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("DeleteDirectory: " + path + " " + ex.Message);
            }
        }

        /// <summary>
        /// Rates a registered version against this one: none registered or an unreadable one is
        /// Unknown, a lower major version Legacy, then Old, Actual or New.
        /// </summary>
        public static SoftwareVersion VersionStatus(string version)
        {
            if (string.IsNullOrEmpty(version)) return SoftwareVersion.Unknown;

            Version installed;
            if (!Version.TryParse(version, out installed)) return SoftwareVersion.Unknown;

            if (installed.Major < ProductVersion.Major) return SoftwareVersion.Legacy;
            int compare = installed.CompareTo(ProductVersion);
            return compare < 0 ? SoftwareVersion.Old : compare == 0 ? SoftwareVersion.Actual : SoftwareVersion.New;
        }

        public static void ShowUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                LogManager.LogError("ShowUrl: " + url + " " + ex.Message);
            }
        }
    }
}
