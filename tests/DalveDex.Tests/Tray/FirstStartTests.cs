/*
 * Checks the first-start cleanup that the startup code runs. With FirstStart set,
 * DeleteCalendarAndContactsFromOldSoftware removes the root folder whose name matches exactly and
 * keeps the one whose name only starts with it.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace DalveDex.Tests.Tray
{
    [Collection(Setup.SetupCollection.Name)]
    public class FirstStartTests
    {
        [Fact]
        public void FirstStartRemovesTheOldSoftwaresFolderOnly()
        {
            using (var tray = new TrayProgram())
            {
                dynamic root = ((dynamic)new OutlookStandIn()).Session.DefaultStore.GetRootFolder();
                root.Folders.Add("BrirenixCloud");
                root.Folders.Add("BrirenixCloud Kalender");

                // as TrayGui.OnStartup does
                if (tray.ConfigurationManager.FirstStart)
                {
                    tray.OutlookConnector.DeleteCalendarAndContactsFromOldSoftware();
                    tray.ConfigurationManager.ClearFirstStart();
                }

                var names = new List<string>();
                foreach (dynamic folder in root.Folders) names.Add(folder.Name);
                // The first three are the root's existing folders, listed in enumeration order.
                Assert.Equal(new[] { "Inbox", "Calendar", "Contacts", "BrirenixCloud Kalender" }, names);
            }
        }
    }
}
