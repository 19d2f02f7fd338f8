using System;
using System.IO;

namespace Setup.Common
{
    public static class SecurityManager
    {
        /// <summary>
        /// Readies a folder for deletion: clears read-only and other attributes of everything in
        /// it, which Windows would otherwise refuse to delete.
        /// </summary>
        public static void PrepareFolder(string path)
        {
            try
            {
                foreach (string entry in Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(entry, FileAttributes.Normal);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("PrepairFolder: " + path + " " + ex.Message);
            }
        }
    }
}
