/*
 * Abstract contact record built on SyncItem, carrying name, title, picture, notes, two optional
 * dates, employer details and four list-valued collections of websites, emails, phones and
 * addresses.
 */
using System.Collections.Generic;

namespace DalveDex.Sync.Datatypes.Contacts {
	public abstract class ContactSyncItem : SyncItem {
		public virtual string Surname { get; set; }
		public virtual string Firstname { get; set; }
		public virtual string Title { get; set; }
		public virtual string FormattedName { get; set; }
		public virtual byte[] ContactPicture { get; set; }

		public virtual List<Website> Websites
		{
			get { return _websites; }
			set { _websites = value; }
		}

		public virtual List<EmailAddress> EMail
		{
			get { return _eMail; }
			set { _eMail = value; }
		}

		public virtual List<PhoneNumber> Phones
		{
			get { return _phones; }
			set { _phones = value; }
		}

		public virtual List<Address> Addresses
		{
			get { return _addresses; }
			set { _addresses = value; }
		}

		public virtual string Notes { get; set; }
		public virtual System.DateTime? Birthday { get; set; }
		public virtual System.DateTime? Anniversary { get; set; }
		public virtual string Company { get; set; }
		public virtual string Position { get; set; }

		/// <summary>
		/// The four backing lists start empty, so a new contact can be filled with Add calls
		/// without a null check, though the setters accept any list, including null.
		/// </summary>
		private List<Website> _websites = new List<Website>();
		private List<EmailAddress> _eMail = new List<EmailAddress>();
		private List<PhoneNumber> _phones = new List<PhoneNumber>();
		private List<Address> _addresses = new List<Address>();

		protected ContactSyncItem() {
		}
	}
}
