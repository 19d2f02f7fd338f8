using System.IO;
using NLog;
using ZenleRo.Base;
using Redemption;
using DalveDex.Sync.Utils;
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Sync.Datatypes.Calendars
{
    /// <summary>
    /// A wrapper around a CalDAV item (containing a VCalendar).
    /// This is needed to synchronize calendar items with outlook items.
    /// </summary>
    public class XDavCalendarSyncItem : SyncItem, IXDavCalendarSyncItem
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string CalString { get; private set; }

        /// <summary>
        /// Factory method that creates a new sync item from a VCalendar string (iCal).
        /// </summary>
        public XDavCalendarSyncItem(string calString, string href)
        {
            CalString = Precondition.NotNull(calString, "calString");
            Href = Precondition.NotNull(href, "href");
        }

        public XDavCalendarSyncItem(IOutlookCalendarSyncItem fromEvent)
        {
            Precondition.NotNull(fromEvent, "fromEvent");

            // Exports the appointment to a temporary .ics file and reads it back as text. The file
            // is removed even when the export fails.
            var path = SyncUtils.GenerateTempIcsFilename();
            try
            {
                var name = string.Copy(fromEvent.CalEvent.Subject??"");
                Logger.Trace("Handling event {0}", name);

                //The following code exports an event to an ICAL file and reads its contents into a string
                SaveAsICal(fromEvent, path);
                Logger.Trace("Reading file contents");
                CalString = File.ReadAllText(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Subclasses can override this to change how the export is done. The base version goes
        /// through a Redemption safe wrapper around the appointment.
        /// </summary>
        protected virtual void SaveAsICal(IOutlookCalendarSyncItem @event, string path)
        {
            Logger.Trace("Creating safe appointment");
            SafeAppointmentItem safeAppointment = GetSafeAppointment(@event.CalEvent);
            Logger.Trace("Saving appointment as iCal to {0}", path);
            safeAppointment.SaveAs(path, OlSaveAsType.olICal);
        }

        private SafeAppointmentItem GetSafeAppointment(AppointmentItem appointment)
        {
            SafeAppointmentItem safeAppointment = RedemptionLoader.new_SafeAppointmentItem();
            safeAppointment.Item = appointment;
            return safeAppointment;
        }
    }
}
