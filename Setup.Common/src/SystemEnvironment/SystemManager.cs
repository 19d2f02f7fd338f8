/*
 * Reports the running Windows' bitness and version family from Environment.
 */
using System;

namespace Setup.Common.SystemEnvironment
{
    public static class SystemManager
    {
        public static BitSystem CurrentBitSystem
        {
            // Asks about the operating system, not the process, so a 32-bit process on 64-bit
            // Windows still gets Bit64.
            get { return Environment.Is64BitOperatingSystem ? BitSystem.Bit64 : BitSystem.Bit32; }
        }

        /// <summary>
        /// Windows versions by their NT version number (6.0 Vista, 6.1 Windows 7, 6.2 and 6.3
        /// Windows 8, 10 Windows 10); any other system is Unknown.
        /// </summary>
        public static OS CurrentOperatingSystem
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT) return OS.Unknown;
                if (os.Version.Major == 10) return OS.Windows10;
                // Any major version other than 6 or 10, e.g. 5 for XP, ends as Unknown.
                if (os.Version.Major != 6) return OS.Unknown;
                switch (os.Version.Minor)
                {
                    case 0:
                        return OS.WindowsVista;
                    case 1:
                        return OS.Windows7;
                    default:
                        // Any minor version above 1 lands here, so 6.4 would also count as Windows
                        // 8.
                        return OS.Windows8;
                }
            }
        }
    }
}
