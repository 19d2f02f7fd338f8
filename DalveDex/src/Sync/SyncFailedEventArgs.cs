namespace DalveDex.Sync
{
    using System;

    /// <summary>
    ///  Event args for sync failed.
    /// </summary>
    public class SyncFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncFailedEventArgs" /> class.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="data">The data.</param>
        public SyncFailedEventArgs(SyncFailedReason reason, object data)
        {
            // Reason and Data are set once here and cannot change afterwards.
            this.Reason = reason;
            // Data is untyped and may be null; its contents depend on the reason given.
            this.Data = data;
        }

        /// <summary>
        ///  Gets the reason of sync failed.
        /// </summary>
        /// <value>
        ///  The reason.
        /// </value>
        public SyncFailedReason Reason { get; private set; }

        /// <summary>
        ///  Gets the event data
        /// </summary>
        public object Data { get; private set; }
    }
}
