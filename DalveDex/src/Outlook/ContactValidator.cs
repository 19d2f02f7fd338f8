/*
 * Checks a contact's dates and returns each problem as a FailureReason. An empty list means the
 * contact passed. A birthday or anniversary is flagged only when it is set and its year is earlier
 * than 1602.
 */
using System.Collections.Generic;
using DalveDex.Outlook;
using DalveDex.Sync.Datatypes.Calendars;
using DalveDex.Sync.Datatypes.Contacts;

namespace DalveDex.Outlook
{
    public class ContactValidator
    {
        public enum FailureReason
        {
            InvalidBirthday,
            InvalidAnniversary,
            Unknown
        }

        public IList<FailureReason> ValidateContact(ContactSyncItem contact)
        {
            var failReasons = new List<FailureReason>();
            // Example: a birthday of 31 Dec 1601 adds InvalidBirthday, while 1 Jan 1602 passes; a
            // null date is never flagged.
            if (contact.Birthday != null && contact.Birthday.Value.Year < 1602) failReasons.Add(FailureReason.InvalidBirthday);
            if (contact.Anniversary != null && contact.Anniversary.Value.Year < 1602) failReasons.Add(FailureReason.InvalidAnniversary);
            return failReasons;
        }
    }
}
