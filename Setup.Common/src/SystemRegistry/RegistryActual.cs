/*
 * Writes, removes and reads the product's HKLM keys. RegisterSoftware fills both keys from
 * Utility.ProductVersion and DeleteFromRegistry removes both trees. The two readers fall back to
 * defaults when the product key is missing. Each method catches exceptions and only logs them, so
 * callers never see a failure, and a registration that fails midway keeps the values it already
 * wrote.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Setup.Common.SystemRegistry
{
    /// <summary>
    /// The installed software in HKLM: the product key, whose default value is the install folder
    /// the launcher reads, with the version and the uninstaller's folder, and the entry in Windows'
    /// list of installed programs.
    /// </summary>
    public static class RegistryActual
    {
        private const string KeyProduct = @"Software\Brirenix\DalveDex";
        private const string KeyUninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\DalveDex";
        private const string ValueVersion = "Version";
        private const string ValueUninstallLocation = "UninstallLocation";

        public static void RegisterSoftware(string installFolder, string uninstallFolder)
        {
            try
            {
                string version = Utility.ProductVersion.ToString();
                // CreateSubKey opens the key when it already exists, so a reinstall overwrites the
                // values in place.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyProduct))
                {
                    key.SetValue(string.Empty, installFolder);
                    key.SetValue(ValueVersion, version);
                    key.SetValue(ValueUninstallLocation, uninstallFolder);
                }

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyUninstall))
                {
                    // Windows' list of installed programs shows these values and uses
                    // UninstallString to start the uninstaller.
                    key.SetValue("DisplayName", AppConstant.ProductNames[0]);
                    key.SetValue("DisplayVersion", version);
                    key.SetValue("Publisher", AppConstant.BRIRENIX_FOLDER);
                    // For example, uninstallFolder "C:\ProgramData\Brirenix\DalveDex" gives
                    // "C:\ProgramData\Brirenix\DalveDex\Uninstall.exe".
                    key.SetValue("UninstallString", Path.Combine(uninstallFolder, AppConstant.FilenameExeUninstaller));
                }

                LogManager.LogInfo("RegisterSoftware: " + version + " " + installFolder);
            }
            catch (Exception ex)
            {
                LogManager.LogError("RegisterSoftware: " + ex.Message);
            }
        }

        public static void DeleteFromRegistry()
        {
            try
            {
                // With false, a missing key is no error, so a second uninstall goes on quietly.
                // Both deletes share one try, so a failure here skips the uninstall entry.
                Registry.LocalMachine.DeleteSubKeyTree(KeyProduct, false);
                Registry.LocalMachine.DeleteSubKeyTree(KeyUninstall, false);
                LogManager.LogInfo("DeleteFromRegistry");
            }
            catch (Exception ex)
            {
                LogManager.LogError("DeleteFromRegistry: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the registered version, install folder and uninstaller folder. When nothing is
        /// registered the version is empty and the folders are Utility's current ones.
        /// </summary>
        public static void ReadSoftwareVersionHklm(out string version, out string installLocation, out string uninstallLocation)
        {
            // The defaults are set before the try so the out parameters are assigned on every
            // path, a missing key or a caught exception included.
            version = string.Empty;
            installLocation = Utility.InstallFolder;
            uninstallLocation = Utility.UninstallFolder;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyProduct))
                {
                    if (key == null) return;
                    // GetValue returns the given default when a value is absent, so each missing
                    // value keeps the default set above.
                    version = (string)key.GetValue(ValueVersion, version);
                    installLocation = (string)key.GetValue(string.Empty, installLocation);
                    uninstallLocation = (string)key.GetValue(ValueUninstallLocation, uninstallLocation);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ReadSoftwareVersionHklm: " + ex.Message);
            }
        }

        /// <summary>
        /// The registered install folder, empty when there is none.
        /// </summary>
        public static string ReadInstallLocationHklm()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyProduct))
                {
                    // The using still disposes the key on return; a missing key and a missing
                    // default value both give the empty string.
                    return key == null ? string.Empty : (string)key.GetValue(string.Empty, string.Empty);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ReadInstallLocationHklm: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
