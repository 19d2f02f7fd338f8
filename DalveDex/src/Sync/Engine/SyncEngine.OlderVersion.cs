/*
 * Runs a two-way sync of calendars and contacts between the local store behind IOutlookConnector
 * and CalDAV/CardDAV servers, started by a repeating timer, by background threads or by direct
 * calls. Synchronize admits one run at a time through IsSyncRunning under _lock, syncs calendars
 * and then contacts as configured, stores each last-sync time after its part completes, and turns
 * failures into SyncFailed events; OnSyncFinished and OnSyncFailed are where the running flag is
 * cleared. For each kind of item, MatchPairs pairs local and remote entries by Href, FlagSyncPairs
 * picks one action per pair from existence, Href and change since the last sync, and a switch
 * dispatches to the create, update and delete helpers. SyncAndPurge wraps a sync and, only when
 * SyncFinished fired, deletes local data and forgets both last-sync times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using NLog;
using ValtaNex;
using ZenleRo.Base;
using ZenleRo.Functional;
using DalveDex.Configuration;
using DalveDex.Outlook;
using DalveDex.Sync.Converter;
using DalveDex.Sync.Datatypes;
using DalveDex.Sync.Datatypes.Calendars;
using DalveDex.Sync.Datatypes.Contacts;
using DalveDex.Sync.Utils;
using Thought.vCards;
using Timer = System.Timers.Timer;

namespace DalveDex.Sync.Engine {
	public class SyncEngine : ISyncEngine {
		private readonly IConfigurationManager _configurationManager;
		/// <summary>
		/// Repeats every SyncInterval minutes once EnablePeriodicSync starts it; the interval is
		/// read once in the constructor, so later configuration changes do not reach it.
		/// </summary>
		private readonly Timer _timer;
		private readonly IOutlookConnector _outlookConnector;
		private readonly ICardDavClient _cardDavClient;
		private readonly ICalDavClient _calDavClient;
		private readonly IXDavCalendarSyncItemFactory _xDavCalendarSyncItemFactory;

		/// <summary>
		/// Set inside _lock by Synchronize and cleared by OnSyncFinished or OnSyncFailed; it is
		/// what keeps a second sync from starting while one runs.
		/// </summary>
		public bool IsSyncRunning { get; private set; }

		/// <summary>
		/// True only for the duration of SyncAndPurge; it is written without taking _lock.
		/// </summary>
		public bool IsSyncAndPurging { get; private set; }

		/// <summary>
		/// When false, Synchronize returns at once without raising any event, so timer ticks and
		/// StartSync calls become no-ops.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Baseline that the one-time workaround in SynchronizeCalendars moves LastCalendarSync
		/// back to when the stored value is later.
		/// </summary>
		private static readonly DateTime BlackoutResetTime = new DateTime(2020, 1, 27, 0, 1, 0);

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Guards the check-and-set of IsSyncRunning so two threads cannot both pass the running
		/// check.
		/// </summary>
		private readonly object _lock = new object();

		public SyncEngine(IConfigurationManager configurationManager, IOutlookConnector outlookConnector, ICardDavClient cardDavClient,
							ICalDavClient calDavClient, IXDavCalendarSyncItemFactory xDavCalendarSyncItemFactory)
		{
			Enabled = true;
			IsSyncRunning = false;
			_configurationManager = Precondition.NotNull(configurationManager, "configurationManager");
			_outlookConnector = Precondition.NotNull(outlookConnector, "outlookConnector");
			_cardDavClient = Precondition.NotNull(cardDavClient, "cardDavClient");
			_calDavClient = Precondition.NotNull(calDavClient, "calDavClient");
			_xDavCalendarSyncItemFactory = Precondition.NotNull(xDavCalendarSyncItemFactory, "xDavCalendarSyncItemFactory");

			// SyncInterval is in minutes: for example, 15 gives 15 * 60 * 1000 = 900000 ms.
			int intervalInMilliseconds = _configurationManager.SyncInterval * 60 * 1000;
			// AutoReset makes the timer fire on every interval, even while a previous sync is
			// still running; such ticks are dropped by the IsSyncRunning check.
			_timer = new Timer(intervalInMilliseconds) {AutoReset = true};
			_timer.Elapsed += OnTimerElapsed;
		}

		/// <summary>
		/// Elapsed is raised on a thread-pool thread, so this runs concurrently with any StartSync
		/// or StartSyncAndPurge threads.
		/// </summary>
		private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs) {
			Logger.Trace("'Timer elapsed' event fired");
			Synchronize();
		}

		/// <summary>
		/// Common entry point for the timer, StartSync and SyncAndPurge. Unless disabled or already
		/// running, it raises SyncStarted, then SyncFinished on success or SyncFailed with a
		/// reason; some failures are swallowed and others rethrown to the caller.
		/// </summary>
		public void Synchronize() {
			if (!Enabled)
				return;

			// The test and the set happen in one lock, so of two threads arriving together exactly
			// one proceeds.
			lock (_lock) {
				if (IsSyncRunning) {
					Logger.Debug("A sync is already running, exiting");
					return;
				}
				IsSyncRunning = true;
			}

			Logger.Debug("Starting sync");
			OnSyncStarted();
			try {
				// Calendars run before contacts. If calendars succeed and contacts throw, the
				// calendar time is already saved while the contact time keeps its old value, and
				// the next run repeats only the contact changes.
				if (_configurationManager.CalendarSyncEnabled) {
					SynchronizeCalendars();
					// This local wall-clock time becomes the lastSync baseline that MatchPairs
					// hands to every pair on the next run.
					_configurationManager.LastCalendarSync = Optional.Some(DateTime.Now);
				}
				if (_configurationManager.ContactSyncEnabled) {
					SynchronizeContacts();
					_configurationManager.LastContactSync = Optional.Some(DateTime.Now);
				}
				OnSyncFinished();
			}
			catch (Outlook2007FolderNotFoundException) {
				OnSyncFailed(SyncFailedReason.FolderNotFound);
				OnFolderNotFound();
			}
			catch (WebException) {
				OnSyncFailed(SyncFailedReason.Unspecified);
				OnWebError();
			}
			catch (XDavException e) {
				// HTTP 401 is mapped to CredentialsRejected and swallowed; any other server status
				// logs the rejected payload and is rethrown after SyncFailed.
				if (e.StatusCode == 401) {
					OnSyncFailed(SyncFailedReason.CredentialsRejected);
				}
				else {
					Logger.Debug("SPICA did not accept the following element:\n" + e.Payload);
					OnSyncFailed(SyncFailedReason.Unspecified);
					throw;
				}
			}
			catch (COMException e) {
				// 80040102 is the code for a blocked MAPI call
				if (e.ErrorCode == -2147221246) {
					Logger.Error("MAPI blocked: Received corresponding COMException");
					OnSyncFailed(SyncFailedReason.MapiBlocked);
				}
				else {
					// Other COM errors are reported through OnSyncFailed, which clears the running
					// flag, and rethrown.
					OnSyncFailed(SyncFailedReason.Unspecified);
					throw;
				}
			}
			catch (InvalidEventException e) {
				// Raised by PullEvent or LocalCreateEvent; the remaining pairs and, if this came
				// from calendars, the whole contact sync are skipped for this run, and the event's
				// remote display name travels as the failure data.
				OnSyncFailed(SyncFailedReason.InvalidEvent, e.EventSubject);
			}
			catch (InvalidContactException e) {
				// Raised by PullContact or LocalCreateContact; the remaining contact pairs are
				// skipped and the contact's remote display name is passed as the failure data.
				OnSyncFailed(SyncFailedReason.InvalidContact, e.ContactName);
			}
			catch {
				// Anything else, including FlagSyncPairs' ArgumentException, is reported as
				// Unspecified and then propagates to whoever called Synchronize.
				OnSyncFailed(SyncFailedReason.Unspecified);
				throw;
			}

			finally {
				// Only logging happens here; the running flag is reset in OnSyncFinished or
				// OnSyncFailed, not in this block.
				Logger.Debug("Sync done");
			}
		}

		/// <summary>
		/// Writes under the same lock Synchronize uses for its check, so the cleared flag is seen
		/// by the next thread entering that lock.
		/// </summary>
		private void SetSyncRunningFlag(bool running) {
			lock (_lock) {
				IsSyncRunning = running;
			}
		}

		#region event firing methods

		public event EventHandler FolderNotFound;

		public event EventHandler WebError;

		public event EventHandler SyncStarted;

		/// <summary>
		/// Copying the delegate first means a handler removed by another thread between the null
		/// check and the call cannot cause a null invocation.
		/// </summary>
		protected virtual void OnSyncStarted() {
			var evt = SyncStarted;
			if(evt != null)
				evt(this, EventArgs.Empty);
		}

		public event EventHandler SyncFinished;

		protected virtual void OnSyncFinished() {
			// The flag is cleared before SyncFinished handlers run, so a handler that starts
			// another sync passes the running check.
			SetSyncRunningFlag(false);
			var evt = SyncFinished;
			if(evt != null)
				evt(this, EventArgs.Empty);
		}

		public event EventHandler<SyncFailedEventArgs> SyncFailed;

		/// <summary>
		/// data carries the event subject or contact name for invalid-item failures and is null for
		/// all other reasons.
		/// </summary>
		protected virtual void OnSyncFailed(SyncFailedReason reason, object data = null) {

			SetSyncRunningFlag(false);
			var evt = SyncFailed;
			if(evt != null)
				evt(this, new SyncFailedEventArgs(reason, data));
		}

		private void OnFolderNotFound() {
			if (FolderNotFound != null)
				FolderNotFound(this, new EventArgs());
		}

		private void OnWebError() {
			if (WebError != null)
				WebError(this, new EventArgs());
		}

		#endregion

		#region class functions

		/// <summary>
		/// Runs a sync and, once it finished, deletes the local address book and calendar group and
		/// forgets both last-sync times, so the next sync starts from DateTime.MinValue.
		/// </summary>
		private void SyncAndPurge() {
			IsSyncAndPurging = true;
			Logger.Debug("Syncing and purging");
			// Purging runs only after a sync that finished, not when Synchronize failed or returned
			// early because it was disabled or already running.
			var synced = false;
			// OnSyncFinished runs on this same thread inside Synchronize, so synced is already
			// true when Synchronize returns after a successful run.
			EventHandler onSyncFinished = (sender, e) => synced = true;
			SyncFinished += onSyncFinished;
			Synchronize();
			// Unsubscribing right away keeps this handler from flipping a stale local on later
			// syncs.
			SyncFinished -= onSyncFinished;
			if (synced) {
				PurgeLocalItems();
				_configurationManager.LastContactSync = Optional.None<DateTime>();
				_configurationManager.LastCalendarSync = Optional.None<DateTime>();
			}
			IsSyncAndPurging = false;
		}

		/// <summary>
		/// Removes the calendar group before the address book; both are rebuilt by the following
		/// syncs, which start from the reset baseline.
		/// </summary>
		private void PurgeLocalItems() {
			Logger.Debug("Purging address books and calendars");
			_outlookConnector.DeleteCalendarGroup();
			_outlookConnector.DeleteAddressBook();
		}

		public void StartSyncAndPurge() {
			Logger.Debug("Starting syncing and purging in background");
			// A new thread is created on every call and nothing waits for it; overlapping requests
			// rely on Synchronize's running check.
			var syncAndPurgeThread = new System.Threading.Thread(SyncAndPurge);
			syncAndPurgeThread.Start();
		}

		public void StartSync() {
			Logger.Debug("Starting syncing in background");
			// Same pattern as StartSyncAndPurge: fire and forget, with errors rethrown by
			// Synchronize ending up on this thread.
			var syncThread = new System.Threading.Thread(Synchronize);
			syncThread.Start();
		}

		public void EnablePeriodicSync() {
			Logger.Debug("Enabling periodic sync");
			// Only the first sync is delayed by a full interval; Start does not trigger an
			// immediate run.
			_timer.Start();
		}

		public void DisablePeriodicSync() {
			Logger.Debug("Disabling periodic sync");
			// Stopping the timer does not cancel a sync already in progress.
			_timer.Stop();
		}

		/// <summary>
		/// Pairs each local item with the remote entry of equal Href and removes that entry from
		/// remoteEntries, so the caller's list is consumed. Unmatched locals become local-only
		/// pairs and leftovers become remote-only pairs, all carrying lastSync. Example: locals A,
		/// B and remotes A, C give (A,A), (B,-), (-,C). Two locals sharing Href A yield (A,A) and a
		/// local-only (A,-), since the entry was already removed.
		/// </summary>
		private List<SyncPair<T>> MatchPairs<T>(IEnumerable<T> localEntries, List<DetailedDavEntry> remoteEntries, DateTime lastSync)
				where T : ISyncItem {
			Logger.Trace("Enter MatchPairs()");
			var result = new List<SyncPair<T>>();
			foreach (var outlookCalendarEntry in localEntries) {
				Logger.Trace("Finding href {0} in remote entries", String.Copy(outlookCalendarEntry.Href ?? ""));
				var calendar = remoteEntries.Find(c => c.Href == outlookCalendarEntry.Href);
				if (!ReferenceEquals(calendar, null)) {
					Logger.Trace("Found href");
					result.Add(new SyncPair<T>(outlookCalendarEntry, calendar, lastSync));
					remoteEntries.Remove(calendar);
				}
				else {
					Logger.Trace("Didn't found href");
					result.Add(new SyncPair<T>(outlookCalendarEntry, lastSync));
				}
			}
			// Whatever is still in remoteEntries had no local counterpart and becomes a
			// remote-only pair.
			result.AddRange(remoteEntries.Select(c => new SyncPair<T>(c, lastSync)));
			Logger.Trace("Leave MatchPairs()");
			return result;
		}

		#region contacts

		private void SynchronizeContacts() {
			var localAddressbook = _outlookConnector.FetchOutlookContacts();
			Logger.Debug("Fetched {0} contacts from Outlook", localAddressbook.Count());
			// Materialized into a List because MatchPairs needs List.Find and Remove.
			var remoteAddressbook = _cardDavClient.FetchContacts().ToList();
			Logger.Debug("Fetched {0} contacts from server", remoteAddressbook.Count);

			// DateTime.MinValue is the baseline on the first contact sync or when no time is
			// stored, as after SyncAndPurge.
			var matchedPairs = MatchPairs(localAddressbook, remoteAddressbook,
				_outlookConnector.FirstContactSync || _configurationManager.LastContactSync.IsNone
					? DateTime.MinValue
					: _configurationManager.LastContactSync.Value);
			matchedPairs = FlagSyncPairs(matchedPairs);

			// synchronize contacts
			foreach (var syncPair in matchedPairs) {
				switch (syncPair.Flag) {
					case SyncFlag.Pull:         PullContact(syncPair);          break;
					case SyncFlag.Push:         PushContact(syncPair);          break;
					case SyncFlag.LocalCreate:  LocalCreateContact(syncPair);   break;
					case SyncFlag.RemoteCreate: RemoteCreateContact(syncPair);  break;
					case SyncFlag.LocalDelete:  LocalDeleteContact(syncPair);   break;
					case SyncFlag.RemoteDelete: RemoteDeleteContact(syncPair);  break;
					case SyncFlag.Nothing:                                      break;
				}
			}
		}

		/// <summary>
		/// Fetches the server's current vCard, wraps it with its Href, and passes that together
		/// with the local item to a second XDavContactSyncItem constructor, whose rendering is
		/// uploaded.
		/// </summary>
		private void PushContact(SyncPair<OutlookContactSyncItem> syncPair) {
			var xDavContact = new XDavContactSyncItem(new XDavContactSyncItem(
				new Thought.vCards.vCard(new System.IO.StringReader(_cardDavClient.FetchVCard(syncPair.RemoteMetadata))),
				syncPair.RemoteMetadata.Href), syncPair.LocalItem);

			var vCard = SyncUtils.XDavContactToString(xDavContact.RenderVCard());
			Logger.Debug("Pushing contact:\n{0}", vCard);
			_cardDavClient.UpdateContact(syncPair.RemoteMetadata, vCard);
			// After uploading, the local contact is rewritten from a fresh server copy, so one
			// push costs a fetch, an update and a second fetch.
			PullContact(syncPair);
		}

		/// <summary>
		/// Unlike PushContact, no server copy is fetched first; the Href returned by the update is
		/// written back onto the local event and saved.
		/// </summary>
		private void PushEvent(SyncPair<IOutlookCalendarSyncItem> syncPair) {
			Logger.Trace("Enter PushEvent()");
			var davEvent = _xDavCalendarSyncItemFactory.CreateFromOutlook(syncPair.LocalItem);
			var calString = davEvent.CalString;

			Logger.Debug("Pushing event:\n{0}", calString);
			var metadata = _calDavClient.UpdateEvent(syncPair.RemoteMetadata, calString);
			syncPair.LocalItem.Href = metadata.Href;
			_outlookConnector.UpdateEvent(syncPair.LocalItem);
			Logger.Trace("Leave PushEvent()");
		}

		/// <summary>
		/// An UpdateContactException is rewrapped with the remote display name, which Synchronize
		/// reports as an InvalidContact failure.
		/// </summary>
		private void PullContact(SyncPair<OutlookContactSyncItem> syncPair) {
			var vCardFromServer = _cardDavClient.FetchVCard(syncPair.RemoteMetadata);
			var vCard = new vCard(new System.IO.StringReader(vCardFromServer));
			Logger.Debug("Pulling contact:\n{0}", vCardFromServer);
			try {
				_outlookConnector.UpdateOutlookContact(syncPair.LocalItem, new XDavContactSyncItem(vCard, syncPair.RemoteMetadata.Href));
			}
			catch (UpdateContactException e) {
				throw new InvalidContactException(
					syncPair.RemoteMetadata.DisplayName, e);
			}
		}

		/// <summary>
		/// An ImportCalendarFileException from converting or storing the server's calendar data is
		/// rewrapped as InvalidEventException with the remote display name.
		/// </summary>
		private void PullEvent(SyncPair<IOutlookCalendarSyncItem> syncPair) {
			Logger.Trace("Enter PullEvent()");
			var calString = _calDavClient.FetchEvent(syncPair.RemoteMetadata);

			Logger.Debug("Pulling event:\n{0}", calString);
			try {
				_outlookConnector.UpdateEvent(syncPair.LocalItem, _xDavCalendarSyncItemFactory.CreateFromCalDav(calString, syncPair.RemoteMetadata.Href));
			}
			catch (ImportCalendarFileException e) {
				throw new InvalidEventException(
					syncPair.RemoteMetadata.DisplayName, e);
			}
			Logger.Trace("Leave PullEvent()");
		}

		/// <summary>
		/// Runs for remote-only pairs flagged LocalCreate; the new local contact gets the remote
		/// Href, so the next run matches it instead of recreating it.
		/// </summary>
		private void LocalCreateContact(SyncPair<OutlookContactSyncItem> syncPair) {
			var vCardFromServer = _cardDavClient.FetchVCard(syncPair.RemoteMetadata);
			var vCard = new vCard(new System.IO.StringReader(vCardFromServer));
			Logger.Debug("Creating contact in Outlook:\n{0}", vCardFromServer);
			try {
				_outlookConnector.CreateContact(new XDavContactSyncItem(vCard, syncPair.RemoteMetadata.Href));
			}
			catch (UpdateContactException e) {
				throw new InvalidContactException(
					syncPair.RemoteMetadata.DisplayName, e);
			}
		}

		/// <summary>
		/// The created local event carries the remote Href, letting MatchPairs pair it on the next
		/// run.
		/// </summary>
		private void LocalCreateEvent(SyncPair<IOutlookCalendarSyncItem> syncPair) {
			Logger.Trace("Enter LocalCreateEvent()");
			var calString = _calDavClient.FetchEvent(syncPair.RemoteMetadata);
			Logger.Debug("Creating event:\n{0}", calString);
			try {
				var syncItem = _xDavCalendarSyncItemFactory.CreateFromCalDav(calString, syncPair.RemoteMetadata.Href);
				_outlookConnector.CreateEvent(syncItem);
			}
			catch (ImportCalendarFileException e) {
				throw new InvalidEventException(
					syncPair.RemoteMetadata.DisplayName, e);
			}
			Logger.Trace("Leave LocalCreateEvent()");
		}

		/// <summary>
		/// Chosen for a remote entry that has no local item and no change since lastSync; the
		/// copied name is used only for logging.
		/// </summary>
		private void RemoteDeleteContact(SyncPair<OutlookContactSyncItem> syncPair) {
			var contactName = String.Copy(syncPair.RemoteMetadata.DisplayName ?? "");
			Logger.Debug("Deleting contact from server: {0}", contactName);
			_cardDavClient.DeleteContact(syncPair.RemoteMetadata);
		}

		private void RemoteDeleteEvent(SyncPair<IOutlookCalendarSyncItem> syncPair) {
			Logger.Trace("Enter RemoteDeleteEvent()");
			var eventName = String.Copy(syncPair.RemoteMetadata.DisplayName ?? "");
			Logger.Debug("Deleting event from server: {0}", eventName);
			_calDavClient.DeleteEvent(syncPair.RemoteMetadata);
			Logger.Trace("Leave RemoteDeleteEvent()");
		}

		/// <summary>
		/// Chosen when the local item still holds an Href but the server no longer lists it, so a
		/// previously synced item vanished remotely.
		/// </summary>
		private void LocalDeleteContact(SyncPair<OutlookContactSyncItem> syncPair) {
			var contactName = String.Copy(syncPair.LocalItem.FormattedName ?? "");
			Logger.Debug("Deleting contact from Outlook: {0}", contactName);
			_outlookConnector.DeleteContact(syncPair.LocalItem);
		}

		private void LocalDeleteEvent(SyncPair<IOutlookCalendarSyncItem> syncPair) {
			Logger.Trace("Enter LocalDeleteEvent()");
			var eventName = String.Copy(syncPair.LocalItem.CalEvent.Subject ?? "");
			Logger.Debug("Deleting event from Outlook: {0}", eventName);
			_outlookConnector.DeleteEvent(syncPair.LocalItem);
			Logger.Trace("Leave LocalDeleteEvent()");
		}

		/// <summary>
		/// The Href assigned by the server is saved on the local contact; without it the next run
		/// would see no Href and flag RemoteCreate again.
		/// </summary>
		private void RemoteCreateContact(SyncPair<OutlookContactSyncItem> syncPair) {
			var contact = SyncUtils.XDavContactToString(new XDavContactSyncItem(syncPair.LocalItem).RenderVCard());
			Logger.Debug("Creating contact on server:\n{0}", contact);
			var newContactMetadata = _cardDavClient.AddContact(contact);
			syncPair.LocalItem.Href = newContactMetadata.Href;
			_outlookConnector.UpdateOutlookContact(syncPair.LocalItem);
		}

		/// <summary>
		/// calendar is the remote calendar currently being synced, so the new event is added to the
		/// calendar whose local items it came from.
		/// </summary>
		private void RemoteCreateEvent(SyncPair<IOutlookCalendarSyncItem> syncPair, DavEntry calendar) {
			Logger.Trace("Enter RemoteCreateEvent()");
			var davEvent = _xDavCalendarSyncItemFactory.CreateFromOutlook(syncPair.LocalItem);
			var calString = davEvent.CalString;
			Logger.Debug("Creating event on server:\n{0}", calString);
			var newEventMetadata = _calDavClient.AddEvent(calendar, calString);
			syncPair.LocalItem.Href = newEventMetadata.Href;
			_outlookConnector.UpdateEvent(syncPair.LocalItem);
			Logger.Trace("Leave RemoteCreateEvent()");
		}

		/// <summary>
		/// Rules are tried in order and the first match wins. Remote-only and changed gives
		/// LocalCreate; local without Href gives RemoteCreate; Href but no remote gives
		/// LocalDelete; unchanged remote without local gives RemoteDelete; nothing changed gives
		/// Nothing; only local changed gives Push; remote changed with a local item gives Pull.
		/// When both sides changed, the Push rule fails on the remote change and Pull wins, so the
		/// server copy overwrites the local edits.
		/// </summary>
		private List<SyncPair<T>> FlagSyncPairs<T>(IEnumerable<SyncPair<T>> matchedPairs) where T : ISyncItem {
			Logger.Trace("Enter FlagSyncPairs()");
			var result = new List<SyncPair<T>>();
			foreach (var syncPair in matchedPairs) {
				if (syncPair.RemoteExists() && syncPair.RemoteHasBeenChanged() && !syncPair.LocalExists())
					syncPair.Flag = SyncFlag.LocalCreate;
				else if (syncPair.LocalExists() && !syncPair.LocalHasHref())
					syncPair.Flag = SyncFlag.RemoteCreate;
				else if (!syncPair.RemoteExists() && syncPair.LocalHasHref())
					syncPair.Flag = SyncFlag.LocalDelete;
				else if (!syncPair.RemoteHasBeenChanged() && !syncPair.LocalExists())
					syncPair.Flag = SyncFlag.RemoteDelete;
				else if (!syncPair.RemoteHasBeenChanged() && !syncPair.LocalHasBeenChanged())
					syncPair.Flag = SyncFlag.Nothing;
				else if (!syncPair.RemoteHasBeenChanged() && syncPair.LocalHasBeenChanged())
					syncPair.Flag = SyncFlag.Push;
				else if (syncPair.RemoteHasBeenChanged() && syncPair.LocalExists())
					syncPair.Flag = SyncFlag.Pull;
				else
					throw new ArgumentException("Contact pair does not match any sync rules.");
				// The same pair objects are returned with Flag set in place.
				result.Add(syncPair);
			}
			Logger.Trace("Leave FlagSyncPairs()");
			return result;
		}

		#endregion

		#region calendars

		/// <summary>
		/// Finds local events across the given calendars that share an Href and keeps it only on
		/// the one with the earliest CreationTime; later or equally old copies lose their Href and
		/// are saved. Otherwise MatchPairs would leave a copy as a local-only pair that still has
		/// an Href, which FlagSyncPairs turns into LocalDelete.
		/// </summary>
		private void ClearCopiedEventsHeaders(IEnumerable<DetailedDavEntry> calendars) {
			// Maps each Href to the item currently treated as its holder.
			var CalendarItemHrefCreationTime = new Dictionary<string, IOutlookCalendarSyncItem>();

			var allOutlookCalendarItems = getAllOutlookCalendarSyncItems(calendars).ToList();

			bool itemsFlagged;
			// When an older item replaces the recorded one, another pass is needed to strip the
			// Href from the item it displaced. Example: X (created 2) then Y (created 1) share h;
			// pass one records X, then replaces it with Y and sets the flag; pass two strips h
			// from X, and with no replacement the loop ends.
			do {
				itemsFlagged = false;
				foreach(var outlookCalendarSyncItem in allOutlookCalendarItems.Where(outlookCalendarSyncItem => !string.IsNullOrEmpty(outlookCalendarSyncItem.Href))) {
					if(CalendarItemHrefCreationTime.ContainsKey(outlookCalendarSyncItem.Href)) {
						// The item recorded for its Href is the original and keeps it.
						if(CalendarItemHrefCreationTime[outlookCalendarSyncItem.Href] == outlookCalendarSyncItem)
							continue;
						// On equal creation times the item met later in iteration order loses its
						// Href, so the calendar order set by the caller decides ties.
						if(outlookCalendarSyncItem.CalEvent.CreationTime >= CalendarItemHrefCreationTime[outlookCalendarSyncItem.Href].CalEvent.CreationTime) {
							outlookCalendarSyncItem.RemoveHref();
							_outlookConnector.UpdateEvent(outlookCalendarSyncItem);
						}
						else {
							CalendarItemHrefCreationTime[outlookCalendarSyncItem.Href] = outlookCalendarSyncItem;
							itemsFlagged = true;
						}
					}
					else
						CalendarItemHrefCreationTime.Add(outlookCalendarSyncItem.Href, outlookCalendarSyncItem);
				}
			} while(itemsFlagged == true);
		}

		/// <summary>
		/// Concatenates local items of every given calendar, looked up by display name and by the
		/// ID taken from the calendar's Href.
		/// </summary>
		private IEnumerable<IOutlookCalendarSyncItem> getAllOutlookCalendarSyncItems(IEnumerable<DetailedDavEntry> calendars) {
			var result = new List<IOutlookCalendarSyncItem>();
			foreach(var calendar in calendars) {
				result.AddRange(_outlookConnector.FetchOutlookCalendarItems(calendar.DisplayName, SyncUtils.ExtractCalendarIdFromHref(calendar.Href)));
			}
			return result;
		}

		private void SynchronizeCalendars() {
			List<DetailedDavEntry> remoteCalendars = _calDavClient.FetchCalendars().ToList();
			Logger.Debug("Fetched {0} calendars from server", remoteCalendars.Count);

			var remoteCalendarNames = remoteCalendars.Select(calendar => SyncUtils.ExtractCalendarIdFromHref(calendar.Href)).ToList();
			// Runs before any event work, with the IDs of all remote calendars, read-only ones
			// included.
			_outlookConnector.FindAndRemoveDeletedCalendars(remoteCalendarNames);

			#region handle calendar sync blackout date workaround

			// Applied once: when no calendar grants all privileges, the last calendar sync is moved back to the blackout time.
			if (_configurationManager.CalendarSyncBlackoutWorkaroundApplied.IsNone) {
				// Entered only while the applied flag is unset, and the flag is set as soon as no
				// calendar grants All privileges. Because LastCalendarSync is read again for
				// matching below, the earlier baseline already applies in this run. If some
				// calendar does grant All, the check repeats on the next sync.
				if (remoteCalendars.Where(cal => cal.Privileges.Any(p => p == DavPrivileges.All)).Count() == 0) {
					_configurationManager.CalendarSyncBlackoutWorkaroundApplied = Optional.Some(true);

					if (_configurationManager.LastCalendarSync.IsSome && _configurationManager.LastCalendarSync.Value > BlackoutResetTime)
						_configurationManager.LastCalendarSync = Optional.Some(BlackoutResetTime);
				}
			}

			#endregion

			// Read-only calendars take part in neither duplicate clearing nor event sync; the lazy
			// query is evaluated again for each loop, giving the same name-sorted order each time.
			IOrderedEnumerable<DetailedDavEntry> writableCalendars = remoteCalendars.Where(c => !c.ReadOnly).OrderBy(c => c.DisplayName);
			ClearCopiedEventsHeaders(writableCalendars);

			// synchronize events
			foreach (var remoteCalendar in writableCalendars) {
				Logger.Debug("Preparing calendar \"{0}\"", remoteCalendar.DisplayName);
				var localCalendarItems = _outlookConnector.FetchOutlookCalendarItems(remoteCalendar.DisplayName, SyncUtils.ExtractCalendarIdFromHref(remoteCalendar.Href));
				Logger.Debug("Fetched {0} events from Outlook", localCalendarItems.Count);
				var remoteCalendarItems = _calDavClient.FetchEvents(remoteCalendar).ToList();
				Logger.Debug("Fetched {0} events from server", remoteCalendarItems.Count);

				// All calendars in one run share this baseline; LastCalendarSync is updated only
				// after every calendar has completed.
				var matchedPairs = MatchPairs(localCalendarItems, remoteCalendarItems,
						_outlookConnector.FirstCalendarSync || _configurationManager.LastCalendarSync.IsNone
							? DateTime.MinValue
							: _configurationManager.LastCalendarSync.Value);
				matchedPairs = FlagSyncPairs(matchedPairs);

				#region synchronize pairs

				foreach (var syncPair in matchedPairs) {
					switch (syncPair.Flag) {
						case SyncFlag.Pull:         PullEvent(syncPair);                    break;
						case SyncFlag.Push:         PushEvent(syncPair);                    break;
						case SyncFlag.LocalCreate:  LocalCreateEvent(syncPair);             break;
						// Only RemoteCreate needs the calendar itself; the other actions work from
						// the pair's stored metadata.
						case SyncFlag.RemoteCreate: RemoteCreateEvent(syncPair, remoteCalendar);    break;
						case SyncFlag.LocalDelete:  LocalDeleteEvent(syncPair);             break;
						case SyncFlag.RemoteDelete: RemoteDeleteEvent(syncPair);            break;
						case SyncFlag.Nothing: break;
					}
				}

				#endregion
			}
		}

		#endregion

		#endregion

		#region exceptions

		/// <summary>
		/// Thrown only by PullEvent and LocalCreateEvent and caught in Synchronize; EventSubject
		/// receives the remote entry's display name.
		/// </summary>
		private class InvalidEventException : Exception {
			public string EventSubject { get; private set; }

			public InvalidEventException(string eventSubject, Exception innerException)
				: base("Invalid event", innerException) {
				EventSubject = eventSubject;
			}
		}

		/// <summary>
		/// Thrown only by PullContact and LocalCreateContact and caught in Synchronize, where
		/// ContactName becomes the SyncFailed data.
		/// </summary>
		private class InvalidContactException : Exception {
			public string ContactName { get; private set; }

			public InvalidContactException(string contactName, Exception innerException)
				: base("Invalid contact", innerException) {
				ContactName = contactName;
			}
		}

		#endregion
	}
}
