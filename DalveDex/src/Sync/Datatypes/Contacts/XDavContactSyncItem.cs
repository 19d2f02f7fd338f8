/*
 * Adapts a vCard to the ContactSyncItem model. Names, dates, notes, company, position and photo
 * read and write straight through to the wrapped card. Phones, e-mails, websites and addresses
 * live in the base-class lists instead, and RenderVCard copies those lists into the card, so it
 * must run before the card is used for output. Instances come from another contact, from a merge
 * of a server contact with an Outlook contact, or from a fetched card and its href. Private switch
 * methods translate type enums in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleRo.Base;
using Thought.vCards;

namespace DalveDex.Sync.Datatypes.Contacts
{
    /// <summary>
    ///     https://tools.ietf.org/html/rfc2426
    /// </summary>
    public sealed class XDavContactSyncItem : ContactSyncItem
    {
        /// <summary>
        /// Every photo stored through ContactPicture is tagged with this format, whatever the bytes
        /// contain.
        /// </summary>
        private const string FormatIdentifier = "JPEG";

        /// <summary>
        /// Target of all scalar property reads and writes. It is new in the copy and merge
        /// constructors, and taken as given in the vCard constructor.
        /// </summary>
        private readonly vCard _contactCard;

        /// <summary>
        /// Copy constructor. It starts from an empty card, so each scalar assignment below lands in
        /// that card.
        /// </summary>
        public XDavContactSyncItem(ContactSyncItem contact)
        {
            Precondition.NotNull(contact, "contact");

            // This must exist before the assignments below, because every scalar setter writes
            // into _contactCard.
            _contactCard = new vCard();

            FormattedName = contact.FormattedName;
            Title = contact.Title;
            Firstname = contact.Firstname;
            Surname = contact.Surname;

            Birthday = contact.Birthday;
            Anniversary = contact.Anniversary;
            Notes = contact.Notes;

            Company = contact.Company;
            Position = contact.Position;

            // These four assignments set the base-class lists, not the card; they reach the card
            // only through RenderVCard.
            EMail = contact.EMail;
            Websites = contact.Websites;
            Addresses = contact.Addresses;
            Phones = contact.Phones;
            ContactPicture = contact.ContactPicture;
        }

        /// <summary>
        /// Merge constructor. It first copies everything from updateContact through the copy
        /// constructor, then overwrites the scalar fields with fromContact's values. For each list,
        /// up to Outlook's per-kind limit of updateContact's entries are dropped, and the rest are
        /// appended after fromContact's entries. Entries beyond what Outlook holds therefore
        /// survive the merge.
        /// </summary>
        public XDavContactSyncItem(ContactSyncItem updateContact, OutlookContactSyncItem fromContact) : this(updateContact)
        {
            //Variant 1 (Overwrite on collision)
            FormattedName = fromContact.FormattedName;
            Title = fromContact.Title;
            Firstname = fromContact.Firstname;
            Surname = fromContact.Surname;

            Birthday = fromContact.Birthday;
            Anniversary = fromContact.Anniversary;
            Notes = fromContact.Notes;

            Company = fromContact.Company;
            Position = fromContact.Position;

            // The card already holds updateContact's photo at index 0 if it had one. A null here
            // removes it; a new photo goes in front of it instead of replacing it.
            ContactPicture = fromContact.ContactPicture;


            //Phone
            var newPhones = fromContact.Phones;
            // Every PhoneNumberType is visited, so each type is trimmed by its own limit from
            // MaxPropertiesPhone.
            var phoneNumberTypes = (PhoneNumberType[]) Enum.GetValues(typeof(PhoneNumberType));
            foreach (var type in phoneNumberTypes)
            {
                // Example: with a limit of 2 and three Work numbers, the first two found are
                // removed and the third stays. When none is left, Find returns null and
                // List.Remove(null) just returns false, so extra passes do nothing.
                for (var i = 0; i < OutlookContactSyncItem.MaxPropertiesPhone[type]; ++i)
                    Phones.Remove(Phones.Find(p => p.Type == type));
            }

            // Result order: all of fromContact's numbers, then whatever remains of
            // updateContact's.
            newPhones.AddRange(Phones);
            Phones = newPhones;

            //Address
            var newAddresses = fromContact.Addresses;
            var addressTypes = (AddressType[])Enum.GetValues(typeof(AddressType));
            foreach (var type in addressTypes)
            {
                // Same trimming as for phones, per AddressType with limits from
                // MaxPropertiesAddress.
                for (var i = 0; i < OutlookContactSyncItem.MaxPropertiesAddress[type]; ++i)
                    Addresses.Remove(Addresses.Find(a => a.Type == type));
            }

            newAddresses.AddRange(Addresses);
            Addresses = newAddresses;

            //Email
            var newEmail = fromContact.EMail;
            // E-mails are trimmed from the front regardless of type, MaxPropertiesEmail of them in
            // total. On an empty list FirstOrDefault yields null and the Remove is a no-op.
            for(var i = 0; i < OutlookContactSyncItem.MaxPropertiesEmail; ++i)
                EMail.Remove(EMail.FirstOrDefault());

            newEmail.AddRange(EMail);
            EMail = newEmail;

            //Website
            var newUrls = fromContact.Websites;
            // Websites are trimmed the same way as e-mails, up to MaxPropertiesUrl from the front.
            for (var i = 0; i < OutlookContactSyncItem.MaxPropertiesUrl; ++i)
                Websites.Remove(Websites.FirstOrDefault());

            newUrls.AddRange(Websites);
            Websites = newUrls;
        }

        /// <summary>
        /// Keeps the given card, so scalar properties read straight from it, and fills the base
        /// lists with translated copies of its entries. The card's own collections stay untouched
        /// until RenderVCard replaces them.
        /// </summary>
        public XDavContactSyncItem(vCard contactCard, string href)
        {
            Href = href;
            _contactCard = contactCard;
            foreach (var detail in contactCard.EmailAddresses)
                EMail.Add(new EmailAddress(VEmailTypeToEmailType(detail.EmailType), detail.Address));
            foreach (var detail in contactCard.Phones)
                Phones.Add(new PhoneNumber(VPhoneTypesToPhoneType(detail.PhoneType), detail.FullNumber));
            foreach (var detail in contactCard.Websites)
                Websites.Add(new Website(VWebsiteTypesToWebsiteType(detail.WebsiteType), detail.Url));
            foreach (var detail in contactCard.DeliveryAddresses)
                Addresses.Add(new Address
                {
                    Type = VAddressTypesToAddressType(detail.AddressType),
                    Street = detail.Street,
                    City = detail.City,
                    Postcode = detail.PostalCode,
                    Region = detail.Region,
                    Country = detail.Country
                });
        }

        #region implemented abstract members of ContactSyncItem

        public override string Surname
        {
            get { return _contactCard.FamilyName; }
            set { _contactCard.FamilyName = value; }
        }

        public override string Firstname
        {
            get { return _contactCard.GivenName; }
            set { _contactCard.GivenName = value; }
        }

        /// <summary>
        /// Title maps to the vCard name prefix, not to the vCard title field.
        /// </summary>
        public override string Title
        {
            get { return _contactCard.NamePrefix; }
            set { _contactCard.NamePrefix = value; }
        }

        public override string FormattedName
        {
            get { return _contactCard.FormattedName; }
            set { _contactCard.FormattedName = value; }
        }

        /// <summary>
        /// Only the first photo is exposed; the getter returns null when the card has none.
        /// </summary>
        public override byte[] ContactPicture
        {
            get
            {
                var contactPicture = _contactCard.Photos.FirstOrDefault();
                return contactPicture != null ? contactPicture.GetBytes() : null;
            }
            set
            {
                // Null removes just the first photo, if any, so later photos come forward.
                if (value == null)
                {
                    if (_contactCard.Photos.Count > 0)
                        _contactCard.Photos.RemoveAt(0);
                }
                else
                {
                    // Inserted at index 0 so the getter returns it; photos already present move
                    // behind it and are kept.
                    _contactCard.Photos.Insert(0, new vCardPhoto(value, FormatIdentifier));
                }
            }
        }

        public override string Company
        {
            get { return _contactCard.Organization; }
            set { _contactCard.Organization = value; }
        }

        /// <summary>
        /// The job position is stored in the vCard title field.
        /// </summary>
        public override string Position
        {
            get { return _contactCard.Title; }
            set { _contactCard.Title = value; }
        }

        public override string Notes
        {
            // Only the first note is read; a card without notes gives null.
            get
            {
                var note = _contactCard.Notes.FirstOrDefault();
                return note == null ? null : note.Text;
            }
            set
            {
                // Setting replaces all notes with a single one holding value.
                _contactCard.Notes.Clear();
                _contactCard.Notes.Add(value);
            }
        }

        public override DateTime? Birthday
        {
            get { return _contactCard.BirthDate; }
            set { _contactCard.BirthDate = value; }
        }

        public override DateTime? Anniversary
        {
            get { return _contactCard.AnniversaryDate; }
            set { _contactCard.AnniversaryDate = value; }
        }

        #endregion

        /// <summary>
        /// Rebuilds the card's addresses, e-mails, websites and phones from the base lists. The
        /// lists are the source of truth, and card entries missing from them are dropped. It
        /// returns the same card this item holds, so repeated calls rebuild the same collections
        /// rather than add copies.
        /// </summary>
        public vCard RenderVCard()
        {
            _contactCard.DeliveryAddresses.Clear();
            foreach (var address in Addresses)
                _contactCard.DeliveryAddresses.Add(new vCardDeliveryAddress
                {
                    AddressType = AddressTypeToVAddressTypes(address.Type),
                    Street = address.Street,
                    City = address.City,
                    PostalCode = address.Postcode,
                    Region = address.Region,
                    Country = address.Country
                });

            _contactCard.EmailAddresses.Clear();
            foreach (var email in EMail)
            {
                _contactCard.EmailAddresses.Add(new vCardEmailAddress
                {
                    EmailType = EmailTypeToVEmailType(email.AddressType),
                    Address = email.Address
                });
            }

            _contactCard.Websites.Clear();
            foreach (var website in Websites)
                _contactCard.Websites.Add(new vCardWebsite
                {
                    WebsiteType = WebsiteTypeToVWebsiteTypes(website.UrlType),
                    Url = website.Url
                });

            _contactCard.Phones.Clear();
            foreach (var phoneNumber in Phones)
            {
                _contactCard.Phones.Add(new vCardPhone
                {
                    FullNumber = phoneNumber.Number,
                    PhoneType = PhoneTypeToVPhoneTypes(phoneNumber.Type)
                });
            }
            return _contactCard;
        }

        private AddressType VAddressTypesToAddressType(vCardDeliveryAddressTypes type)
        {
            // Only Home and Work map to named types; any other value becomes Undefined.
            switch (type)
            {
                case vCardDeliveryAddressTypes.Home:
                    return AddressType.Home;
                case vCardDeliveryAddressTypes.Work:
                    return AddressType.Work;
                default:
                    return AddressType.Undefined;
            }
        }

        private WebsiteType VWebsiteTypesToWebsiteType(vCardWebsiteTypes type)
        {
            // Home and Work map across; any other value becomes Undefined.
            switch (type)
            {
                case vCardWebsiteTypes.Home:
                    return WebsiteType.Home;
                case vCardWebsiteTypes.Work:
                    return WebsiteType.Work;
                default:
                    return WebsiteType.Undefined;
            }
        }

        /// <summary>
        /// Matching is on the exact enum value, so each case takes only that precise flag set. Any
        /// value not listed, IPhone included, becomes Other.
        /// </summary>
        private PhoneNumberType VPhoneTypesToPhoneType(vCardPhoneTypes type)
        {
            switch (type)
            {
                case vCardPhoneTypes.WorkVoice:
                    return PhoneNumberType.Work;
                case vCardPhoneTypes.WorkFax:
                    return PhoneNumberType.FaxWork;
                case vCardPhoneTypes.HomeVoice:
                    return PhoneNumberType.Private;
                // A flag combination case: it matches only when exactly Home and Fax are set.
                case (vCardPhoneTypes.Home | vCardPhoneTypes.Fax):
                    return PhoneNumberType.PrivateFax;
                case vCardPhoneTypes.CellularVoice:
                    return PhoneNumberType.PrivateCell;
                case (vCardPhoneTypes.Cellular | vCardPhoneTypes.Work):
                    return PhoneNumberType.WorkCell;
                default:
                    return PhoneNumberType.Other;
            }
        }

        private EmailAddressType VEmailTypeToEmailType(vCardEmailAddressType type)
        {
            // Home and Work map across; any other value becomes Undefined.
            switch (type)
            {
                case vCardEmailAddressType.Home:
                    return EmailAddressType.Home;
                case vCardEmailAddressType.Work:
                    return EmailAddressType.Work;
                default:
                    return EmailAddressType.Undefined;
            }
        }

        /// <summary>
        /// Undefined and any other value become None, which VAddressTypesToAddressType reads back
        /// as Undefined.
        /// </summary>
        private vCardDeliveryAddressTypes AddressTypeToVAddressTypes(AddressType type)
        {
            switch (type)
            {
                case AddressType.Home:
                    return vCardDeliveryAddressTypes.Home;
                case AddressType.Work:
                    return vCardDeliveryAddressTypes.Work;
                default:
                    return vCardDeliveryAddressTypes.None;
            }
        }

        /// <summary>
        /// Reverses VPhoneTypesToPhoneType for the six named types. Other and anything else become
        /// IPhone, which that method maps back to Other, so Other keeps its meaning across a write
        /// and a read.
        /// </summary>
        private vCardPhoneTypes PhoneTypeToVPhoneTypes(PhoneNumberType type)
        {
            switch (type)
            {
                case PhoneNumberType.Work:
                    return vCardPhoneTypes.WorkVoice;
                case PhoneNumberType.FaxWork:
                    return vCardPhoneTypes.WorkFax;
                case PhoneNumberType.Private:
                    return vCardPhoneTypes.HomeVoice;
                case PhoneNumberType.PrivateFax:
                    return vCardPhoneTypes.Home | vCardPhoneTypes.Fax;
                case PhoneNumberType.PrivateCell:
                    return vCardPhoneTypes.CellularVoice;
                case PhoneNumberType.WorkCell:
                    return vCardPhoneTypes.Cellular | vCardPhoneTypes.Work;
                default:
                    return vCardPhoneTypes.IPhone;
            }
        }

        private vCardWebsiteTypes WebsiteTypeToVWebsiteTypes(WebsiteType type)
        {
            // Undefined and any other value become None, which reads back as Undefined.
            switch (type)
            {
                case WebsiteType.Home:
                    return vCardWebsiteTypes.Home;
                case WebsiteType.Work:
                    return vCardWebsiteTypes.Work;
                default:
                    return vCardWebsiteTypes.None;
            }
        }

        private vCardEmailAddressType EmailTypeToVEmailType(EmailAddressType type)
        {
            // Undefined and any other value become None; VEmailTypeToEmailType turns None back
            // into Undefined.
            switch (type)
            {
                case EmailAddressType.Home:
                    return vCardEmailAddressType.Home;
                case EmailAddressType.Work:
                    return vCardEmailAddressType.Work;
                default:
                    return vCardEmailAddressType.None;
            }
        }
    }
}
