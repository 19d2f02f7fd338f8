/*
 * Sync item wrapping an Outlook AppointmentItem. It can save its changes, delete itself from
 * Outlook and remove its href.
 */
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Sync.Datatypes.Calendars
{
    public interface IOutlookCalendarSyncItem : ISyncItem
    {
        AppointmentItem CalEvent { get; }
        void SaveChangesToOutlook();
        void DeleteFromOutlook();
        void RemoveHref();
    }
}
