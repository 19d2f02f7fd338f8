/*
 * Variant of XDavCalendarSyncItem whose export step calls the appointment's own SaveAs, not a
 * Redemption SafeAppointmentItem. Both constructors pass straight to the base, and the base's
 * Outlook-based constructor calls SaveAsICal.
 */
using NLog;

namespace DalveDex.Sync.Datatypes.Calendars
{
    internal class XDavCalendarSyncItemOutlook2016 : XDavCalendarSyncItem
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public XDavCalendarSyncItemOutlook2016(string calString, string href) : base(calString, href)
        {
        }

        public XDavCalendarSyncItemOutlook2016(IOutlookCalendarSyncItem fromEvent) : base(fromEvent)
        {
        }

        /// <summary>
        /// Called from inside the base constructor, before any constructor body of this class runs.
        /// It uses only its arguments and the static logger, so nothing on this instance needs to
        /// be set yet.
        /// </summary>
        protected override void SaveAsICal(IOutlookCalendarSyncItem @event, string path)
        {
            Logger.Trace("Saving appointment as iCal to {0}", path);
            @event.CalEvent.SaveAs(path, Microsoft.Office.Interop.Outlook.OlSaveAsType.olICal);
        }
    }
}
