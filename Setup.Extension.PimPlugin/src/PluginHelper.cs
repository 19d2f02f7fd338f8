/*
 * Detects which Outlook version is installed by probing the Office InstallRoot registry keys for
 * versions 16.0, 15.0, 14.0 and 12.0, newest first. A key counts only if the folder in its Path
 * value contains Outlook.exe. CheckVersionOutlook picks an order of hives from the system bitness
 * and calls the readers in turn until one sets a concrete version. The result lives in the static
 * CurrentVersionOutlook, which callers read after calling CheckVersionOutlook.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Setup.Common;
using SystemEnvironment = Setup.Common.SystemEnvironment;

namespace Setup.Extension.PimPlugin
{
    public class PluginHelper
    {
        #region Constants

        private const string OFFICE = @"SOFTWARE\Microsoft\Office";
        /// <summary>
        /// Office key as seen through the Wow6432Node branch of HKLM; only the 64-bit path of
        /// CheckVersionOutlook uses it.
        /// </summary>
        private const string OFFICE_WOW = @"SOFTWARE\Wow6432Node\Microsoft\Office";
        /// <summary>
        /// These paths are relative to an Office key, and each reader joins them to OFFICE or
        /// OFFICE_WOW.
        /// </summary>
        private const string OUTLOOK_12 = @"12.0\Outlook\InstallRoot";
        private const string OUTLOOK_14 = @"14.0\Outlook\InstallRoot";
        private const string OUTLOOK_15 = @"15.0\Outlook\InstallRoot";
        private const string OUTLOOK_16 = @"16.0\Outlook\InstallRoot";
        /// <summary>
        /// Joined to a key's Path value to check that the executable really exists there.
        /// </summary>
        private const string OUTLOOKEXE = @"Outlook.exe";
        #endregion Constants

        #region Static Members

        /// <summary>
        /// Stays None until a check runs. Every reader first sets Unknown, so after a check
        /// this holds Unknown or a version. None remains only if the bitness is neither Bit32 nor
        /// Bit64.
        /// </summary>
        public static OutlookVersion CurrentVersionOutlook = OutlookVersion.None;

        /// <summary>
        /// On 32-bit systems the order is HKLM, then HKCU. On 64-bit systems it is HKLM
        /// Wow6432Node, then HKLM, then HKCU. If the bitness is neither, no reader runs and the
        /// field keeps whatever it held before, so a repeated call keeps the old result.
        /// </summary>
        public static void CheckVersionOutlook()
        {
            LogManager.LogInfo("CheckVersionOutlook: Start");

            // Each fallback below runs only while no reader has set a concrete version. Because
            // every reader first writes Unknown, a later reader can only replace a value when
            // nothing was found.
            if (SystemEnvironment.SystemManager.CurrentBitSystem == BitSystem.Bit32)
            {
                //SOFTWARE Hive
                ReadVersionMicrosoftOutlookHKLM();

                // Check for Outlook version through another hive
                if (CurrentVersionOutlook == OutlookVersion.Unknown || CurrentVersionOutlook == OutlookVersion.None)
                {
                    ReadVersionMicrosoftOutlookHKCU();
                }
            }
            else if (SystemEnvironment.SystemManager.CurrentBitSystem == BitSystem.Bit64)
            {
                //Wow6432Node Hive
                ReadVersionMicrosoftOutlookHKLMWOW();

                // Check for Outlook version through another hive
                if (CurrentVersionOutlook == OutlookVersion.Unknown || CurrentVersionOutlook == OutlookVersion.None)
                {
                    // Reached on 64-bit only when the Wow6432Node probe found nothing or the key
                    // was missing.
                    ReadVersionMicrosoftOutlookHKLM();
                }

                // Check for Outlook version through another hive current user
                if (CurrentVersionOutlook == OutlookVersion.Unknown || CurrentVersionOutlook == OutlookVersion.None)
                {
                    // The current-user hive is the last resort in both branches.
                    ReadVersionMicrosoftOutlookHKCU();
                }
            }

            // The enum name is logged, for example Outlook2013, or Unknown when no hive matched.
            LogManager.LogInfo("CurrentVersionOutlook: " + CurrentVersionOutlook);
        }
        #endregion Static Members

        #region Private Methods

        /// <summary>
        /// Unknown is written first, so a missing Office key or an exception still leaves Unknown,
        /// and CheckVersionOutlook then tries the next hive. Versions are probed newest first, and
        /// the first InstallRoot key whose Path holds Outlook.exe wins, so with both 16.0 and 14.0
        /// present the result is Outlook2016.
        /// </summary>
        private static void ReadVersionMicrosoftOutlookHKLM()
        {
            try
            {
                CurrentVersionOutlook = OutlookVersion.Unknown;

                // Determine Local Machine Hive
                using (RegistryKey keyOffice = Registry.LocalMachine.OpenSubKey(OFFICE))
                {
                    // No Office key in this hive: return with Unknown.
                    if (keyOffice == null) return;

                    using (RegistryKey keyOutlook2016 = keyOffice.OpenSubKey(OUTLOOK_16))
                    {
                        if (keyOutlook2016 != null && OutlookFileExists(keyOutlook2016))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2016;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2016.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook2013 = keyOffice.OpenSubKey(OUTLOOK_15))
                    {
                        if (keyOutlook2013 != null && OutlookFileExists(keyOutlook2013))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2013;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2013.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook2010 = keyOffice.OpenSubKey(OUTLOOK_14))
                    {
                        if (keyOutlook2010 != null && OutlookFileExists(keyOutlook2010))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2010;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2010.Name);
                            return;
                        }
                    }

                    // This is the last probe, so if it fails the method falls through and Unknown
                    // remains.
                    using (RegistryKey keyOutlook2007 = keyOffice.OpenSubKey(OUTLOOK_12))
                    {
                        if (keyOutlook2007 != null && OutlookFileExists(keyOutlook2007))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2007;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2007);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any registry or logging exception is only logged; the field keeps the value it
                // had reached, which is Unknown unless a match was already set.
                LogManager.LogError("ReadVersion_MicrosoftOutlook: " + ex.Message);
            }
        }

        /// <summary>
        /// Same newest-first probe as the HKLM reader, but under the current user hive, where
        /// CheckVersionOutlook always tries it last.
        /// </summary>
        private static void ReadVersionMicrosoftOutlookHKCU()
        {
            try
            {
                CurrentVersionOutlook = OutlookVersion.Unknown;

                // Determine Current User Hive
                using (RegistryKey keyOffice = Registry.CurrentUser.OpenSubKey(OFFICE))
                {
                    if (keyOffice == null) return;

                    CurrentVersionOutlook = OutlookVersion.Unknown;

                    using (RegistryKey keyOutlook2016 = keyOffice.OpenSubKey(OUTLOOK_16))
                    {
                        if (keyOutlook2016 != null && OutlookFileExists(keyOutlook2016))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2016;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2016.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook2013 = keyOffice.OpenSubKey(OUTLOOK_15))
                    {
                        if (keyOutlook2013 != null && OutlookFileExists(keyOutlook2013))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2013;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2013.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook2010 = keyOffice.OpenSubKey(OUTLOOK_14))
                    {
                        if (keyOutlook2010 != null && OutlookFileExists(keyOutlook2010))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2010;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2010.Name);
                            return;
                        }
                        // This is logged whenever the 14.0 probe did not match, whether the key is
                        // absent or its Path lacks Outlook.exe. Path.Combine joins with a
                        // backslash, so the text reads like a full registry path.
                        LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_14));
                    }

                    using (RegistryKey keyOutlook2007 = keyOffice.OpenSubKey(OUTLOOK_12))
                    {
                        if (keyOutlook2007 != null && OutlookFileExists(keyOutlook2007))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2007;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2007.Name);
                            return;
                        }
                        // Same message for the 12.0 probe; after it the method ends with Unknown.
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
        /// Same probe as the other readers, but under HKLM Wow6432Node, which CheckVersionOutlook
        /// tries first on 64-bit systems.
        /// </summary>
        private static void ReadVersionMicrosoftOutlookHKLMWOW()
        {
            try
            {
                CurrentVersionOutlook = OutlookVersion.Unknown;

                //Determine Local Machine Hive
                using (RegistryKey keyOffice = Registry.LocalMachine.OpenSubKey(OFFICE_WOW))
                {
                    if (keyOffice == null) return;

                    CurrentVersionOutlook = OutlookVersion.Unknown;

                    using (RegistryKey keyOutlook2016 = keyOffice.OpenSubKey(OUTLOOK_16))
                    {
                        if (keyOutlook2016 != null && OutlookFileExists(keyOutlook2016))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2016;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2016.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook2013 = keyOffice.OpenSubKey(OUTLOOK_15))
                    {
                        if (keyOutlook2013 != null && OutlookFileExists(keyOutlook2013))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2013;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2013.Name);
                            return;
                        }
                    }

                    using (RegistryKey keyOutlook2010 = keyOffice.OpenSubKey(OUTLOOK_14))
                    {
                        if (keyOutlook2010 != null && OutlookFileExists(keyOutlook2010))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2010;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2010.Name);
                            return;
                        }
                        // Logged when the 14.0 probe under Wow6432Node did not match, absent key
                        // or missing executable alike.
                        LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_14));
                    }

                    using (RegistryKey keyOutlook2007 = keyOffice.OpenSubKey(OUTLOOK_12))
                    {
                        if (keyOutlook2007 != null && OutlookFileExists(keyOutlook2007))
                        {
                            CurrentVersionOutlook = OutlookVersion.Outlook2007;
                            LogManager.LogInfo("Outlook Version Key: " + keyOutlook2007.Name);
                            return;
                        }
                        // After this last failed probe the method ends and the field holds
                        // Unknown.
                        LogManager.LogInfo("Cannot open key: " + Path.Combine(keyOffice.Name, OUTLOOK_12));
                    }

                }
            }
            catch (Exception ex)
            {
                // The log prefix differs from the other readers, so Wow6432Node failures can be
                // told apart in the log.
                LogManager.LogError("ReadVersion_MicrosoftOutlook_Wow: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the key's Path value, falling back to an empty string when the value is absent,
        /// and appends Outlook.exe. For example, a Path of C:\Office16 gives
        /// C:\Office16\Outlook.exe. An empty Path leaves just Outlook.exe, which File.Exists
        /// resolves against the current directory.
        /// </summary>
        private static bool OutlookFileExists(RegistryKey keyOutlook)
        {
            bool result = false;
            try
            {
                if (keyOutlook != null && File.Exists(Path.Combine(keyOutlook.GetValue("Path", "").ToString(), OUTLOOKEXE)))
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the value or building the path is logged and
                // reported as false, so the caller simply moves on to the next older version.
                LogManager.LogError("CheckExeExists: " + ex.Message);
            }
            return result;
        }
        #endregion Private Methods
    }
}
