// Stand-in for Windows Script Host's shell object (WScript.Shell), which is part of Windows and
// can't be had here. It holds only what the launcher and the installer call: CreateShortcut, and a
// shortcut whose Save() writes the shortcut file (as plain "Name=value" lines, not the binary .lnk
// format) with its target, arguments, description and icon.
using System.IO;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object; creates shortcut objects.
    /// </summary>
    public class WshShell
    {
        /// <summary>
        /// Returns a shortcut for <paramref name="pathLink"/>; nothing is written before its Save().
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    /// <summary>
    /// A shortcut that <see cref="WshShell.CreateShortcut"/> hands out.
    /// </summary>
    internal class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public string Arguments { get; set; }

        public string Description { get; set; }

        public string IconLocation { get; set; }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "Description=" + Description,
                "IconLocation=" + IconLocation
            });
        }
    }
}
