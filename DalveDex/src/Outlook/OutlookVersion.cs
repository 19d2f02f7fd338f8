/*
 * Outlook releases the program distinguishes; Unknown is 0, the default.
 */
namespace DalveDex.Outlook
{
    public enum OutlookVersion
    {
        Unknown,
        Outlook2007,
        Outlook2010,
        Outlook2013,
        Outlook2016
    }
}
