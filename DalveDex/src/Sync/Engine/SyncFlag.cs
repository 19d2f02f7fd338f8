/*
 * Action chosen for each item: none, pull, push, or a local or remote create or delete.
 */
namespace DalveDex.Sync.Engine
{
    public enum SyncFlag
    {
        Nothing,
        Pull,
        Push,
        LocalCreate,
        RemoteCreate,
        LocalDelete,
        RemoteDelete
    }
}
