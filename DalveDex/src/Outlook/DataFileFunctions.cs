/*
 * Decides which Outlook store a sync should write into and creates a PST store when needed.
 * NeedsDataFile is true only for Outlook major version 16 or later whose default store is an
 * offline data file. AddStore mounts a Unicode PST at a path and then uses FindStoreWithPath to
 * get the new Store back and rename its root folder. Every lookup goes through the MAPI session's
 * Stores collection, so it sees only stores currently open in the profile.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Outlook
{
    internal class DataFileFunctions
    {
        private readonly Application _outlookApplication;
        /// <summary>
        /// The lowest Outlook major version for which NeedsDataFile checks the default store;
        /// compared against Version.Major.
        /// </summary>
        private static int MinVersion = 16;

        internal DataFileFunctions(Application application)
        {
            _outlookApplication = application;
        }

        internal Store GetDefaultStore()
        {
            return _outlookApplication.GetNamespace("MAPI").DefaultStore;
        }

        internal bool NeedsDataFile
        {
            get
            {
                Version result;
                // A version string that does not parse gives false. "16.0.1" has Major 16 and goes
                // on to the OST check, while "15.0" returns false.
                if (Version.TryParse(_outlookApplication.Version, out result))
                {
                    Console.WriteLine($"Outlook verion: {result}");
                    if (result.Major >= MinVersion)
                        return IsDefaultStoreOfflineDataFile();
                }
                return false;
            }
        }

        internal bool IsDefaultStoreOfflineDataFile()
        {
            Console.WriteLine($"Default file is OST: {_outlookApplication.Session.DefaultStore.IsOfflineDataFile()}");
            return _outlookApplication.Session.DefaultStore.IsOfflineDataFile();
        }

        /// <summary>
        /// Returns the first non-offline store whose file name without folder and extension equals
        /// preferredDataFileName. The comparison uses == and so is case-sensitive. If nothing
        /// matches, store is null and the result is false.
        /// </summary>
        internal bool TryFindAlternativeStore(string preferredDataFileName, out Store store)
        {
            var stores = _outlookApplication.Session.Stores;
            foreach (Store currentStore in stores)
            {
                if (!currentStore.IsOfflineDataFile())
                {
                    if (Path.GetFileNameWithoutExtension(currentStore.FilePath) == preferredDataFileName)
                    {
                        store = currentStore;
                        return true;
                    }

                }
            }
            store = null;
            return false;
        }

        internal Store AddStore(string fullPath, string storeName)
        {
            var outlookMapiNamespace = _outlookApplication.GetNamespace("MAPI");
            // AddStoreEx returns nothing usable, so the new store is found again by path. This
            // relies on its FilePath matching fullPath exactly.
            outlookMapiNamespace.AddStoreEx(fullPath, OlStoreType.olStoreUnicode);
            var createdStore = FindStoreWithPath(fullPath);
            // Renaming the root folder sets the name the store shows under in Outlook.
            createdStore.GetRootFolder().Name = storeName;
            return createdStore;
        }

        internal Store FindStoreWithPath(string filePath)
        {
            var stores = _outlookApplication.Session.Stores;
            foreach (Store currentStore in stores)
            {
                // Exact string match; on no match the method returns null.
                if (currentStore.FilePath == filePath)
                {
                    return currentStore;
                }
            }
            return null;
        }
    }
}
