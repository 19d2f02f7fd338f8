/*
 * Finds which Outlook version is installed by probing the Office registry keys, and stores the
 * result in the static CurrentVersionOutlook field. CheckVersionOutlook chooses the order of hives
 * by system bitness. Each reader tries 16.0, 15.0, 14.0 and 12.0 in that order and takes the first
 * InstallRoot key whose Path value points at a folder holding Outlook.exe. A later reader runs
 * only while the result is still Undefined or NotChecked, so the first hive with a match wins.
 * Callers must run CheckVersionOutlook before reading the field.
 */
using System;
using Microsoft.Win32;
using System.IO;
using Setup.Common;
using Setup.Common.SystemEnvironment;

namespace Setup.Extension.PimPlugin
{
    public class PluginHelper
    {
        /// <summary>
        /// OFFICE and OFFICE_WOW are opened under a hive, and the OUTLOOK_* values are relative to
        /// them, so OFFICE with OUTLOOK_16 gives
        /// SOFTWARE\Microsoft\Office\16.0\Outlook\InstallRoot.
        /// </summary>
        private const string OFFICE = "SOFTWARE\\Microsoft\\Office";
        private const string OFFICE_WOW = "SOFTWARE\\Wow6432Node\\Microsoft\\Office";
        private const string OUTLOOK_12 = "12.0\\Outlook\\InstallRoot";
        private const string OUTLOOK_14 = "14.0\\Outlook\\InstallRoot";
        private const string OUTLOOK_15 = "15.0\\Outlook\\InstallRoot";
        private const string OUTLOOK_16 = "16.0\\Outlook\\InstallRoot";
        private const string OUTLOOKEXE = "Outlook.exe";

        /// <summary>
        /// Shared result of the last check; it stays NotChecked until CheckVersionOutlook runs.
        /// Each reader resets it to Undefined before probing, so after a check on either supported
        /// bitness it is Undefined unless a version was found.
        /// </summary>
        public static OutlookVersion CurrentVersionOutlook = OutlookVersion.NotChecked;

        public static void CheckVersionOutlook()
        {
            LogManager.LogInfo("CheckVersionOutlook: Start");
            // On 64-bit systems the Wow6432Node view of HKLM is tried first, then the plain HKLM
            // key, then HKCU; on 32-bit systems only HKLM and then HKCU are tried. Example: 16.0
            // under Wow6432Node with Outlook.exe present gives New2016, and the other hives are
            // never read.
            switch (SystemManager.CurrentBitSystem)
            {
                case BitSystem.Bit_86:
                    ReadVersionMicrosoftOutlookHKLM();
                    // The HKCU key is read only when HKLM gave no match, so a machine-wide install
                    // takes precedence over a per-user one.
                    if (CurrentVersionOutlook == OutlookVersion.Undefined || CurrentVersionOutlook == OutlookVersion.NotChecked)
                        ReadVersionMicrosoftOutlookHKCU();
                    break;
                case BitSystem.Bit_64:
                    ReadVersionMicrosoftOutlookHKLMWOW();
                    if (CurrentVersionOutlook == OutlookVersion.Undefined || CurrentVersionOutlook == OutlookVersion.NotChecked)
                        ReadVersionMicrosoftOutlookHKLM();
                    if (CurrentVersionOutlook == OutlookVersion.Undefined || CurrentVersionOutlook == OutlookVersion.NotChecked)
                        ReadVersionMicrosoftOutlookHKCU();
                    break;
                // Any other bitness value reads nothing, so CurrentVersionOutlook keeps its prior
                // value, which is NotChecked on a first call.
                default:
                    break;
            }
            // The logged value is the enum name, e.g. "CurrentVersionOutlook: Outlook2010".
            LogManager.LogInfo("CurrentVersionOutlook: " + CurrentVersionOutlook);
        }

        /// <summary>
        /// Reads under HKLM\SOFTWARE\Microsoft\Office. Newer version keys are probed first and the
        /// method returns on the first match, so a machine with both 15.0 and 16.0 registered
        /// reports New2016.
        /// </summary>
        private static void ReadVersionMicrosoftOutlookHKLM()
        {
            try
            {
                // Reset before opening the key, so a missing Office key or an exception leaves
                // Undefined and lets CheckVersionOutlook fall through to the next hive.
                CurrentVersionOutlook = OutlookVersion.Undefined;
                using (RegistryKey keyOffice = Registry.LocalMachine.OpenSubKey(@OFFICE))
                {
                    if (keyOffice == null)
                        return;

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_16))
                    {
                        // A key alone is not enough: the version is accepted only if Outlook.exe
                        // exists in the folder named by the key's Path value.
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.New2016;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            // Returning here skips the older version keys; the enclosing using
                            // blocks still dispose both keys.
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_15))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Newer2013;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_14))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2010;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_12))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2007;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry errors such as denied access are logged and swallowed, and the field
                // keeps whatever was last assigned.
                LogManager.LogError("ReadVersion_MicrosoftOutlook: " + ex.Message);
            }
        }

        /// <summary>
        /// Same probe as the HKLM reader but under HKCU, used as the last fallback. For 14.0 and
        /// 12.0 it also logs a miss, whether the key is absent or lacks Outlook.exe.
        /// </summary>
        private static void ReadVersionMicrosoftOutlookHKCU()
        {
            try
            {
                CurrentVersionOutlook = OutlookVersion.Undefined;
                using (RegistryKey keyOffice = Registry.CurrentUser.OpenSubKey(@OFFICE))
                {
                    if (keyOffice == null)
                        return;

                    CurrentVersionOutlook = OutlookVersion.Undefined;
                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_16))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.New2016;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_15))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Newer2013;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }

                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_14))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2010;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                        else
                            LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_14));
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_12))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2007;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                        else
                            LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_12));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ReadVersion_MicrosoftOutlook: " + ex.Message);
            }
        }

        /// <summary>
        /// Same probe under HKLM\SOFTWARE\Wow6432Node\Microsoft\Office, tried first on 64-bit
        /// systems.
        /// </summary>
        private static void ReadVersionMicrosoftOutlookHKLMWOW()
        {
            try
            {
                CurrentVersionOutlook = OutlookVersion.Undefined;
                using (RegistryKey keyOffice = Registry.LocalMachine.OpenSubKey(@OFFICE_WOW))
                {
                    if (keyOffice == null)
                        return;

                    CurrentVersionOutlook = OutlookVersion.Undefined;
                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_16))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.New2016;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_15))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Newer2013;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_14))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2010;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                        else
                            LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_14));
                    }

                    using (RegistryKey keyOutlook = keyOffice.OpenSubKey(@OUTLOOK_12))
                    {
                        if (keyOutlook != null && OutlookFileExists(keyOutlook))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2007;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook.Name);
                            return;
                        }
                        else
                            LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_12));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ReadVersion_MicrosoftOutlook_Wow: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the key's Path value, joins Outlook.exe onto it and checks that the file exists;
        /// any exception is logged and reported as false.
        /// </summary>
        private static bool OutlookFileExists(RegistryKey keyOutlook)
        {
            bool IsExists = false;
            try
            {
                // A missing Path value defaults to an empty string, so the check becomes
                // File.Exists("Outlook.exe"), which is resolved against the process's current
                // directory.
                if (keyOutlook != null && File.Exists(Path.Combine(keyOutlook.GetValue("Path", "").ToString(), OUTLOOKEXE)))
                    IsExists = true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("CheckExeExists: " + ex.Message);
            }
            return IsExists;
        }
    }
}
