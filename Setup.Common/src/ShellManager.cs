using System;
using System.Runtime.InteropServices;

namespace Setup.Common
{
    public static class ShellManager
    {
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Tells Explorer to redraw the desktop, so removed shortcuts and icons disappear at once.
        /// </summary>
        public static void RefreshDesktop()
        {
            try
            {
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                LogManager.LogError("RefreshDesktop: " + ex.Message);
            }
        }
    }
}
