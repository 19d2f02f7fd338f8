/*
 * Wraps an Outlook appointment for comparison with CalDAV items. It keeps the item's CalDAV href
 * in a text user property on the appointment. An existing appointment can be wrapped directly. Or
 * one can be created from an IXDavCalendarSyncItem by importing its iCalendar text through a
 * temporary file and moving the result into a target folder. Edits, including href changes, are
 * persisted by SaveChangesToOutlook, which saves the appointment.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ZenleRo.Base;
using DalveDex.Outlook;
using Microsoft.Office.Interop.Outlook;
using DalveDex.Sync.Utils;
using AppointmentItem = Microsoft.Office.Interop.Outlook.AppointmentItem;

namespace DalveDex.Sync.Datatypes.Calendars
{
    /// <summary>
    /// A wrapper around the Interop AppointmentItem object of the
    /// MS Outlook for comparing calendar events with CalDav items.
    /// </summary>
    public sealed class OutlookCalendarSyncItem : SyncItem, IOutlookCalendarSyncItem
    {
        /// <summary>
        /// Name of the user property holding the CalDAV href. DummyOutlookCalendarSyncItem uses the
        /// same name.
        /// </summary>
        public const string HrefUserProperty = "HREF";

        public AppointmentItem CalEvent { get; private set; }

        /// <param name="outlookEvent">The appointment to wrap around.</param>
        public OutlookCalendarSyncItem(AppointmentItem outlookEvent)
        {
            CalEvent = Precondition.NotNull(outlookEvent, "outlookEvent");
        }


        /// <summary>
        /// Imports fromEvent.CalString as a new appointment in targetFolder. Outlook opens a file
        /// rather than a string, which is why the text passes through a temporary .ics file.
        /// </summary>
        public OutlookCalendarSyncItem(IXDavCalendarSyncItem fromEvent, Microsoft.Office.Interop.Outlook._Application outlook, MAPIFolder targetFolder)
        {
            Precondition.NotNull(fromEvent, "fromEvent");
            Precondition.NotNull(outlook, "outlook");
            Precondition.NotNull(targetFolder, "targetFolder");

            // The file is created here and always removed in the finally block below, whether the
            // import succeeds or throws.
            var path = SyncUtils.GenerateTempIcsFilename();
            try
            {
                System.IO.File.WriteAllText(path, fromEvent.CalString);
                try
                {
                    var session = outlook.GetNamespace("MAPI");
                    AppointmentItem sharedItem = session.OpenSharedItem(path);
                    // Move returns the appointment in targetFolder, and that copy is the one this
                    // wrapper keeps.
                    this.CalEvent = sharedItem.Move(targetFolder);
                    // This must come after CalEvent is assigned, because the Href setter writes a
                    // user property on CalEvent.
                    Href = fromEvent.Href;
                }
                catch (COMException comException)
                {
                    // This error code becomes ImportCalendarFileException carrying the rejected
                    // text and href. Any other COM error is rethrown unchanged by the bare throw.
                    if(comException.ErrorCode == -2147467259) //Wird von Outlook geworfen, wenn die Appointment-Datei invalid ist
                        throw new ImportCalendarFileException(fromEvent.CalString, fromEvent.Href);

                    throw;
                }
            }
            finally
            {
                // Runs after a successful import, a translated error or any other exception.
                System.IO.File.Delete(path);
            }
        }

        #region implemented abstract members of SyncItem

        public override DateTime LastModified
        {
            get { return CalEvent.LastModificationTime; }
        }

        /// <summary>
        /// Reads the HREF user property, or null when the appointment has none. The setter updates
        /// the property or adds it as text if missing.
        /// </summary>
        public override string Href
        {
            get
            {
                var property = CalEvent.UserProperties.Find(HrefUserProperty);
                return property != null ? property.Value : null;
            }
            set
            {
                var property = CalEvent.UserProperties.Find(HrefUserProperty);
                if (property != null)
                    property.Value = value;
                else
                    CalEvent.UserProperties.Add(HrefUserProperty, OlUserPropertyType.olText).Value = value;
            }
        }

        #endregion

        public void SaveChangesToOutlook()
        {
            CalEvent.Save();
        }

        public void DeleteFromOutlook()
        {
            CalEvent.Delete();
        }

        /// <summary>
        /// Removes the HREF user property if present; an appointment without one is left unchanged.
        /// </summary>
        public void RemoveHref()
        {
            var property = CalEvent.UserProperties.Find(HrefUserProperty);
            if (property != null)
                property.Delete();
        }
    }
}
