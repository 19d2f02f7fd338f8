/*
 * Reasons a sync can fail; Unspecified is 0, the enum's default value.
 */
namespace DalveDex.Sync
{
    public enum SyncFailedReason
    {
        Unspecified,
        FolderNotFound,
        MapiBlocked,
        InvalidEvent,
        CredentialsRejected,
        InvalidContact,
    }
}
