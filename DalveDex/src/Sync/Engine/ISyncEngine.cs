/*
 * Sync engine contract: start a one-off sync or a sync-and-purge, switch periodic sync on or off,
 * and query whether either is running. Events report start, finish, missing folders, web errors
 * and failures, with failures carrying SyncFailedEventArgs.
 */
using System;

namespace DalveDex.Sync.Engine
{
    public interface ISyncEngine
    {
        bool Enabled { get; set; }

        void StartSync();
        void StartSyncAndPurge();

        void EnablePeriodicSync();
        void DisablePeriodicSync();

        bool IsSyncRunning { get; }
        bool IsSyncAndPurging { get; }

        event EventHandler FolderNotFound;
        event EventHandler WebError;
        event EventHandler SyncStarted;
        event EventHandler SyncFinished;
        event EventHandler<SyncFailedEventArgs> SyncFailed;
    }
}
