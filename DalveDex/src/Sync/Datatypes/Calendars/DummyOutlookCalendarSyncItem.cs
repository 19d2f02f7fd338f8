using System;
using Microsoft.Office.Interop.Outlook;
using DalveDex.Outlook;

namespace DalveDex.Sync.Datatypes.Calendars
{
    /// <summary>
    /// Puts a placeholder appointment into the calendar that holds an href and carries a Dummy
    /// yes/no flag, so it can be told apart from real events.
    /// </summary>
    internal class DummyOutlookCalendarSyncItem
    {
        private readonly AppointmentItem _appointmentItem;
        private static readonly DateTime Start = new DateTime(1970, 1, 1, 0, 0, 0);

        public DummyOutlookCalendarSyncItem(Microsoft.Office.Interop.Outlook.Application outlook, MAPIFolder calendar, string href)
        {
            _appointmentItem = outlook.CreateItem(OlItemType.olAppointmentItem);
            _appointmentItem.Start = Start;
            _appointmentItem.Subject = "Erzeugt von DalveDex, nicht löschen oder verändern!";
            _appointmentItem.ReminderSet = false;
            _appointmentItem.UserProperties.Add(OutlookCalendarSyncItem.HrefUserProperty, OlUserPropertyType.olText).Value = href;
            _appointmentItem.UserProperties.Add("Dummy", OlUserPropertyType.olYesNo).Value = true;
            // The item is moved into the calendar without being saved first. Move returns the item
            // in the calendar, which is the one kept and saved.
            _appointmentItem = _appointmentItem.Move(calendar);
        }

        public void SaveChangesToOutlook()
        {
            _appointmentItem.Save();
        }
    }
}
