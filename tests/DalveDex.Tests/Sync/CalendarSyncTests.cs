/*
 * Drives TrayProgram's sync engine between the test server's calendar folders and the Outlook
 * view. Each test gets a new TrayProgram with calendar sync turned on and disposes it afterwards.
 * Server events are made by writing .ics files straight into a calendar folder. Outlook items are
 * changed through OutlookView, and each test then runs the engine and checks both sides. The tests
 * join the serial Setup collection, so they never run alongside the Setup tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalveDex.Sync;
using DalveDex.Sync.Datatypes.Calendars;
using Xunit;

namespace DalveDex.Tests.Sync
{
    [Collection(Setup.SetupCollection.Name)]
    public class CalendarSyncTests : IDisposable
    {
        /// <summary>
        /// The Outlook folder group that the synced calendars are placed in.
        /// </summary>
        private const string Group = "Brirenix Kalender";

        private readonly TrayProgram _tray = new TrayProgram();

        public CalendarSyncTests()
        {
            // Sync is turned on before any test builds an engine.
            _tray.ConfigurationManager.EnableCalendarSync();
        }

        public void Dispose() => _tray.Dispose();

        private string Calendar(string name) => Path.Combine(_tray.Server.UserFolder, "calendars", name);

        private void ServerEvent(string calendar, string file, string subject) =>
            File.WriteAllText(Path.Combine(Calendar(calendar), file),
                "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:" + file + "\r\nSUMMARY:" + subject + "\r\nDTSTART:20300105T100000\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");

        private static string[] Subjects(string folder) =>
            OutlookView.Items(folder).Select(i => (string)i.Subject).OrderBy(s => s).ToArray();

        [Fact]
        public void SyncNowBringsServerEventsIntoTheGroupAndPushesOutlookAppointmentsAndEdits()
        {
            ServerEvent("home", "dentist.ics", "Zahnarzt");
            ServerEvent("holidays", "newyear.ics", "Neujahr");
            var engine = _tray.BuildSyncEngine();
            // StartSync runs in the background. The event is set when the run finishes or fails,
            // and a failure reason is kept for the check below.
            var done = new ManualResetEventSlim();
            SyncFailedReason? failure = null;
            engine.SyncFinished += (s, e) => done.Set();
            engine.SyncFailed += (s, e) => { failure = e.Reason; done.Set(); };

            engine.StartSync();
            // The first run must end within 30 seconds.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            var appointment = OutlookView.NewItem("home", 1);
            appointment.Subject = "Mittagessen";
            appointment.Start = new DateTime(2030, 1, 6, 12, 0, 0);
            appointment.Save();
            var dentist = OutlookView.Items("home").Single(i => i.Subject == "Zahnarzt");
            dentist.Subject = "Zahnarzt (verlegt)";
            dentist.Save();
            // The second run is called directly, and the assertions read its result as soon as it
            // returns.
            engine.Synchronize();

            Assert.Null(failure);
            Assert.Equal(new[] { "home" }, OutlookView.GroupFolders(Group));
            Assert.Equal(new[] { "Mittagessen", "Zahnarzt (verlegt)" }, Subjects("home"));
            // Single requires exactly one new file beside dentist.ics, which is the pushed
            // appointment.
            var pushed = Directory.GetFiles(Calendar("home"), "*.ics").Single(f => !f.EndsWith("dentist.ics"));
            Assert.Contains("SUMMARY:Mittagessen", File.ReadAllText(pushed));
            Assert.Contains("SUMMARY:Zahnarzt (verlegt)", File.ReadAllText(Path.Combine(Calendar("home"), "dentist.ics")));
            // The read-only calendar gets no folder and is not written to.
            Assert.Null(OutlookView.Folder("holidays"));
            // The read-only calendar still holds only its own file, so nothing was uploaded to it.
            Assert.Equal(new[] { "newyear.ics" }, Directory.GetFiles(Calendar("holidays"), "*.ics").Select(Path.GetFileName));
        }

        [Fact]
        public void AnEventCopiedInOutlookIsUploadedAsNewWhileTheOriginalKeepsItsServerEvent()
        {
            ServerEvent("home", "dentist.ics", "Zahnarzt");
            var engine = _tray.BuildSyncEngine();
            engine.Synchronize();
            var original = OutlookView.Items("home").Single();
            // A copy made in Outlook keeps the original's properties, its server href among them.
            var copy = OutlookView.NewItem("home", 1);
            copy.Subject = "Zahnarzt (Kopie)";
            copy.Start = original.Start;
            // The copy is given the original's href, so two Outlook items point to the same server
            // event.
            new OutlookCalendarSyncItem(copy) { Href = new OutlookCalendarSyncItem(original).Href }.SaveChangesToOutlook();
            // Moved out and back again, the original now comes after its copy.
            original.Move(OutlookView.Folder("Calendar")).Move(OutlookView.Folder("home"));
            engine.Synchronize();

            // Both items survive. The original keeps dentist.ics, and the copy is uploaded under a
            // file of its own.
            Assert.Equal(new[] { "Zahnarzt", "Zahnarzt (Kopie)" }, Subjects("home"));
            Assert.Contains("SUMMARY:Zahnarzt", File.ReadAllText(Path.Combine(Calendar("home"), "dentist.ics")));
            var uploaded = Directory.GetFiles(Calendar("home"), "*.ics").Single(f => !f.EndsWith("dentist.ics"));
            Assert.Contains("SUMMARY:Zahnarzt (Kopie)", File.ReadAllText(uploaded));
        }

        [Fact]
        public void DeletionsOnEitherSideAreCarriedOver()
        {
            ServerEvent("home", "dentist.ics", "Zahnarzt");
            ServerEvent("home", "lunch.ics", "Mittagessen");
            var engine = _tray.BuildSyncEngine();
            engine.Synchronize();

            // Deletes one event on the server and the other in Outlook, so each direction of
            // deletion is covered in a single run.
            File.Delete(Path.Combine(Calendar("home"), "dentist.ics"));
            OutlookView.Items("home").Single(i => i.Subject == "Mittagessen").Delete();
            engine.Synchronize();

            Assert.Empty(Subjects("home"));
            Assert.Empty(Directory.GetFiles(Calendar("home"), "*.ics"));
        }

        [Fact]
        public void CalendarRenamedOnTheServerRenamesItsFolderAndOneGoneLosesItsFolder()
        {
            // Adds a second writable calendar on the server, so the first run makes two folders in
            // the group.
            Directory.CreateDirectory(Calendar("work"));
            ServerEvent("work", "meeting.ics", "Besprechung");
            var engine = _tray.BuildSyncEngine();
            engine.Synchronize();
            Assert.Equal(new[] { "home", "work" }, OutlookView.GroupFolders(Group).OrderBy(n => n).ToArray());

            // Renames home by writing its .displayname file, the same file a PROPPATCH changes.
            File.WriteAllText(Path.Combine(Calendar("home"), ".displayname"), "Privat");
            Directory.Delete(Calendar("work"), true);
            engine.Synchronize();

            // The renamed calendar keeps one folder under its new name, and the folder of the
            // deleted calendar is gone.
            Assert.Equal(new[] { "Privat" }, OutlookView.GroupFolders(Group));
            Assert.Null(OutlookView.Folder("work"));
            Assert.Null(OutlookView.Folder("home"));
        }
    }
}
