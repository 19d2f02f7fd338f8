// Stands in for the Thought.vCards library (not served): the parts of a card the contact sync
// uses (notes, photos, addresses, e-mails, websites, phones) and their type enums.
using System;
using System.Collections.Generic;

namespace Thought.vCards
{
    public class vCardNote
    {
        public vCardNote(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    public class vCardNoteCollection : List<vCardNote>
    {
        public void Add(string text)
        {
            Add(new vCardNote(text));
        }
    }

    public class vCardPhoto
    {
        private readonly byte[] _data;

        /// <param name="imageType">written as the TYPE parameter, e.g. "JPEG"</param>
        public vCardPhoto(byte[] data, string imageType)
        {
            _data = data;
            ImageType = imageType;
        }

        internal string ImageType { get; }

        public byte[] GetBytes()
        {
            return _data;
        }
    }

    public class vCardDeliveryAddress
    {
        public vCardDeliveryAddressTypes AddressType { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class vCardEmailAddress
    {
        public vCardEmailAddressType EmailType { get; set; }
        public string Address { get; set; }
    }

    public class vCardWebsite
    {
        public vCardWebsiteTypes WebsiteType { get; set; }
        public string Url { get; set; }
    }

    public class vCardPhone
    {
        /// <summary>TYPE parameter names of the phone flags, in the order they are written.</summary>
        internal static readonly (vCardPhoneTypes Flag, string Name)[] TypeNames =
        {
            (vCardPhoneTypes.Home, "HOME"), (vCardPhoneTypes.Work, "WORK"), (vCardPhoneTypes.Cellular, "CELL"),
            (vCardPhoneTypes.Voice, "VOICE"), (vCardPhoneTypes.Fax, "FAX"), (vCardPhoneTypes.IPhone, "IPHONE")
        };

        public vCardPhoneTypes PhoneType { get; set; }
        public string FullNumber { get; set; }
    }

    // The Home/Work/None enums share their values: the reader and writer map them alike.
    public enum vCardDeliveryAddressTypes { None = 0, Home = 1, Work = 2 }

    public enum vCardEmailAddressType { None = 0, Home = 1, Work = 2 }

    public enum vCardWebsiteTypes { None = 0, Home = 1, Work = 2 }

    [Flags]
    public enum vCardPhoneTypes
    {
        None = 0,
        Home = 1,
        Work = 2,
        Cellular = 4,
        Voice = 8,
        Fax = 16,
        IPhone = 32,
        HomeVoice = Home | Voice,
        WorkVoice = Work | Voice,
        WorkFax = Work | Fax,
        CellularVoice = Cellular | Voice
    }
}
