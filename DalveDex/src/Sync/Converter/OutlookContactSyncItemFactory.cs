/*
 * Builds OutlookContactSyncItem wrappers around Outlook ContactItem objects, either alone or
 * together with a ContactSyncItem. The constructor records whether the given version is
 * Outlook2016 in _outlook2016.
 */
using Microsoft.Office.Interop.Outlook;
using DalveDex.Outlook;
using DalveDex.Sync.Datatypes.Contacts;

namespace DalveDex.Sync.Converter
{
    public class OutlookContactSyncItemFactory : IOutlookContactSyncItemFactory
    {
        private readonly bool _outlook2016;

        public OutlookContactSyncItemFactory(OutlookVersion outlookVersion)
        {
            _outlook2016 = outlookVersion == OutlookVersion.Outlook2016;
        }

        public OutlookContactSyncItem Create(ContactItem contactItem)
        {
            return new OutlookContactSyncItem(contactItem);
        }

        public OutlookContactSyncItem Create(ContactItem contactItem, ContactSyncItem contactSyncItem)
        {
            return new OutlookContactSyncItem(contactItem, contactSyncItem);
        }
    }
}
