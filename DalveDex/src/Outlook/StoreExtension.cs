using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Outlook
{
    public static class StoreExtension
    {
        private static readonly string OfflineDataFileExtension = ".ost";

        public static bool IsOfflineDataFile(this Store store)
        {
            var filePath = store.FilePath;
            // A store with no file path also counts as offline, not only one whose file ends in
            // .ost. The extension matches in any letter case, as Windows file names do.
            return string.IsNullOrEmpty(filePath) || string.Equals(System.IO.Path.GetExtension(filePath), OfflineDataFileExtension, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
