/*
 * Abstract base giving synced items an Href and an externally read-only LastModified.
 */
using System;

namespace DalveDex.Sync.Datatypes {
	public abstract class SyncItem : ISyncItem {
		public virtual DateTime LastModified { get; private set; }
		public virtual string Href { get; set; }

		protected SyncItem() {
		}
	}
}
