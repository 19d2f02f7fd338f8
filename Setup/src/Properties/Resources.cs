using System.IO;

namespace Setup.Properties
{
    /// <summary>
    /// Files embedded in the installer besides the zip payloads.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Microsoft's .NET Framework 4.8 offline installer.
        /// </summary>
        internal static byte[] GetFrameworkExe()
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Setup.Resources.ndp48-x86-x64-allos-enu.exe"))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
