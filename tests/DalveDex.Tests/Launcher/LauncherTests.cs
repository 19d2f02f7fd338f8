/*
 * Runs the built launcher under Mono as a separate process. Each test class instance gets its own
 * temp root holding an install folder with fake x64 and x86 programs, a work folder and a home
 * folder. A test first calls SetRegistry, which fills a fresh registry folder through the stub
 * script. It then calls Run, which passes that folder as MONO_REGISTRY_PATH to the launcher.
 * Finally RecordedArguments waits until the fake program has written the arguments it got. Dispose
 * deletes the whole root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DalveDex.Tests.Launcher
{
    /// <summary>
    /// Runs the built DalveDex.Launcher.exe under Mono with its registry values written by
    /// stubs/MonoRegistry into a temp folder, HOME in a temp folder, and at x64\DalveDex.exe and
    /// x86\DalveDex.exe of the install folder a script that records its arguments. DISPLAY is
    /// unset, so a message box would end the launcher with an error instead of blocking.
    /// </summary>
    public sealed class LauncherTests : IDisposable
    {
        /// <summary>
        /// Expects the launcher executable to lie in the test assembly's output folder.
        /// </summary>
        private static readonly string Launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalveDex.Launcher.exe");

        /// <summary>
        /// A new GUID for each test instance keeps the temp folders of tests apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid());

        public LauncherTests()
        {
            foreach (var bitness in new[] { "x64", "x86" })
            {
                var program = Path.Combine(Directory.CreateDirectory(Path.Combine(Install, bitness)).FullName, "DalveDex.exe");
                // The script goes to its own folder, writes its arguments to args.tmp and then
                // renames it to args.txt. A reader that waits for args.txt therefore never sees a
                // half-written file.
                File.WriteAllText(program, "#!/bin/sh\ncd \"$(dirname \"$0\")\"\necho \"$@\" > args.tmp\nmv args.tmp args.txt\n");
                // The shell script needs the executable bit to be started as DalveDex.exe. The
                // test waits for chmod to finish before any test runs the launcher.
                Process.Start("chmod", "+x " + program).WaitForExit();
            }

            Directory.CreateDirectory(Work);
        }

        private string Install => Path.Combine(_root, "install");

        private string Work => Path.Combine(_root, "work");

        // Mono has no Startup folder (""), so the launcher's "\DalveDex.lnk" lands in its working folder.
        private string Shortcut => Path.Combine(Work, Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\DalveDex.lnk");

        [Theory]
        [InlineData("x64")]
        [InlineData("x86")]
        public void StartsDalveDexOfOutlooksBitnessWithTheArguments(string bitness)
        {
            // Passes these values, in this order, to the registry stub script.
            var registry = SetRegistry(Install, "16", bitness);

            Assert.Equal(0, Run(registry, "-a", "b"));
            Assert.Equal("-a b", RecordedArguments(bitness));
            // No args.txt in the other bitness folder shows that only one program was started.
            Assert.False(File.Exists(Path.Combine(Install, bitness == "x64" ? "x86" : "x64", "args.txt")));
        }

        [Fact]
        public void ShortcutWritesStartupShortcutAndStartsDalveDex()
        {
            var registry = SetRegistry(Install, "16", "x64");

            // The launcher handles -shortcut itself and passes only the remaining -a on to
            // DalveDex.
            Assert.Equal(0, Run(registry, "-shortcut", "-a"));
            Assert.Equal("-a", RecordedArguments("x64"));
            // Only the first two lines of the written shortcut file are compared.
            Assert.Equal(new[] { "TargetPath=" + Launcher, "Arguments=-hidden" }, File.ReadAllLines(Shortcut).Take(2));
        }

        [Fact]
        public void UninstallAfterShortcutLeavesNoShortcutAndNoSettings()
        {
            Assert.Equal(0, Run(SetRegistry(Install, "16", "x64"), "-shortcut"));
            // Waits for the x64 script to run. Otherwise it could write args.txt after the delete
            // below and break the last assertion.
            RecordedArguments("x64");
            File.Delete(Path.Combine(Install, "x64", "args.txt"));
            // The settings folder is the DalveDex folder under HOME/.config, as HOME is set by
            // Start. Its sync/state file makes it a non-empty tree to remove.
            var settings = Directory.CreateDirectory(Path.Combine(_root, "home", ".config", "Brirenix", "DalveDex", "sync")).Parent.FullName;
            File.WriteAllText(Path.Combine(settings, "sync", "state"), "x");

            // An empty registry: any lookup would end in a message box, so exit code 0 shows none ran.
            Assert.Equal(0, Run(SetRegistry(""), "-uninstall"));
            Assert.False(File.Exists(Shortcut));
            Assert.False(Directory.Exists(settings));
            Assert.False(File.Exists(Path.Combine(Install, "x64", "args.txt")));
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each call makes a new registry folder, so values from one call never carry over to the
        /// next.
        /// </summary>
        private string SetRegistry(params string[] values)
        {
            var registry = Path.Combine(_root, "registry-" + Guid.NewGuid());
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder until it finds a folder holding stubs/MonoRegistry.
            // This folder must exist in some parent folder.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "MonoRegistry")))
            {
                dir = dir.Parent;
            }

            Directory.CreateDirectory(registry);
            var script = Path.Combine(dir.FullName, "stubs", "MonoRegistry", "set-registry.sh");
            // Wraps the script path and each value in quotes, so an empty value still reaches the
            // script as its own argument. The script must exit with 0.
            Assert.Equal(0, Start("sh", "\"" + script + "\" \"" + string.Join("\" \"", values) + "\"", registry));
            return registry;
        }

        private int Run(string registry, params string[] args)
        {
            // The launcher arguments are joined with spaces and not quoted, so each must be free
            // of spaces.
            return Start("mono", "\"" + Launcher + "\" " + string.Join(" ", args), registry);
        }

        private int Start(string fileName, string arguments, string registry)
        {
            // UseShellExecute must be false so that the environment variables below apply to the
            // started process.
            var info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = Work };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            info.EnvironmentVariables["HOME"] = Path.Combine(_root, "home");
            info.EnvironmentVariables.Remove("DISPLAY");
            using (var process = Process.Start(info))
            {
                // Fails the test if the process is still running after 60 seconds, and names the
                // program in the message.
                Assert.True(process.WaitForExit(60000), fileName + " did not end");
                return process.ExitCode;
            }
        }

        private string RecordedArguments(string bitness)
        {
            // Trim removes the newline that echo writes. A null from a program that never ran is
            // passed on as null.
            return RecordingProgram.Arguments(Path.Combine(Install, bitness, "args.txt"))?.Trim();
        }
    }
}
