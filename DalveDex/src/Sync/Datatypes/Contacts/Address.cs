/*
 * Holds one postal address and its type; IsEmpty is true only when all five text fields are null,
 * so empty strings count as content and Type is ignored.
 */
using System;

namespace DalveDex.Sync.Datatypes.Contacts {
	public class Address {
		public AddressType Type { get; set; }
		public string Street { get; set; }
		public string City { get; set; }
		public string Region { get; set; }
		public string Postcode { get; set; }
		public string Country { get; set; }

		public bool IsEmpty() {
			return Street == null && City == null && Region == null && Postcode == null && Country == null;
		}
	}
}
