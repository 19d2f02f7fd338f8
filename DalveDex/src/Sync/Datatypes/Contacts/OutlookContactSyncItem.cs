/*
 * Wraps one Outlook ContactItem as a ContactSyncItem, in two directions. Built from an existing
 * item, the constructor copies its fixed e-mail, phone, web page and address fields into the base
 * class's typed lists; built from another ContactSyncItem, it copies that contact in through the
 * property setters. Scalar properties such as names, dates, company and Href read and write the
 * Outlook item directly, while the list setters only trim the base lists to the number of slots
 * Outlook has for each type. SaveChangesToOutlook must then be called to map those lists back onto
 * the fixed Outlook fields and save the item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using NLog;
using ZenleRo.Base;
using Redemption;
using DalveDex.Sync.Utils;

namespace DalveDex.Sync.Datatypes.Contacts
{
    public class OutlookContactSyncItem : ContactSyncItem
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name of the Outlook user property that holds the contact's Href, read and written by the
        /// Href accessor.
        /// </summary>
        const String HrefUserProperty = "HREF";
        /// <summary>
        /// Name of the user property whose value the first constructor casts to WebsiteType for the
        /// web page.
        /// </summary>
        const String WebsiteTypeProperty = "WebsiteType";
        public const int MaxPropertiesEmail = 3;
        public const int MaxPropertiesUrl = 1;

        /// <summary>
        /// Display name the ContactPicture getter looks for among the item's attachments.
        /// </summary>
        const String OutlookContactPictureIdentifier = "ContactPicture.jpg";

        /// <summary>
        /// Public per-type slot counts for addresses; an Undefined address is given zero slots.
        /// </summary>
        public static readonly Dictionary<AddressType, int> MaxPropertiesAddress = new Dictionary<AddressType, int>
        {
            {AddressType.Home, 1},
            {AddressType.Work, 1},
            {AddressType.Undefined, 0}
        };

        /// <summary>
        /// Public per-type slot counts for phone numbers; Other is given zero slots.
        /// </summary>
        public static readonly Dictionary<PhoneNumberType, int> MaxPropertiesPhone = new Dictionary<PhoneNumberType, int>
        {
            {PhoneNumberType.Private, 2},
            {PhoneNumberType.Work, 2},
            {PhoneNumberType.FaxWork, 1},
            {PhoneNumberType.PrivateFax, 1},
            {PhoneNumberType.PrivateCell, 1},
            {PhoneNumberType.Other, 0},
            {PhoneNumberType.WorkCell, 1}
        };

        /// <summary>
        /// Most accessors read and write this item directly; the list properties keep their data in
        /// the base class until SaveChangesToOutlook writes it here.
        /// </summary>
        protected readonly ContactItem _contactItem;

        // This is only here because some interop members progagate onto the SafeContact object for whatever reason (Email1Address)
        private readonly SafeContactItem _safeContactItem;

        /// <summary>
        /// Wraps the Outlook item in a Redemption SafeContactItem created through RedemptionLoader;
        /// both constructors call this right after storing _contactItem.
        /// </summary>
        private SafeContactItem GetSafeContact( ContactItem contact)
        {
            Logger.Trace("Creating Redemption contact");
            var safeContactItem = RedemptionLoader.new_SafeContactItem();
            safeContactItem.Item = contact;
            Logger.Trace("Created Redemption contact");
            return safeContactItem;
        }

        /// <summary>
        /// Reads through the Redemption wrapper, so _safeContactItem must already be set; the first
        /// constructor calls these getters only after GetSafeContact. A null result adds no e-mail
        /// entry.
        /// </summary>
        protected virtual string GetEmail1Address(ContactItem contact)
        {
            return _safeContactItem.Email1Address;
        }

        protected virtual string GetEmail2Address(ContactItem contact)
        {
            return _safeContactItem.Email2Address;
        }

        /// <summary>
        /// Field 3 is the one the constructor tags as Work; fields 1 and 2 both become Home.
        /// </summary>
        protected virtual string GetEmail3Address(ContactItem contact)
        {
            return _safeContactItem.Email3Address;
        }

        /// <summary>
        /// Loads an existing Outlook contact: each non-null e-mail and phone field becomes a typed
        /// entry, the web page becomes one website, and each address block is kept only if not
        /// empty. The field-to-type mapping here is the inverse of SaveChangesToOutlook, so a round
        /// trip keeps each value in its Outlook field as long as no type has more entries than
        /// slots and the website is of type Home.
        /// </summary>
        public OutlookContactSyncItem(ContactItem contactItem)
        {
            Precondition.NotNull(contactItem, "contactItem");

            // A null FullName is logged as an empty string.
            Logger.Debug("Creating new OutlookContactSyncItem from {0}", (string.Copy(contactItem.FullName ?? "")));

            _contactItem = contactItem;
            _safeContactItem = GetSafeContact(contactItem);

            // Copy the fields
            // Field 1
            var email1Address = GetEmail1Address(contactItem);
            if (email1Address != null)
                EMail.Add(new EmailAddress(EmailAddressType.Home, email1Address));

            // Field 2
            var email2Address = GetEmail2Address(contactItem);
            if (email2Address != null)
                EMail.Add(new EmailAddress(EmailAddressType.Home, email2Address));

            // Field 3
            var email3Address = GetEmail3Address(contactItem);
            if (email3Address != null)
                EMail.Add(new EmailAddress(EmailAddressType.Work, email3Address));

            // Fields are read in this order so that, within each type, the first entry is the one
            // SaveChangesToOutlook writes back to the same field: Home then Home2 for Private,
            // Business then Radio for Work, Mobile then Business2 for PrivateCell.
            if (_contactItem.HomeTelephoneNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.Private, _contactItem.HomeTelephoneNumber));
            if (_contactItem.Home2TelephoneNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.Private, _contactItem.Home2TelephoneNumber));
            if (_contactItem.BusinessTelephoneNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.Work, _contactItem.BusinessTelephoneNumber));
            if (_contactItem.RadioTelephoneNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.Work, _contactItem.RadioTelephoneNumber));
            if (_contactItem.MobileTelephoneNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.PrivateCell, _contactItem.MobileTelephoneNumber));
            if (_contactItem.Business2TelephoneNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.PrivateCell, _contactItem.Business2TelephoneNumber));
            if (_contactItem.PagerNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.WorkCell, _contactItem.PagerNumber));
            if (_contactItem.HomeFaxNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.PrivateFax, _contactItem.HomeFaxNumber));
            if (_contactItem.BusinessFaxNumber != null)
                Phones.Add(new PhoneNumber(PhoneNumberType.FaxWork, _contactItem.BusinessFaxNumber));

            // Websites
            if (_contactItem.WebPage != null)
            {
                // Without a stored WebsiteType property the page is taken as a home page; otherwise
                // the stored value is cast to WebsiteType.
                var type = _contactItem.UserProperties.Find(WebsiteTypeProperty) == null
                    ? WebsiteType.Home
                    : (WebsiteType) _contactItem.UserProperties.Find(WebsiteTypeProperty).Value;
                Websites.Add(new Website(type, _contactItem.WebPage));
            }

            // Generate WORK-Address
            var businessAddress = new Address
            {
                Type = AddressType.Work,
                Street = _contactItem.BusinessAddressStreet,
                City = _contactItem.BusinessAddressCity,
                Region = _contactItem.BusinessAddressState,
                Postcode = _contactItem.BusinessAddressPostalCode,
                Country = _contactItem.BusinessAddressCountry
            };
            // An address is added only when IsEmpty returns false, and Work is added before Home.
            if (!businessAddress.IsEmpty())
                Addresses.Add(businessAddress);


            // Generate HOME-Address
            var privateAddress = new Address
            {
                Type = AddressType.Home,
                Street = _contactItem.HomeAddressStreet,
                City = _contactItem.HomeAddressCity,
                Region = _contactItem.HomeAddressState,
                Postcode = _contactItem.HomeAddressPostalCode,
                Country = _contactItem.HomeAddressCountry
            };
            if (!privateAddress.IsEmpty())
                Addresses.Add(privateAddress);
        }

        /// <summary>
        /// Builds the wrapper around a given Outlook item and fills it from another contact; scalar
        /// fields are set on the item at once, but list data reaches the item only through
        /// SaveChangesToOutlook.
        /// </summary>
        public OutlookContactSyncItem(ContactItem contactItem, ContactSyncItem contact)
        {
            Precondition.NotNull(contactItem, "contactItem");
            Precondition.NotNull(contact, "contact");

            _contactItem = contactItem;
            _safeContactItem = GetSafeContact(contactItem);
            CopyContact(contact);
        }

        /// <summary>
        /// Copies another contact onto this one through the overriding setters. Names are taken
        /// only when non-empty, and FormattedName only when both surname and first name are empty;
        /// e.g. a source with only FormattedName set leaves this item's names alone and replaces
        /// its full name. Other scalar properties are assigned even when null, so a null Birthday
        /// becomes the sentinel date and a null picture removes the Outlook picture.
        /// </summary>
        public void CopyContact(ContactSyncItem contact)
        {
            Precondition.NotNull(contact, "contact");
            // Copy the fields.
            if (!String.IsNullOrEmpty(contact.Surname))
                Surname = contact.Surname;
            if (!String.IsNullOrEmpty(contact.Firstname))
                Firstname = contact.Firstname;
            if (String.IsNullOrEmpty(contact.Surname) && String.IsNullOrEmpty(contact.Firstname))
                FormattedName = contact.FormattedName;
            Title = contact.Title;
            // These setters filter rather than store the given lists, keeping only as many entries
            // per type as Outlook has fields; the lists must not be null.
            Websites = contact.Websites;
            EMail = contact.EMail;
            Phones = contact.Phones;
            Addresses = contact.Addresses;
            Notes = contact.Notes;
            Birthday = contact.Birthday;
            Anniversary = contact.Anniversary;
            Company = contact.Company;
            Position = contact.Position;
            Href = contact.Href;
            ContactPicture = contact.ContactPicture;
        }

        #region Accessors

        public override String Surname
        {
            get { return _contactItem.LastName; }
            set { _contactItem.LastName = value; }
        }

        public override String Firstname
        {
            get { return _contactItem.FirstName; }
            set { _contactItem.FirstName = value; }
        }

        public override String Title
        {
            get { return _contactItem.Title; }
            set { _contactItem.Title = value; }
        }

        public override String FormattedName
        {
            get { return _contactItem.FullName; }
            set { _contactItem.FullName = value; }
        }

        public override byte[] ContactPicture
        {
            get
            {
                // Without HasPicture no attachment is searched; otherwise the first attachment
                // with the picture display name is exported to a temporary JPEG file, read back as
                // bytes, and the file deleted. No matching attachment also gives null.
                if (!_contactItem.HasPicture)
                    return null;
                foreach (Attachment attachment in _contactItem.Attachments)
                {
                    if (attachment.DisplayName == OutlookContactPictureIdentifier)
                    {
                        string tempFile = SyncUtils.GenerateTempJpegFilename();
                        attachment.SaveAsFile(tempFile);
                        byte[] picture = File.ReadAllBytes(tempFile);
                        File.Delete(tempFile);
                        return picture;
                    }
                }
                return null;
            }
            set
            {
                // A null value removes the Outlook picture; other bytes are written to a temporary
                // file because AddPicture is given a file path, and the file is deleted after the
                // call.
                if (value == null)
                {
                    _contactItem.RemovePicture();
                    return;
                }
                string tempFile = SyncUtils.GenerateTempJpegFilename();
                File.WriteAllBytes(tempFile, value);
                _contactItem.AddPicture(tempFile);
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// value must not be null and must be a different list from this item's own, because the
        /// current list is cleared before value is read. Only the first Home website is kept;
        /// websites of other types are dropped.
        /// </summary>
        public override List<Website> Websites
        {
            get { return base.Websites; }
            set
            {
                Websites.Clear();
                // MAX 1@HOME
                ListUtils.AddIfNotNull(Websites, value.FirstOrDefault(w => w.UrlType == WebsiteType.Home));
            }
        }

        /// <summary>
        /// Keeps at most the first two Home addresses and then the first Work address, matching the
        /// three Outlook e-mail fields; e.g. [Home a, Work b, Home c, Home d] becomes [Home a, Home
        /// c, Work b]. As with Websites, value must be non-null and not this item's own list.
        /// </summary>
        public override List<EmailAddress> EMail
        {
            get { return base.EMail; }
            set
            {
                EMail.Clear();
                // MAX 2@HOME
                ListUtils.AddIfNotNull(EMail, value.FirstOrDefault(e => e.AddressType == EmailAddressType.Home));
                ListUtils.AddIfNotNull(EMail, value.Where(e => e.AddressType == EmailAddressType.Home).Skip(1).FirstOrDefault());
                // MAX 1@WORK
                ListUtils.AddIfNotNull(EMail, value.FirstOrDefault(e => e.AddressType == EmailAddressType.Work));
            }
        }

        /// <summary>
        /// Keeps the first two Private, first two Work and first two PrivateCell numbers, then the
        /// first WorkCell, PrivateFax and FaxWork; Other numbers are dropped. Each kept entry maps
        /// to one Outlook phone field in SaveChangesToOutlook.
        /// </summary>
        public override List<PhoneNumber> Phones
        {
            get { return base.Phones; }
            set
            {
                Phones.Clear();
                // MAX 2@HOME
                ListUtils.AddIfNotNull(Phones, value.FirstOrDefault(v => v.Type == PhoneNumberType.Private));
                ListUtils.AddIfNotNull(Phones, value.Where(v => v.Type == PhoneNumberType.Private).Skip(1).FirstOrDefault());

                // MAX 2@WORK
                ListUtils.AddIfNotNull(Phones, value.FirstOrDefault(v => v.Type == PhoneNumberType.Work));
                ListUtils.AddIfNotNull(Phones, value.Where(v => v.Type == PhoneNumberType.Work).Skip(1).FirstOrDefault());

                // MAX 2@CELL, 1@PAGER
                ListUtils.AddIfNotNull(Phones, value.FirstOrDefault(v => v.Type == PhoneNumberType.PrivateCell));
                ListUtils.AddIfNotNull(Phones, value.Where(v => v.Type == PhoneNumberType.PrivateCell).Skip(1).FirstOrDefault());
                ListUtils.AddIfNotNull(Phones, value.FirstOrDefault(v => v.Type == PhoneNumberType.WorkCell));

                // MAX 1@FAX
                ListUtils.AddIfNotNull(Phones, value.FirstOrDefault(v => v.Type == PhoneNumberType.PrivateFax));
                ListUtils.AddIfNotNull(Phones, value.FirstOrDefault(v => v.Type == PhoneNumberType.FaxWork));
            }
        }

        /// <summary>
        /// Unlike the other list setters this replaces base.Addresses with a new list, so value may
        /// be the current list itself. At most one Work and then one Home address is kept;
        /// Undefined addresses are dropped.
        /// </summary>
        public override List<Address> Addresses
        {
            get { return base.Addresses; }
            set
            {
                base.Addresses = new List<Address>();
                // MAX 1@WORK
                ListUtils.AddIfNotNull(base.Addresses, value.FirstOrDefault(v => v.Type == AddressType.Work));
                // MAX 1@HOME
                ListUtils.AddIfNotNull(base.Addresses, value.FirstOrDefault(v => v.Type == AddressType.Home));
            }
        }

        /// <summary>
        /// The getter reads the body through the Redemption wrapper while the setter writes the
        /// Outlook item directly.
        /// </summary>
        public override String Notes
        {
            get { return _safeContactItem.Body; }
            set { _contactItem.Body = value; }
        }

        /// <summary>
        /// A fixed sentinel date stands in for no date on the Outlook item: the getter turns it
        /// into null and the setter turns null back into it.
        /// </summary>
        public override DateTime? Birthday
        {
            get { return _contactItem.Birthday == new DateTime(4501, 1, 1) ? (DateTime?)null : _contactItem.Birthday; }
            set { _contactItem.Birthday = value.HasValue ? value.Value : new DateTime(4501, 1, 1); }
        }

        /// <summary>
        /// Same sentinel mapping as Birthday.
        /// </summary>
        public override DateTime? Anniversary
        {
            get { return _contactItem.Anniversary == new DateTime(4501, 1, 1) ? (DateTime?)null : _contactItem.Anniversary; }
            set { _contactItem.Anniversary = value.HasValue ? value.Value : new DateTime(4501, 1, 1); }
        }

        public override String Company
        {
            get { return _contactItem.CompanyName; }
            set { _contactItem.CompanyName = value; }
        }

        public override String Position
        {
            get { return _contactItem.JobTitle; }
            set { _contactItem.JobTitle = value; }
        }

        /// <summary>
        /// Read-only, so CopyContact does not copy it.
        /// </summary>
        public override DateTime LastModified
        {
            get { return _contactItem.LastModificationTime; }
        }

        /// <summary>
        /// Href lives in a text user property on the Outlook item; the getter returns null when
        /// that property does not exist.
        /// </summary>
        public override String Href
        {
            get
            {
                return (string) (_contactItem.UserProperties.Find(HrefUserProperty) != null
                    ? _contactItem.UserProperties.Find(HrefUserProperty).Value
                    : null);
            }
            // An existing property is updated in place; only when none is found is a new olText
            // property added.
            set
            {
                if (_contactItem.UserProperties.Find(HrefUserProperty) != null)
                {
                    _contactItem.UserProperties.Find(HrefUserProperty).Value = value;
                    return;
                }
                _contactItem.UserProperties.Add(HrefUserProperty, OlUserPropertyType.olText).Value = value;
            }
        }

        #endregion Accessors

        /// <summary>
        /// Maps the typed lists back onto Outlook's fixed fields and saves the item: first Home
        /// e-mail to Email1, second Home to Email2, first Work to Email3, and likewise for phones.
        /// Any e-mail, phone or web field with no matching entry is cleared to an empty string;
        /// e.g. a contact with one Private number clears Home2TelephoneNumber. Addresses are
        /// written only for types present, so a missing Work or Home address leaves those Outlook
        /// fields unchanged.
        /// </summary>
        public void SaveChangesToOutlook()
        {
            EmailAddress address = EMail.FirstOrDefault(e => e.AddressType == EmailAddressType.Home);
            _contactItem.Email1Address = (address != null) ? address.Address : "";

            address = EMail.Where(e => e.AddressType == EmailAddressType.Home).Skip(1).FirstOrDefault();
            _contactItem.Email2Address = (address != null) ? address.Address : "";

            address = EMail.FirstOrDefault(e => e.AddressType == EmailAddressType.Work);
            _contactItem.Email3Address = (address != null) ? address.Address : "";

            _contactItem.HomeTelephoneNumber = Phones.Any(v => v.Type == PhoneNumberType.Private) ? Phones.First(v => v.Type == PhoneNumberType.Private).Number : String.Empty;
            // Index 1 of the Private numbers is the second one, read only when there are at least
            // two.
            _contactItem.Home2TelephoneNumber = Phones.Count(v => v.Type == PhoneNumberType.Private) > 1 ? Phones.Where(v => v.Type == PhoneNumberType.Private).ToList()[1].Number : String.Empty;

            _contactItem.BusinessTelephoneNumber = Phones.Any(v => v.Type == PhoneNumberType.Work) ? Phones.First(v => v.Type == PhoneNumberType.Work).Number : String.Empty;
            _contactItem.RadioTelephoneNumber = Phones.Count(v => v.Type == PhoneNumberType.Work) > 1 ? Phones.Where(v => v.Type == PhoneNumberType.Work).ToList()[1].Number : String.Empty;

            _contactItem.MobileTelephoneNumber = Phones.Any(v => v.Type == PhoneNumberType.PrivateCell) ? Phones.First(v => v.Type == PhoneNumberType.PrivateCell).Number : String.Empty;
            _contactItem.Business2TelephoneNumber = Phones.Count(v => v.Type == PhoneNumberType.PrivateCell) > 1 ? Phones.Where(v => v.Type == PhoneNumberType.PrivateCell).ToList()[1].Number : String.Empty;

            _contactItem.PagerNumber = Phones.Any(v => v.Type == PhoneNumberType.WorkCell) ? Phones.First(v => v.Type == PhoneNumberType.WorkCell).Number : String.Empty;

            _contactItem.HomeFaxNumber = Phones.Any(v => v.Type == PhoneNumberType.PrivateFax) ? Phones.First(v => v.Type == PhoneNumberType.PrivateFax).Number : String.Empty;
            _contactItem.BusinessFaxNumber = Phones.Any(v => v.Type == PhoneNumberType.FaxWork) ? Phones.First(v => v.Type == PhoneNumberType.FaxWork).Number : String.Empty;

            // Only save home website for now.
            Website website = Websites.FirstOrDefault(w => w.UrlType == WebsiteType.Home);
            // Websites of other types are not written, so the Outlook web page is cleared when no
            // Home website exists.
            _contactItem.WebPage = (website != null) ? website.Url : "";

            if (Addresses.Any(a => a.Type == AddressType.Work))
            {
                Address addr = Addresses.First(a => a.Type == AddressType.Work);
                // Null parts become empty strings, so a partial address clears the other Outlook
                // fields of that block.
                _contactItem.BusinessAddressStreet = addr.Street ?? String.Empty;
                _contactItem.BusinessAddressCity = addr.City ?? String.Empty;
                _contactItem.BusinessAddressState = addr.Region ?? String.Empty;
                _contactItem.BusinessAddressPostalCode = addr.Postcode ?? String.Empty;
                _contactItem.BusinessAddressCountry = addr.Country ?? String.Empty;
            }

            if (Addresses.Any(v => v.Type == AddressType.Home))
            {
                Address addr = Addresses.First(a => a.Type == AddressType.Home);
                _contactItem.HomeAddressStreet = addr.Street ?? String.Empty;
                _contactItem.HomeAddressCity = addr.City ?? String.Empty;
                _contactItem.HomeAddressState = addr.Region ?? String.Empty;
                _contactItem.HomeAddressPostalCode = addr.Postcode ?? String.Empty;
                _contactItem.HomeAddressCountry = addr.Country ?? String.Empty;
            }

            // Save persists every change on the item, including scalar properties set earlier
            // through the accessors.
            _contactItem.Save();
        }

        public void DeleteFromOutlook()
        {
            // Calls Delete on the wrapped item; the local lists are left as they are.
            _contactItem.Delete();
        }
    }
}
