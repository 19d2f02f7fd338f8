namespace DalveDex.Sync.Engine
{
    using System;
    using ValtaNex;
    using Datatypes;

    /// <summary>
    /// Class defining a sync pair.
    /// </summary>
    /// <typeparam name="T">Subclass of <see cref="ISyncItem"/></typeparam>
    public class SyncPair<T> 
        where T : ISyncItem
    {
        /// <summary>
        /// Creates a new instance of <see cref="SyncPair{T}"/> from local and remote metadata. Metadata corresponds to the same entity.
        /// </summary>
        /// <param name="localEntry"> Definition of the local metadata </param>
        /// <param name="remoteMetadata"> Definition of the remote metadata </param>
        /// <param name="lastSynced"> Last synct date </param>
        public SyncPair(T localEntry, DetailedDavEntry remoteMetadata, DateTime lastSynced) : this(remoteMetadata, lastSynced)
        {
            this.LocalItem = localEntry;
        }

        /// <summary>
        /// Creates a new instance of <see cref="SyncPair{T}"/> from local metadata
        /// </summary>
        /// <param name="localEntry">Definition of the local metadata</param>
        /// <param name="lastSynced"> Last synct date </param>
        public SyncPair(T localEntry, DateTime lastSynced)
            : this(localEntry, null, lastSynced)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="SyncPair{T}" /> from remote metadata.
        /// </summary>
        /// <param name="remoteMetadata"> Definition of the remote metadata </param>
        /// <param name="lastSynced"> Last synct date </param>
        public SyncPair(DetailedDavEntry remoteMetadata, DateTime lastSynced)
        {
            this.RemoteMetadata = remoteMetadata;
            this.LastSynced = lastSynced;
        }

        /// <summary>
        /// Null when the entry exists only locally.
        /// </summary>
        public DetailedDavEntry RemoteMetadata { get; protected set; }

        protected DateTime LastSynced { get; set; }
        
        public T LocalItem { get; set; }

        public SyncFlag Flag { get; set; }

        /// <summary>
        /// Null LocalItem means the entry exists only remotely.
        /// </summary>
        public bool LocalExists()
        {
            return LocalItem != null;
        }

        /// <summary>
        /// Requires a local item; the comparison uses LastSynced as stored, without conversion.
        /// </summary>
        public bool LocalHasBeenChanged()
        {
            return LocalItem.LastModified > LastSynced;
        }

        public bool LocalHasHref()
        {
            // False both when there is no local item and when it has no href.
            return LocalExists() ? LocalItem.Href != null : false;
        }

        public bool RemoteExists()
        {
            return RemoteMetadata != null;
        }

        /// <summary>
        /// Requires remote metadata. LastSynced is converted to UTC first, so the remote timestamp
        /// is assumed to be UTC; a Local or Unspecified LastSynced is treated as local time.
        /// </summary>
        public bool RemoteHasBeenChanged()
        {
            return RemoteMetadata.LastModified > LastSynced.ToUniversalTime();
        }
    }
}
