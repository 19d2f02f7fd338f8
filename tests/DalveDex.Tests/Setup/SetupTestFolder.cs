using System;
using System.IO;
using Xunit;

namespace DalveDex.Tests.Setup
{
    /// <summary>
    /// The Setup tests share static state (Utility's folders, the registry, the current
    /// directory), so they run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SetupCollection
    {
        public const string Name = "Setup";
    }

    /// <summary>
    /// A fresh temp folder per test, deleted afterwards. Mono keeps HKLM and HKCR under
    /// $MONO_REGISTRY_PATH and HKCU under $HOME/.mono/registry, both read once per process (HOME
    /// before any test runs), so test.runsettings sets both to temp folders.
    /// </summary>
    public abstract class SetupTestFolder : IDisposable
    {
        protected readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid())).FullName;

        public void Dispose() => Directory.Delete(Folder, true);

        protected static void AssertRegistryInTemp(bool currentUser = false)
        {
            Assert.StartsWith(Path.GetTempPath(), Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "MONO_REGISTRY_PATH not set");
            if (currentUser) Assert.StartsWith(Path.GetTempPath(), Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        }
    }
}
