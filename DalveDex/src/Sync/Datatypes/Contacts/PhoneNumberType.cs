/*
 * Phone categories numbered from 0 in declaration order; reordering changes every number.
 */
namespace DalveDex.Sync.Datatypes.Contacts
{
    public enum PhoneNumberType
    {
        Work,
        FaxWork,
        Private,
        PrivateFax,
        PrivateCell,
        WorkCell,
        Other
    }
}
