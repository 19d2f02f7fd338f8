/*
 * Installs files that are packed as manifest resources of the executing assembly.
 * InstallZipResource opens a resource as a password-protected zip archive and extracts it into a
 * folder. InstallResource copies a resource byte for byte into a single file through
 * ReadWriteStream. GetResourceList and CheckResource let a caller list the embedded names and test
 * a name before installing it. The public methods log failures and do not rethrow them, so callers
 * get no error when a resource is missing or a write fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Ionic.Zip;
using Setup.Common;

namespace Setup.Lib
{
    public class ZipResourceManager
    {
        #region PublicMethods

        public void InstallZipResource(string resourceName, string destinationPath)
        {
            try
            {

                // GetManifestResourceStream returns null for an unknown name; that case is turned
                // into an exception so it reaches the same log line as other failures. The name
                // must be the full manifest name, as returned by GetResourceList.
                Stream resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                if (resStream == null)
                {
                    throw new Exception("Resource not found: " + resourceName);
                }
                // The using block disposes the archive after extraction, and the password set next
                // is used when encrypted entries are read from it.
                using (ZipFile zipFile = ZipFile.Read(resStream))
                {
                    zipFile.Password = "<ZIP_PASSWORD>";
                    // Extracts all entries of the archive below destinationPath, overwriting files
                    // that are already there.
                    zipFile.ExtractAll(destinationPath, ExtractExistingFileAction.OverwriteSilently);
                    LogManager.LogInfo("Resource installed: " + resourceName + " Destination: " + destinationPath);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("InstallZipResource " + ex.Message);
            }
        }

        public void InstallResource(string resourceName, string destinationPath)
        {

            try
            {
                Stream resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                if (resStream == null)
                {
                    throw new Exception("Resource not found: " + resourceName);
                }
                // FileMode.Create makes a new file at destinationPath or truncates an existing
                // one; ReadWriteStream then copies into it and closes both streams.
                FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write);
                ReadWriteStream(resStream, fileStream);
                LogManager.LogInfo("Resource installed: " + resourceName + " Destination: " + destinationPath);
            }
            catch (Exception ex)
            {
                LogManager.LogError("InstallResource " + ex.Message);
            }
        }
        /// <summary>
        /// Copies the embedded resource names into a new list; if reading them fails, the list
        /// returned is empty or partial and the error is logged.
        /// </summary>
        public List<string> GetResourceList()
        {
            List<string> genericList = new List<string>();
            try
            {
                foreach (string name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    genericList.Add(name);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("GetResourceList: " + ex.Message);
            }
            return genericList;
        }

        /// <summary>
        /// List.Contains needs an exact match with the same letter case. A null list throws inside
        /// the try block, and the method then returns false.
        /// </summary>
        public bool CheckResource(string name, List<string> listResources)
        {
            try
            {
                if (listResources.Contains(name))
                {
                    LogManager.LogInfo("CheckResource: " + name);
                    return true;
                }
                LogManager.LogError("Resource not found: " + name);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogError("CheckResource: " + ex.Message);
                return false;
            }
        }

        #endregion PublicMethods

        #region PrivateMethods

        /// <summary>
        /// Copies in chunks of up to 256 bytes until Read returns 0; a 600-byte resource is read as
        /// 256, 256 and 88 bytes, and the fourth read returns 0 and ends the loop. Errors are
        /// logged and rethrown, so InstallResource logs them a second time.
        /// </summary>
        private static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            try
            {
                const int bufferSize = 256;
                byte[] buffer = new byte[bufferSize];
                int bytesRead = readStream.Read(buffer, 0, bufferSize);
                while (bytesRead > 0)
                {
                    writeStream.Write(buffer, 0, bytesRead);
                    bytesRead = readStream.Read(buffer, 0, bufferSize);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ReadWriteStream " + ex.Message);
                throw;
            }
            finally
            {
                // Both streams are closed here, also after a failure, so callers must not use them
                // afterwards.
                readStream.Close();
                writeStream.Close();
            }
        }

        #endregion PrivateMethods
     }
}
