/*
 * Pairs one e-mail address string with its EmailAddressType; the constructor passes the address
 * through Precondition.NotNull before storing it.
 */
using ZenleRo.Base;

namespace DalveDex.Sync.Datatypes.Contacts
{
    public class EmailAddress
    {
        public EmailAddress(EmailAddressType addressType, string address)
        {
            Address = Precondition.NotNull(address, "address");
            AddressType = addressType;
        }

        public string Address { get; set; }
        public EmailAddressType AddressType { get; set; }
    }
}
