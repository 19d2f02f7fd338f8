/*
 * Checks that StartSyncAndPurge first syncs and then removes what the sync put into Outlook,
 * clearing both stored last-sync times, while a failed run leaves everything in place. The run
 * happens in the background, so the test waits on SyncFailed and polls IsSyncAndPurging.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace DalveDex.Tests.Sync
{
    [Collection(Setup.SetupCollection.Name)]
    public class SyncAndPurgeTests
    {
        [Fact]
        public void LogoutSyncsThenRemovesGroupFoldersAndAddressBookAndClearsLastSyncTimes()
        {
            using (var tray = new TrayProgram())
            {
                tray.ConfigurationManager.EnableCalendarSync();
                tray.ConfigurationManager.EnableContactSync();
                // One card on the server, so the contacts folder has an item for the purge to
                // remove.
                File.WriteAllText(Path.Combine(tray.Server.UserFolder, "addressBooks", "default", "a.vcf"), "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Muster;Erika;;;\r\nFN:Erika Muster\r\nEND:VCARD\r\n");
                var engine = tray.BuildSyncEngine();
                engine.Synchronize();
                Assert.NotNull(OutlookView.Folder("home"));
                Assert.Single(OutlookView.Items("Brirenix Kontakte"));

                // A sync that fails, here on a changed password, leaves the local data in place.
                var rejected = tray.BuildSyncEngine("changed");
                var failed = new ManualResetEventSlim();
                rejected.SyncFailed += (s, e) => failed.Set();
                rejected.StartSyncAndPurge();
                Assert.True(failed.Wait(TimeSpan.FromSeconds(30)));
                // SyncFailed alone does not mean the run has ended. Waiting for the flag to drop
                // keeps the asserts below from racing it.
                Assert.True(SpinWait.SpinUntil(() => !rejected.IsSyncAndPurging, TimeSpan.FromSeconds(30)));
                Assert.NotNull(OutlookView.Folder("home"));
                Assert.True(tray.ConfigurationManager.LastCalendarSync.IsSome);

                engine.StartSyncAndPurge();
                // Both conditions are awaited together, so the asserts run only once the flag is
                // off and the calendar time is cleared.
                Assert.True(SpinWait.SpinUntil(() => !engine.IsSyncAndPurging && tray.ConfigurationManager.LastCalendarSync.IsNone, TimeSpan.FromSeconds(30)));

                Assert.Null(OutlookView.GroupFolders("Brirenix Kalender"));
                Assert.Null(OutlookView.Folder("home"));
                Assert.Null(OutlookView.Folder("Brirenix Kontakte"));
                var stored = tray.ConfigurationStore.Load().Value;
                Assert.True(stored.LastCalendarSync.IsNone && stored.LastContactSync.IsNone);
                // The purge touches only Outlook and the stored times; the server's card file
                // stays.
                Assert.True(File.Exists(Path.Combine(tray.Server.UserFolder, "addressBooks", "default", "a.vcf")));
            }
        }
    }
}
