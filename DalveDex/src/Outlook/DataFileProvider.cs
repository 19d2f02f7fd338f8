/*
 * Returns the store to sync into. When DataFileFunctions says a data file is needed, that is the
 * PST named storeName in storagePath, reused if already open or added otherwise. In every other
 * case it is the profile's default store.
 */
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Outlook
{
    internal class DataFileProvider
    {
        private const string FileExtensionPST = "pst";

        public static Store GetPSTDataFile(Application application, string storeName, string storagePath)
        {
            DataFileFunctions dataFileFunctions = new DataFileFunctions(application);

            if (dataFileFunctions.NeedsDataFile)
            {
                // Example: storeName "X" and storagePath "dir" give "dir\X.pst" on Windows.
                string fullPath = Path.Combine(storagePath, $"{storeName}.{FileExtensionPST}");
                var preferredStore = dataFileFunctions.FindStoreWithPath(fullPath);
                if (preferredStore == null)
                    preferredStore = dataFileFunctions.AddStore(fullPath, storeName);
                return preferredStore;
            }
            return dataFileFunctions.GetDefaultStore();
        }
    }
}
