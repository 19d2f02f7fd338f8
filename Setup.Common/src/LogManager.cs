using System;
using System.IO;

namespace Setup.Common
{
    /// <summary>
    /// The setup programs' log file, and the folder steps whose outcome goes into it. Nothing is
    /// written while PathLog is empty; a failed write is ignored.
    /// </summary>
    public static class LogManager
    {
        private static readonly object Lock = new object();

        public static string PathLog { get; set; }

        public static void LogInfo(string message)
        {
            Write("INFO", message);
        }

        public static void LogError(string message)
        {
            Write("ERROR", message);
        }

        public static void CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                LogInfo("Directory created: " + path);
            }
            catch (Exception ex)
            {
                LogError("CreateDirectory: " + path + " " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the folder only when it is empty, e.g. the Brirenix folder once the product
        /// folder in it is gone.
        /// </summary>
        public static void CleanPath(string path)
        {
            try
            {
                if (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length == 0)
                {
                    Directory.Delete(path);
                    LogInfo("Empty directory deleted: " + path);
                }
            }
            catch (Exception ex)
            {
                LogError("CleanPath: " + path + " " + ex.Message);
            }
        }

        public static void DeleteDirectoryRecursive(string path)
        {
            Utility.DeleteDirectory(path, true);
        }

        private static void Write(string level, string message)
        {
            if (string.IsNullOrEmpty(PathLog)) return;
            try
            {
                // The installer logs from its worker thread and from the window at once.
                lock (Lock)
                {
                    File.AppendAllText(PathLog, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
