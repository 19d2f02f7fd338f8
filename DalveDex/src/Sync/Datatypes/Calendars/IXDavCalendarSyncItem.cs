/*
 * Server-side calendar sync item whose event content is held as text in CalString.
 */
namespace DalveDex.Sync.Datatypes.Calendars
{
    public interface IXDavCalendarSyncItem : ISyncItem
    {
        string CalString { get; }
    }
}
