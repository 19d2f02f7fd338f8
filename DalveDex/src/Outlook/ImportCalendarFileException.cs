/*
 * Carries the iCalendar text and href of an event Outlook failed to import, for the caller to
 * report.
 */
using System;

namespace DalveDex.Outlook
{
    public class ImportCalendarFileException : Exception
    {
        public string FileContent { get; private set; }
        public string Href { get; private set; }

        public ImportCalendarFileException(string fileContent, string href)
        {
            FileContent = fileContent;
            Href = href;
        }
    }
}
