/*
 * Persists one set of credentials as a single file inside a given directory, encrypted with
 * Windows DPAPI under the current user's scope. Store serialises through Credentials.ToBytes,
 * encrypts the bytes and overwrites the file; Load reverses those steps; Delete removes the file.
 * The path is rebuilt from the directory on every call, so the three methods act on the same file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using NLog;
using ZenleRo.Functional;

namespace DalveDex.Credential
{
    public class CredentialsStore : ICredentialsStore
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string CredentialsFile = "credentials.bin";
        private readonly string _directory;

        public CredentialsStore(string directory)
        {
            if (directory == null) throw new ArgumentNullException("directory");

            _directory = directory;
        }

        private string GetCredentialsFile()
        {
            return Path.Combine(_directory, CredentialsFile);
        }

        public void Store(Credentials credentials)
        {
            if (credentials == null) throw new ArgumentNullException("credentials");

            string credentialFile = GetCredentialsFile();
            Logger.Debug("Storing credentials in {0}", credentialFile);

            // No extra entropy is passed, so the bytes can be decrypted by code running as the
            // same Windows user but not under another account.
            byte[] data = ProtectedData.Protect(credentials.ToBytes(), null, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(credentialFile, data);
        }

        public Optional<Credentials> Load()
        {
            string credentialFile = GetCredentialsFile();
            if (File.Exists(credentialFile)) {
                Logger.Debug("Loading credentials from {0}", credentialFile);
                byte[] data = File.ReadAllBytes(credentialFile);
                // Unprotect throws a CryptographicException if the file was written by another
                // user or is corrupt, so Load fails instead of returning None.
                byte[] unprotectedData = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
                return Optional.Some(Credentials.FromBytes(unprotectedData));
            }

            Logger.Debug("Credentials file {0} doesn't exist", credentialFile);
            return Optional.None<Credentials>();
        }

        public void Delete()
        {
            string credentialFile = GetCredentialsFile();
            Logger.Debug("Deleting credentials file {0}", credentialFile);
            // File.Delete does not throw when the file is already gone, so deleting twice is
            // harmless.
            File.Delete(credentialFile);
        }
    }
}
