/*
 * Address categories Work, Home and Undefined, explicitly numbered 0 to 2.
 */
namespace DalveDex.Sync.Datatypes.Contacts
{
    public enum AddressType
    {
        Work = 0,
        Home = 1,
        Undefined = 2
    }
}
