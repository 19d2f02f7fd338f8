/*
 * Checks the reason carried by SyncFailed for three failures: a rejected password, an event
 * Outlook can't import, and a server that can't be reached. Each test runs Synchronize on the
 * calling thread and reads the args that its handler caught.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DalveDex.Sync;
using DalveDex.Sync.Engine;
using Xunit;

namespace DalveDex.Tests.Sync
{
    [Collection(Setup.SetupCollection.Name)]
    public class SyncFailureTests : IDisposable
    {
        private readonly TrayProgram _tray = new TrayProgram();

        public SyncFailureTests()
        {
            _tray.ConfigurationManager.EnableCalendarSync();
        }

        public void Dispose() => _tray.Dispose();

        /// <summary>
        /// Returns null if SyncFailed was never raised, and the last args if it was raised more
        /// than once. IsSyncRunning must already be false once Synchronize returns.
        /// </summary>
        private SyncFailedEventArgs SyncAndGetFailure(SyncEngine engine)
        {
            SyncFailedEventArgs failure = null;
            engine.SyncFailed += (s, e) => failure = e;
            engine.Synchronize();
            Assert.False(engine.IsSyncRunning);
            return failure;
        }

        [Fact]
        public void RejectedPasswordFailsWithCredentialsRejected()
        {
            Assert.Equal(SyncFailedReason.CredentialsRejected, SyncAndGetFailure(_tray.BuildSyncEngine("changed")).Reason);
        }

        [Fact]
        public void EventOutlookCannotImportFailsWithInvalidEventNamingIt()
        {
            // A VEVENT with only SUMMARY and no DTSTART, stored as broken.ics in the home
            // calendar.
            File.WriteAllText(Path.Combine(_tray.Server.UserFolder, "calendars", "home", "broken.ics"), "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nSUMMARY:Ohne Beginn\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");

            var failure = SyncAndGetFailure(_tray.BuildSyncEngine());

            Assert.Equal(SyncFailedReason.InvalidEvent, failure.Reason);
            // Data names the offending file by its name on the server.
            Assert.Equal("broken.ics", failure.Data);
        }

        [Fact]
        public void UnreachableServerFailsAndRaisesWebError()
        {
            // The calendar URL on a closed port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port; after Stop nothing listens there, so the
            // engine's connection is refused.
            var closed = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/spica-xdav/principals/anna/calendars/");
            listener.Stop();
            var engine = _tray.BuildSyncEngine(calendarsUri: closed);
            var webError = false;
            engine.WebError += (s, e) => webError = true;

            // A refused connection has no specific reason and comes out as Unspecified, with
            // WebError raised as well.
            Assert.Equal(SyncFailedReason.Unspecified, SyncAndGetFailure(engine).Reason);
            Assert.True(webError);
        }
    }
}
