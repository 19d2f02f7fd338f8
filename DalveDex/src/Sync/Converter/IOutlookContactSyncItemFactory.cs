/*
 * Wraps an Outlook ContactItem as an OutlookContactSyncItem, either alone or together with a
 * ContactSyncItem.
 */
using Microsoft.Office.Interop.Outlook;
using DalveDex.Sync.Datatypes.Contacts;

namespace DalveDex.Sync.Converter
{
    public interface IOutlookContactSyncItemFactory
    {
        OutlookContactSyncItem Create(ContactItem contactItem);
        OutlookContactSyncItem Create(ContactItem contactItem, ContactSyncItem contactSyncItem);
    }
}
