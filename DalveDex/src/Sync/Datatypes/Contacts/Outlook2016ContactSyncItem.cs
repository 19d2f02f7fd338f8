/*
 * Outlook contact wrapper that reads the three e-mail addresses and the notes straight from the
 * interop ContactItem, where the base class reads them through its Redemption wrapper; everything
 * else is inherited.
 */
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Sync.Datatypes.Contacts
{
    public class Outlook2016ContactSyncItem : OutlookContactSyncItem
    {
        public Outlook2016ContactSyncItem(ContactItem contactItem)
            : base(contactItem)
        {
        }

        public Outlook2016ContactSyncItem(ContactItem contactItem, ContactSyncItem contact) : base(contactItem, contact)
        {
        }

        /// <summary>
        /// The base constructor calls this before this class's constructor body runs; it uses only
        /// its argument, so nothing here has to be initialised first.
        /// </summary>
        protected override string GetEmail1Address(ContactItem contact)
        {
            return contact.Email1Address;
        }

        protected override string GetEmail2Address(ContactItem contact)
        {
            return contact.Email2Address;
        }

        protected override string GetEmail3Address(ContactItem contact)
        {
            return contact.Email3Address;
        }

        public override string Notes
        {
            get { return _contactItem.Body; }
            set { _contactItem.Body = value; }
        }
    }
}
