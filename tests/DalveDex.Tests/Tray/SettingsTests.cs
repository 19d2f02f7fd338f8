/*
 * Checks that ConfigurationChanged fires only when a switch actually changes value. It also checks
 * that the switches, the first-start flag and the client id survive into a new
 * ConfigurationManager over the same folder.
 */
using DalveDex.Configuration;
using DalveDex.Tracking;
using Xunit;

namespace DalveDex.Tests.Tray
{
    [Collection(Setup.SetupCollection.Name)]
    public class SettingsTests
    {
        [Fact]
        public void SwitchesRaiseChangedOnlyOnChangeAndAreKeptForTheNextStart()
        {
            using (var tray = new TrayProgram())
            {
                var changes = 0;
                tray.ConfigurationManager.ConfigurationChanged += (sender, e) => changes++;
                Assert.True(tray.ConfigurationManager.FirstStart);

                // "Übernehmen" with calendar on and contacts off, then with both on
                tray.ConfigurationManager.EnableCalendarSync();
                tray.ConfigurationManager.DisableContactSync();
                tray.ConfigurationManager.EnableCalendarSync();
                tray.ConfigurationManager.EnableContactSync();
                tray.ConfigurationManager.ClearFirstStart();
                tray.ConfigurationManager.DisableContactSync();

                // With both switches starting off, the three counted changes are calendar on,
                // contacts on and contacts off. The repeated calls change nothing, and
                // ClearFirstStart must not raise the event.
                Assert.Equal(3, changes);
                // A second manager over a new store on the same folder reads what the first one
                // saved, as the next program start would.
                var next = new ConfigurationManager(new ConfigurationStore(tray.Folder), tray.LoginManager,
                    new AteClientIdFactory(), tray.EmailAccountManager, tray.OutlookConnector);
                Assert.True(next.CalendarSyncEnabled);
                Assert.False(next.ContactSyncEnabled);
                Assert.False(next.FirstStart);
                Assert.Equal(tray.ConfigurationManager.ClientId, next.ClientId);
            }
        }
    }
}
