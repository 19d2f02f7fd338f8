/*
 * Holds a contact phone number and its type; the constructor checks number with
 * Precondition.NotNull, the setters do not.
 */
using ZenleRo.Base;

namespace DalveDex.Sync.Datatypes.Contacts
{
    public class PhoneNumber
    {
        public PhoneNumber(PhoneNumberType type, string number)
        {
            Type = type;
            Number = Precondition.NotNull(number, "number");
        }

        public PhoneNumberType Type { get; set; }
        public string Number { get; set; }
    }
}
