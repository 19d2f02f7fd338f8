/*
 * Checks the update flow against files served from the test server's www folder. Update.xml is an
 * HTML page whose script names versions.xml, which lists one update per OS. A Windows version
 * above the program's is reported, downloaded and started with /U; a Windows version equal to the
 * program's is not reported.
 */
using System;
using System.IO;
using System.Threading;
using DalveDex.Update;
using Xunit;

namespace DalveDex.Tests.Tray
{
    [Collection(Setup.SetupCollection.Name)]
    public class UpdateTests
    {
        [Fact]
        public void NewerVersionIsReportedDownloadedAndStartedWithUSameVersionIsNot()
        {
            using (var tray = new TrayProgram())
            {
                var www = Path.Combine(tray.Server.Data, "www");
                var host = "http://127.0.0.1:" + tray.Server.Port;
                var record = Path.Combine(tray.Folder, "setup-arguments");
                RecordingProgram.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(www, "files")).FullName, "Setup.exe"), record);
                Directory.CreateDirectory(Path.Combine(www, "download"));
                File.WriteAllText(Path.Combine(www, "download", "Update.xml"),
                    "<html><script>var target = '" + host + "/files/versions.xml';</script></html>");
                // Each call rewrites versions.xml with a Mac entry at 9.0 and a Windows entry at
                // the given version. The false result for an equal Windows version shows that the
                // Mac entry is ignored.
                Action<string> publish = version => File.WriteAllText(Path.Combine(www, "files", "versions.xml"),
                    "<Product><Updates><Update os=\"Mac\" version=\"9.0\" url=\"" + host + "/files/Setup.dmg\" />" +
                    "<Update os=\"Windows\" version=\"" + version + "\" url=\"" + host + "/files/Setup.exe\" /></Updates></Product>");
                var programVersion = typeof(Updater).Assembly.GetName().Version;
                var updater = new Updater(tray.HttpClient, new Uri(host + "/download/Update.xml"), programVersion);
                var newVersion = new ManualResetEventSlim();
                var started = new ManualResetEventSlim();
                // The callbacks set the two events, so the test can wait for the background check
                // and for the start of Setup.exe.
                var autoUpdater = new AutoUpdater(updater, newVersion.Set, started.Set);

                publish("1.0.0.1");
                autoUpdater.Start();
                Assert.True(newVersion.Wait(10000));
                autoUpdater.DownloadAndInstallNewVersion();
                Assert.True(started.Wait(10000));
                // The recorded arguments show that Setup.exe was started with /U and nothing else.
                Assert.Equal("/U", RecordingProgram.Arguments(record));

                publish(programVersion.ToString());
                // An equal version is not newer, so only a strictly higher Windows version counts.
                Assert.False(updater.CheckForNewVersion());
            }
        }
    }
}
