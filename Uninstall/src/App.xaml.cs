/*
 * Sets up the uninstaller process in its constructor by doing three things in a fixed order. First
 * it registers a resolver that loads missing assemblies from resources embedded in the executable.
 * Second it logs exceptions left unhandled on the UI dispatcher. Third it relaunches the program
 * from the temp folder. The resolver comes first so that libraries loaded afterwards, including
 * the logger used by the dispatcher handler, can be served from resources. When the executable
 * runs from any folder other than the temp folder, SelfCopy copies it there, starts the copy and
 * ends this process; the copy then finds both folders equal and continues past SelfCopy.
 */
namespace Setup
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Setup.Common;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            ResolveRuntimeAssembly();
            HandlingDispatcherUnhandledException();
            SelfCopy();
        }

        private static void SelfCopy()
        {
            Assembly appAssembly = Assembly.GetExecutingAssembly();
            string folder = Path.GetDirectoryName(appAssembly.Location);
            string tempFolder = Path.GetTempPath();
            // GetTempPath returns a path ending in a backslash, so one trailing backslash is
            // trimmed from each path before they are compared; for example "C:\Temp\" becomes
            // "C:\Temp", which then matches the directory name "C:\Temp".
            if (! string.IsNullOrEmpty(folder) && folder.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                folder = folder.Substring(0, folder.Length - 1);
            }

            if (! string.IsNullOrEmpty(tempFolder) && tempFolder.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                tempFolder = tempFolder.Substring(0, tempFolder.Length - 1);
            }

            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(tempFolder))
            {
                return;
            }

            // The process is already running from the temp folder (compared ignoring case), so it
            // stays in this process and does not copy itself again.
            if (string.Compare(folder, tempFolder, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return;
            }

            // copy file to temp
            string fileName = Path.GetFileName(appAssembly.Location);
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            string destPath = Path.Combine(Path.GetTempPath(), fileName);
            // File.Copy without the overwrite flag throws if the target exists, so an earlier copy
            // is deleted first.
            if (File.Exists(destPath))
            {
                File.Delete(destPath);
            }

            File.Copy(appAssembly.Location, destPath);

            if (File.Exists(destPath))
            {
                // The copy is started, then half a second later Environment.Exit ends this process
                // with code 0, so the constructor never returns in this instance.
                Process.Start(destPath);
                Thread.Sleep(500);
                Environment.Exit(0);
            }
        }

        private static void HandlingDispatcherUnhandledException()
        {
            // to catch exception in event delegate before unhandled
            Application.Current.DispatcherUnhandledException += (sender, args) =>
            {
                Exception exception = args.Exception;
                if (exception != null && ! string.IsNullOrEmpty(exception.Message))
                {
                    // args.Handled is left false, so after being logged the exception still goes
                    // on as unhandled.
                    LogManager.LogError("DispatcherUnhandledException: " + args.Exception.Message);
                }
            };
        }

        private void ResolveRuntimeAssembly()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                Assembly loadAssembly;
                string resourceString = this.GetType().Namespace + ".LibraryResource.";
                // Maps the requested display name to an embedded resource name; for example
                // "Setup.Common, Version=..." becomes "Setup.LibraryResource.Setup.Common.dll",
                // because the namespace of App is "Setup".
                string libraryName = new AssemblyName(args.Name).Name + ".dll";
                resourceString += libraryName;
                using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceString))
                {
                    if (manifestResourceStream == null)
                    {
                        // With no matching resource, returning null lets the runtime report the
                        // load failure in its usual way.
                        return null;
                    }

                    // The whole resource is read into a byte array and loaded from memory, so the
                    // loaded assembly has no file location.
                    var assemblyData = new byte[manifestResourceStream.Length];
                    manifestResourceStream.Read(assemblyData, 0, assemblyData.Length);
                    loadAssembly = Assembly.Load(assemblyData);
                }

                return loadAssembly;
            };
        }
    }
}
