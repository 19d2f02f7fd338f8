/*
 * Synchronizes Outlook contacts and calendar events in both directions with a CardDAV and CalDAV
 * server, whether started directly, on a background thread or by a repeating timer. Synchronize is
 * the single entry point. It claims a running flag under a lock, syncs calendars and then contacts
 * as configured, and reports the outcome through SyncStarted, SyncFinished or SyncFailed, whose
 * raisers also clear the flag. Both kinds of data follow the same path: fetch local and remote
 * items, pair them by Href in MatchPairs, give each pair a SyncFlag in FlagSyncPairs, then run the
 * matching pull, push, create or delete method. Calendars get extra preparation first: duplicate
 * names are numbered, local renames are pushed to the server, and copied events lose their Href.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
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

namespace DalveDex.Sync.Engine
{
    /// <summary>
    /// Created once with its collaborators. Every sync, whether started by the timer, StartSync,
    /// StartSyncAndPurge or a direct call, runs through Synchronize, so the running flag keeps all
    /// of them from overlapping.
    /// </summary>
    public class SyncEngine : ISyncEngine
    {
        #region Static Fields

        /// <summary>
        /// Fixed moment that LastCalendarSync is moved back to when the calendar blackout
        /// workaround is applied. It only ever lowers a later stored value and never raises an
        /// earlier one.
        /// </summary>
        private static readonly DateTime BlackoutResetTime = new DateTime(2020, 1, 27, 0, 1, 0);

        /// <summary>
        /// Shared by all instances; the trace and debug calls below log whole vCard and iCalendar
        /// payloads.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
        /// <summary>
        /// Thrown by the event pull and create methods when Outlook rejects an event, so
        /// Synchronize can report the event's subject with SyncFailedReason.InvalidEvent instead of
        /// failing with no detail.
        /// </summary>
        private class InvalidEventException : Exception
        {
            public string EventSubject { get; private set; }

            public InvalidEventException(string eventSubject, Exception innerException)
                : base("Invalid event", innerException)
            {
                EventSubject = eventSubject;
            }
        }

        /// <summary>
        /// Contact counterpart of InvalidEventException, which Synchronize turns into
        /// SyncFailedReason.InvalidContact carrying the contact name.
        /// </summary>
        private class InvalidContactException : Exception
        {
            public string ContactName { get; private set; }

            public InvalidContactException(string contactName, Exception innerException)
                : base("Invalid contact", innerException)
            {
                ContactName = contactName;
            }
        }

        #region Instance Fields

        private readonly IConfigurationManager _configurationManager;

        /// <summary>
        ///     Timer to trigger sync
        /// </summary>
        private readonly Timer _timer;

        private readonly IOutlookConnector _outlookConnector;

        /// <summary>
        /// Guards only the check-and-set of IsSyncRunning, not the sync work itself, so a second
        /// caller is rejected quickly instead of waiting for the first to finish.
        /// </summary>
        private readonly object _lock = new object();

        private readonly ICardDavClient _cardDavClient;

        private readonly ICalDavClient _calDavClient;

        private readonly IXDavCalendarSyncItemFactory _xDavCalendarSyncItemFactory;

        #endregion

        #region Properties

        /// <summary>
        /// Set under _lock by Synchronize and cleared in OnSyncFinished or OnSyncFailed. A sync
        /// that ends in any other way leaves it set and blocks later syncs.
        /// </summary>
        public bool IsSyncRunning { get; private set; }

        /// <summary>
        /// True for the whole of SyncAndPurge, including its inner Synchronize call, so callers can
        /// tell a purge run from a plain sync.
        /// </summary>
        public bool IsSyncAndPurging { get; private set; }

        /// <summary>
        /// Checked at the start of Synchronize only. Setting it to false does not stop a sync
        /// already in progress, and a call made while disabled returns without raising any event.
        /// </summary>
        public bool Enabled { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Creates a new instance of the sync job.
        /// </summary>
        /// <param name="configurationManager">
        ///     An ConfigurationManager instance with which the sync job will be configured.
        /// </param>
        public SyncEngine(IConfigurationManager configurationManager, IOutlookConnector outlookConnector,
            ICardDavClient cardDavClient, ICalDavClient calDavClient, IXDavCalendarSyncItemFactory xDavCalendarSyncItemFactory)
        {
            Enabled = true;
            IsSyncRunning = false;

            _configurationManager = Precondition.NotNull(configurationManager, "configurationManager");
            _outlookConnector = Precondition.NotNull(outlookConnector, "outlookConnector");
            _cardDavClient = Precondition.NotNull(cardDavClient, "cardDavClient");
            _calDavClient = Precondition.NotNull(calDavClient, "calDavClient");
            _xDavCalendarSyncItemFactory = Precondition.NotNull(xDavCalendarSyncItemFactory, "xDavCalendarSyncItemFactory");

            // SyncInterval is in minutes and Timer takes milliseconds, so a setting of 15 gives
            // 15*60*1000 = 900000.
            var interval = _configurationManager.SyncInterval*60*1000;

            // AutoReset makes the timer fire repeatedly, but it stays stopped until
            // EnablePeriodicSync. A tick that arrives while a sync is still running is dropped by
            // the IsSyncRunning check.
            _timer = new Timer(interval) {AutoReset = true};
            _timer.Elapsed += OnTimerElapsed;
        }

        #endregion

        #region Instance Methods

        // ReSharper disable once UnusedParameter.Local
        private void OnTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Logger.Trace("'Timer elapsed' event fired");
            Synchronize();
        }

        public void Synchronize()
        {
            // Returning here skips all events, so SyncAndPurge sees no SyncFinished and does not
            // purge.
            if (!Enabled)
                return;

            // The test and the set of IsSyncRunning happen in one locked step, so two threads
            // cannot both find it false and start syncing together.
            lock (_lock)
            {
                if (IsSyncRunning)
                {
                    Logger.Debug("A sync is already running, exiting");
                    return;
                }

                IsSyncRunning = true;
            }

            Logger.Debug("Starting sync");

            OnSyncStarted();

            try
            {
                // Calendars are synced before contacts, and the first exception aborts everything
                // after it. A calendar failure therefore means contacts are not synced in that
                // run.
                if (_configurationManager.CalendarSyncEnabled)
                {
                    SynchronizeCalendars();
                    // Written only after every calendar finished. If the contact sync then fails,
                    // the new calendar time stays stored while LastContactSync keeps its old
                    // value.
                    _configurationManager.LastCalendarSync = Optional.Some(DateTime.Now);
                }

                if (_configurationManager.ContactSyncEnabled)
                {
                    SynchronizeContacts();
                    _configurationManager.LastContactSync = Optional.Some(DateTime.Now);
                }

                // Raised only when every enabled part succeeded. Its raiser clears IsSyncRunning
                // before notifying handlers.
                OnSyncFinished();
            }
            catch (Outlook2007FolderNotFoundException)
            {
                // Raises SyncFailed first and then FolderNotFound, so handlers of both events run,
                // in that order.
                OnSyncFailed(SyncFailedReason.FolderNotFound);
                OnFolderNotFound();
            }
            catch (WebException)
            {
                // Reset sync flags so the application can try
                // again without needing a restart.
                OnSyncFailed(SyncFailedReason.Unspecified);
                OnWebError();
            }
            catch (XDavException e)
            {
                // A 401 from the server is reported as rejected credentials and swallowed. Any
                // other server rejection is logged with the payload it refused and rethrown after
                // SyncFailed has cleared the running flag.
                if (e.StatusCode == (int) HttpStatusCode.Unauthorized)
                {
                    OnSyncFailed(SyncFailedReason.CredentialsRejected);
                }
                else
                {
                    Logger.Debug("SPICA did not accept the following element:\n" + e.Payload);
                    OnSyncFailed(SyncFailedReason.Unspecified);
                    throw;
                }
            }
            catch (COMException comex)
            {
                // This error code is reported as MapiBlocked and swallowed; any other is reported
                // as unspecified and rethrown.
                if (comex.ErrorCode == -2147221246)
                {
                    Logger.Error("MAPI blocked: Received corresponding COMException");
                    OnSyncFailed(SyncFailedReason.MapiBlocked);
                }
                else
                {
                    OnSyncFailed(SyncFailedReason.Unspecified);
                    throw;
                }
            }
            catch (InvalidEventException e)
            {
                // The exception carries the subject of the event Outlook refused. That subject
                // becomes the data of SyncFailedEventArgs.
                OnSyncFailed(SyncFailedReason.InvalidEvent, e.EventSubject);
            }
            catch (InvalidContactException e)
            {
                OnSyncFailed(SyncFailedReason.InvalidContact, e.ContactName);
            }
            catch (Exception)
            {
                // Every failure not matched above still clears the running flag through
                // OnSyncFailed before being rethrown, so a later sync can start.
                OnSyncFailed(SyncFailedReason.Unspecified);
                throw;
            }
            finally
            {
                Logger.Debug("Sync done");
            }
        }

        /// <summary>
        /// Takes the same lock as Synchronize so a reset cannot interleave with another thread's
        /// check-and-set.
        /// </summary>
        private void SetSyncRunningFlag(bool running)
        {
            lock (_lock)
            {
                IsSyncRunning = running;
            }
        }

        #region Events

        public event EventHandler FolderNotFound;
        public event EventHandler WebError;
        public event EventHandler SyncStarted;

        protected virtual void OnSyncStarted()
        {
            SyncStarted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SyncFinished;

        protected virtual void OnSyncFinished()
        {
            // The flag is cleared before handlers run, so a SyncFinished handler may itself start
            // a new sync without being rejected.
            SetSyncRunningFlag(false);
            SyncFinished?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<SyncFailedEventArgs> SyncFailed;

        protected virtual void OnSyncFailed(SyncFailedReason reason, object data = null)
        {
            // Same ordering as OnSyncFinished. data is null unless the failure names an event
            // subject or contact name.
            SetSyncRunningFlag(false);
            SyncFailed?.Invoke(this, new SyncFailedEventArgs(reason, data));
        }

        private void OnFolderNotFound()
        {
            if (FolderNotFound != null)
                FolderNotFound(this, new EventArgs());
        }

        private void OnWebError()
        {
            if (WebError != null)
                WebError(this, new EventArgs());
        }

        #endregion

        /// <summary>
        ///     Syncs and purges user data for configuration purposes
        /// </summary>
        private void SyncAndPurge()
        {
            // Not locked and not tied to IsSyncRunning; it only marks the span of this method.
            IsSyncAndPurging = true;
            Logger.Debug("Syncing and purging");
            // Synchronize runs first so local changes reach the server before the local data is
            // deleted. Only a sync that finished allows the purge: one that failed, was disabled
            // or met another running sync may have left local changes behind.
            var synced = false;
            // Synchronize runs on this same thread, so SyncFinished fires before Synchronize
            // returns, and the handler can be removed right after.
            EventHandler onSyncFinished = (sender, e) => synced = true;
            SyncFinished += onSyncFinished;
            Synchronize();
            SyncFinished -= onSyncFinished;
            if (synced)
            {
                PurgeLocalItems();
                // Clearing both last-sync times makes the next sync pass DateTime.MinValue as
                // lastSync, the same value the first sync gets.
                _configurationManager.LastContactSync = Optional.None<DateTime>();
                _configurationManager.LastCalendarSync = Optional.None<DateTime>();
            }

            IsSyncAndPurging = false;
        }

        /// <summary>
        ///     Purges user calendars and local contacts from local database.
        /// </summary>
        private void PurgeLocalItems()
        {
            Logger.Debug("Purging address books and calendars");
            _outlookConnector.DeleteCalendarGroup();
            _outlookConnector.DeleteAddressBook();
        }

        /// <summary>
        ///     Syncs and purges calendar and contact data on a separate thread.
        /// </summary>
        public void StartSyncAndPurge()
        {
            Logger.Debug("Starting syncing and purging in background");
            // Runs on a new foreground thread each call. Two quick calls can both reach
            // Synchronize, where the running flag turns the later one away.
            new Thread(SyncAndPurge).Start();
        }

        /// <summary>
        ///     Synchronizes calendars and contacts once without deleting sync metadata.
        /// </summary>
        // Starts sync in new thread
        // ReSharper disable once InconsistentNaming
        public void StartSync()
        {
            Logger.Debug("Starting syncing in background");
            // Returns at once. The outcome is only visible through the SyncStarted, SyncFinished
            // and SyncFailed events.
            new Thread(Synchronize).Start();
        }

        /// <summary>
        ///     Starts a time that regularly triggers calendar and contact synchronizations.
        /// </summary>
        public void EnablePeriodicSync()
        {
            Logger.Debug("Enabling periodic sync");
            // Does not run a sync now; the first one happens after one full interval has passed.
            _timer.Start();
        }

        /// <summary>
        ///     Stops the timer regularly triggering calendar and contact synchronizations.
        /// </summary>
        public void DisablePeriodicSync()
        {
            Logger.Debug("Disabling periodic sync");
            _timer.Stop();
        }

        /// <summary>
        /// Pairs each local item with the remote entry of the same Href, then adds the remote
        /// entries no local item matched as remote-only pairs. Local items without a match become
        /// local-only pairs. Every pair receives lastSync.
        /// </summary>
        private List<SyncPair<T>> MatchPairs<T>(IEnumerable<T> localEntries, List<DetailedDavEntry> remoteEntries, DateTime lastSync) where T : ISyncItem
        {
            Logger.Trace("Enter MatchPairs()");

            List<SyncPair<T>> syncPairs = new List<SyncPair<T>>();

            foreach (T outlookCalendarEntry in localEntries)
            {
                Logger.Trace("Finding href {0} in remote entries", string.Copy(outlookCalendarEntry.Href ?? ""));
                // Linear search for each local item, so matching costs local count times remote
                // count comparisons.
                DetailedDavEntry remoteCalendarEntry = remoteEntries.Find(c => c.Href == outlookCalendarEntry.Href);
                if (remoteCalendarEntry != null)
                {
                    Logger.Trace("Found href");
                    syncPairs.Add(new SyncPair<T>(outlookCalendarEntry, remoteCalendarEntry, lastSync));
                    // Removing the match mutates the caller's list. A second local item with the
                    // same Href therefore finds nothing and becomes a local-only pair, and the
                    // leftovers added below are exactly the unmatched remote entries.
                    remoteEntries.Remove(remoteCalendarEntry);
                }
                else
                {
                    Logger.Trace("Didn't found href");
                    syncPairs.Add(new SyncPair<T>(outlookCalendarEntry, lastSync));
                }
            }

            // add all remaining new remote entries
            syncPairs.AddRange(remoteEntries.Select(c => new SyncPair<T>(c, lastSync)));

            Logger.Trace("Leave MatchPairs()");

            return syncPairs;
        }

        #region Contacts

        /// <summary>
        ///     Synchronizes the contacts using the address book service.
        /// </summary>
        private void SynchronizeContacts()
        {
            var localContacts = _outlookConnector.FetchOutlookContacts();

            Logger.Debug("Fetched {0} contacts from Outlook", localContacts.Count());

            var remoteContacts = _cardDavClient.FetchContacts().ToList();

            Logger.Debug("Fetched {0} contacts from server", remoteContacts.Count);

            // lastSync is DateTime.MinValue when the connector reports a first contact sync or no
            // contact sync was ever recorded. Otherwise it is the stored LastContactSync.
            var pairs = MatchPairs(localContacts, remoteContacts, _outlookConnector.FirstContactSync || _configurationManager.LastContactSync.IsNone ? DateTime.MinValue : _configurationManager.LastContactSync.Value);

            // Pairs flagged SyncFlag.Nothing fall through the switch below without any action.
            pairs = FlagSyncPairs(pairs);

            // A pull or create that Outlook rejects throws InvalidContactException, which ends
            // this loop, so the remaining pairs wait for the next sync.
            foreach (var syncPair in pairs)
            {
                switch (syncPair.Flag)
                {
                    case SyncFlag.Pull:
                        PullContact(syncPair);
                        break;

                    case SyncFlag.Push:
                        PushContact(syncPair);
                        break;

                    case SyncFlag.LocalCreate:
                        LocalCreateContact(syncPair);
                        break;

                    case SyncFlag.RemoteCreate:
                        RemoteCreateContact(syncPair);
                        break;

                    case SyncFlag.LocalDelete:
                        LocalDeleteContact(syncPair);
                        break;

                    case SyncFlag.RemoteDelete:
                        RemoteDeleteContact(syncPair);
                        break;
                }
            }
        }
        #endregion Contacts

        /// <summary>
        ///     Clears copied header that were added by duplication of events to prevent their deletion
        /// </summary>
        /// <param name="calendars">Remote calendars</param>
        private void ClearCopiedEventsHeaders(IEnumerable<DetailedDavEntry> calendars)
        {
            // Maps each Href to the item with the earliest creation time met for it; kept across
            // passes.
            Dictionary<string, IOutlookCalendarSyncItem> seenCalendarHrefs = new Dictionary<string, IOutlookCalendarSyncItem>();
            // Fetched once. The passes below work on these same objects, so a Href cleared in one
            // pass is seen as empty in the next.
            List<IOutlookCalendarSyncItem> outlookCalendarSyncItems = getAllOutlookCalendarSyncItems(calendars).ToList();
            bool change;
            // Repeats until a pass replaces no recorded item. Example: A created at t5 and B at t3
            // share a Href. Pass one records A, then B replaces it as older (change=true). Pass
            // two clears A's Href and skips B. Pass three changes nothing and ends the loop.
            do
            {
                change = false;
                // with copied events @Href is null or empty
                foreach (IOutlookCalendarSyncItem outlookCalendarSyncItem in outlookCalendarSyncItems.Where(outlookCalendarSyncItem => !string.IsNullOrEmpty(outlookCalendarSyncItem.Href)))
                {
                    // When creation times are equal, the item met later loses its Href, because
                    // the test below uses >=.
                    if (seenCalendarHrefs.ContainsKey(outlookCalendarSyncItem.Href))
                    {
                        // The item recorded for its Href is the original and keeps it.
                        if (seenCalendarHrefs[outlookCalendarSyncItem.Href] == outlookCalendarSyncItem)
                            continue;

                        // is the case if one calendar event is duplicated
                        if (outlookCalendarSyncItem.CalEvent.CreationTime >= seenCalendarHrefs[outlookCalendarSyncItem.Href].CalEvent.CreationTime)
                        {
                            // if this even is newer than the seen one, this is the one copied
                            outlookCalendarSyncItem.RemoveHref();
                            _outlookConnector.UpdateEvent(outlookCalendarSyncItem);
                        }
                        else
                        {
                            // if the seen event is newer, the seen one is the copy and is cleared in the next pass
                            seenCalendarHrefs[outlookCalendarSyncItem.Href] = outlookCalendarSyncItem;
                            change = true;
                        }
                    }
                    else
                    {
                        // First item met for an Href; a later, older one may still replace it.
                        seenCalendarHrefs.Add(outlookCalendarSyncItem.Href, outlookCalendarSyncItem);
                    }
                }
            } while (change);
        }

        /// <summary>
        ///     Gets all calendar items from Outlook
        /// </summary>
        /// <param name="calendars">List of remote calendars</param>
        /// <returns>All calendar items in Outlook corresponding to the calendars</returns>
        private IEnumerable<IOutlookCalendarSyncItem> getAllOutlookCalendarSyncItems(IEnumerable<DetailedDavEntry> calendars)
        {
            List<IOutlookCalendarSyncItem> allOutlookCalendarSyncItems = new List<IOutlookCalendarSyncItem>();
            
            foreach (DetailedDavEntry calendar in calendars)
            {
                // Items from all given calendars share one list, so an event copied into a
                // different calendar is detected as well.
                allOutlookCalendarSyncItems.AddRange(_outlookConnector.FetchOutlookCalendarItems(calendar.DisplayName, SyncUtils.ExtractCalendarIdFromHref(calendar.Href), false));
            }

            return allOutlookCalendarSyncItems;
        }

        #region Calendar Items

        /// <summary>
        ///     Synchronizes the calendars using the calendar service.
        /// </summary>
        private void SynchronizeCalendars()
        {
            var remoteCalendars = _calDavClient.FetchCalendars().ToList();

            Logger.Debug("Fetched {0} calendars from server", remoteCalendars.Count);

            // Read-only calendars are left out of the id list, so they are passed to
            // FindAndRemoveDeletedCalendars the same way as calendars missing from the server.
            List<string> remoteCalendarsIds = remoteCalendars.Where(c=>!c.ReadOnly)
                .Select(calendar => SyncUtils.ExtractCalendarIdFromHref(calendar.Href)).ToList();
            _outlookConnector.FindAndRemoveDeletedCalendars(remoteCalendarsIds);

            // Workaround for missing privileges in the backend.
            if (_configurationManager.CalendarSyncBlackoutWorkaroundApplied.IsNone)
            {
                // Runs until the workaround flag is set. If some calendar has the All privilege,
                // the flag stays None and this check repeats on the next sync.
                var activeCals = remoteCalendars.Where(cal =>
                    cal.Privileges.Any(p => p == DavPrivileges.All)).ToList();

                if (activeCals.Count == 0)
                {
                    _configurationManager.CalendarSyncBlackoutWorkaroundApplied = Optional.Some(true);
                    // Only moves the stored time back. Example: a stored time after
                    // BlackoutResetTime becomes BlackoutResetTime, so later pairs are built with
                    // the earlier lastSync. An earlier stored time stays as it is.
                    if (_configurationManager.LastCalendarSync.IsSome &&
                        _configurationManager.LastCalendarSync.Value > BlackoutResetTime)
                        _configurationManager.LastCalendarSync = Optional.Some(BlackoutResetTime);
                }
            }

            // LINQ defers this query, so every later enumeration sorts remoteCalendars again by
            // the current DisplayName values, including names AdjustCalendarNames has just
            // changed.
            var calendars = remoteCalendars.Where(c => !c.ReadOnly).OrderBy(c => c.DisplayName);

            // Must run before the rename check and event sync, so each calendar's name is unique
            // before it is used to find the matching Outlook calendar.
            AdjustCalendarNames(calendars);

            foreach (DetailedDavEntry cal in calendars)
            {
                string name;
                // When the connector reports a changed local name through the out parameter, that
                // name is sent to the server.
                if (_outlookConnector.CalendarNameChanged(cal.DisplayName,
                    SyncUtils.ExtractCalendarIdFromHref(cal.Href), out name))
                    _calDavClient.UpdateCalendarName(cal, name);
            }

            ClearCopiedEventsHeaders(calendars);

            foreach (DetailedDavEntry calendar in calendars)
            {
                Logger.Debug("Preparing calendar \"{0}\"", calendar.DisplayName);
                var localCalendarEntries = _outlookConnector.FetchOutlookCalendarItems(calendar.DisplayName, SyncUtils.ExtractCalendarIdFromHref(calendar.Href), true);

                Logger.Debug("Fetched {0} events from Outlook", localCalendarEntries.Count);
                var remoteCalendarEntries = _calDavClient.FetchEvents(calendar).ToList();
                Logger.Debug("Fetched {0} events from server", remoteCalendarEntries.Count);
                // Same lastSync choice as for contacts, but based on the calendar flags. It is
                // computed per calendar, so all calendars in one run share the same value.
                var pairs = MatchPairs(localCalendarEntries, remoteCalendarEntries, _outlookConnector.FirstCalendarSync || _configurationManager.LastCalendarSync.IsNone? DateTime.MinValue : _configurationManager.LastCalendarSync.Value);

                pairs = FlagSyncPairs(pairs);

                foreach (var syncPair in pairs)
                {
                    switch (syncPair.Flag)
                    {
                        case SyncFlag.Pull:
                            PullEvent(syncPair);
                            break;

                        case SyncFlag.Push:
                            PushEvent(syncPair);
                            break;

                        case SyncFlag.LocalCreate:
                            LocalCreateEvent(syncPair);
                            break;

                        case SyncFlag.RemoteCreate:
                            // Only the create needs the calendar, because a new event must be
                            // added to a collection. The other actions address the event through
                            // its own remote metadata.
                            RemoteCreateEvent(syncPair, calendar);
                            break;

                        case SyncFlag.LocalDelete:
                            LocalDeleteEvent(syncPair);
                            break;

                        case SyncFlag.RemoteDelete:
                            RemoteDeleteEvent(syncPair);
                            break;
                    }
                }
            }
        }

        #region Push

        private void PushContact(SyncPair<OutlookContactSyncItem> syncPair)
        {
            // Fetches the current server vCard, builds an item from it and its Href, then combines
            // that with the Outlook contact before rendering. This way the result starts from the
            // server's card instead of a fresh one.
            string vCard = SyncUtils.XDavContactToString(new XDavContactSyncItem(new XDavContactSyncItem(new vCard(new StringReader(_cardDavClient.FetchVCard(syncPair.RemoteMetadata))), syncPair.RemoteMetadata.Href), syncPair.LocalItem).RenderVCard());

            Logger.Debug("Pushing contact:\n{0}", vCard);

            _cardDavClient.UpdateContact(syncPair.RemoteMetadata, vCard);
            // Reads back what the server stored into Outlook, so the local contact matches the
            // server's copy after the push.
            PullContact(syncPair);
        }

        private void PushEvent(SyncPair<IOutlookCalendarSyncItem> syncPair)
        {
            Logger.Trace("Enter PushEvent()");

            string vCalendar = _xDavCalendarSyncItemFactory.CreateFromOutlook(syncPair.LocalItem).CalString;

            Logger.Debug("Pushing event:\n{0}", vCalendar);

            // The returned entry's Href is written to the local item and saved, so the next
            // MatchPairs pairs it with the right remote entry.
            DavEntry etagAndHref = _calDavClient.UpdateEvent(syncPair.RemoteMetadata, vCalendar);
            // The server may choose a new href for PUT requests
            syncPair.LocalItem.Href = etagAndHref.Href;
            _outlookConnector.UpdateEvent(syncPair.LocalItem);

            Logger.Trace("Leave PushEvent()");
        }

        #endregion

        #region Pull

        private void PullContact(SyncPair<OutlookContactSyncItem> syncPair)
        {
            string vCard = _cardDavClient.FetchVCard(syncPair.RemoteMetadata);
            vCard contactCard = new vCard(new StringReader(vCard));

            Logger.Debug("Pulling contact:\n{0}", vCard);

            try
            {
                // The parsed card and its Href replace the data of the existing Outlook contact in
                // place.
                _outlookConnector.UpdateOutlookContact(syncPair.LocalItem, new XDavContactSyncItem(contactCard, syncPair.RemoteMetadata.Href));
            }
            catch (UpdateContactException e)
            {
                // Wrapping stops the whole sync with SyncFailedReason.InvalidContact and the
                // server's display name, rather than a general failure.
                throw new InvalidContactException(syncPair.RemoteMetadata.DisplayName, e);
            }
        }

        private void PullEvent(SyncPair<IOutlookCalendarSyncItem> syncPair)
        {
            Logger.Trace("Enter PullEvent()");

            string vCalendar = _calDavClient.FetchEvent(syncPair.RemoteMetadata);

            Logger.Debug("Pulling event:\n{0}", vCalendar);
            try
            {
                _outlookConnector.UpdateEvent(syncPair.LocalItem, _xDavCalendarSyncItemFactory.CreateFromCalDav(vCalendar, syncPair.RemoteMetadata.Href));

            }
            catch (ImportCalendarFileException e)
            {
                // Names the event by its remote display name, because the local copy could not be
                // updated from the server data.
                throw new InvalidEventException(syncPair.RemoteMetadata.DisplayName, e);
            }
            Logger.Trace("Leave PullEvent()");
        }

        #endregion

        #region Local Create

        private void LocalCreateContact(SyncPair<OutlookContactSyncItem> syncPair)
        {
            string vCard = _cardDavClient.FetchVCard(syncPair.RemoteMetadata);
            vCard contactCard = new vCard(new StringReader(vCard));

            Logger.Debug("Creating contact in Outlook:\n{0}", vCard);

            try
            {
            // The new Outlook contact takes the server Href, so the next sync pairs it with this
            // remote entry instead of treating it as new.
            _outlookConnector.CreateContact(new XDavContactSyncItem(contactCard, syncPair.RemoteMetadata.Href));

            }
            catch (UpdateContactException e)
            {
                throw new InvalidContactException(syncPair.RemoteMetadata.DisplayName, e);
            }
        }

        private void LocalCreateEvent(SyncPair<IOutlookCalendarSyncItem> syncPair)
        {
            Logger.Trace("Enter LocalCreateEvent()");

            string vCalendar = _calDavClient.FetchEvent(syncPair.RemoteMetadata);

            Logger.Debug("Creating event:\n{0}", vCalendar);

            try
            {
                // The server Href goes with the created event, so the next sync pairs it instead
                // of flagging it RemoteCreate.
                _outlookConnector.CreateEvent(_xDavCalendarSyncItemFactory.CreateFromCalDav(vCalendar, syncPair.RemoteMetadata.Href));
            }
            catch (ImportCalendarFileException e)
            {
                throw new InvalidEventException(syncPair.RemoteMetadata.DisplayName, e);
            }

            Logger.Trace("Leave LocalCreateEvent()");
        }

        #endregion

        #region Remote Delete

        private void RemoteDeleteContact(SyncPair<OutlookContactSyncItem> syncPair)
        {
            // The ?? keeps a missing name from becoming a null argument to string.Copy, which
            // throws on null.
            string name = string.Copy(syncPair.RemoteMetadata.DisplayName ?? "");
            Logger.Debug("Deleting contact from server: {0}", name);

            // Only the server copy is removed. This pair has no local item, so nothing changes in
            // Outlook.
            _cardDavClient.DeleteContact(syncPair.RemoteMetadata);
        }

        private void RemoteDeleteEvent(SyncPair<IOutlookCalendarSyncItem> syncPair)
        {
            Logger.Trace("Enter RemoteDeleteEvent()");

            string name = string.Copy(syncPair.RemoteMetadata.DisplayName ?? "");

            Logger.Debug("Deleting event from server: {0}", name);

            _calDavClient.DeleteEvent(syncPair.RemoteMetadata);

            Logger.Trace("Leave RemoteDeleteEvent()");
        }

        #endregion

        #region Local Delete

        private void LocalDeleteContact(SyncPair<OutlookContactSyncItem> syncPair)
        {
            // Logged by the local formatted name, because this pair's remote entry no longer
            // exists.
            string name = string.Copy(syncPair.LocalItem.FormattedName ?? "");
            Logger.Debug("Deleting contact from Outlook: {0}", name);

            _outlookConnector.DeleteContact(syncPair.LocalItem);
        }

        private void LocalDeleteEvent(SyncPair<IOutlookCalendarSyncItem> syncPair)
        {
            Logger.Trace("Enter LocalDeleteEvent()");

            string name = string.Copy(syncPair.LocalItem.CalEvent.Subject ?? "");

            Logger.Debug("Deleting event from Outlook: {0}", name);

            _outlookConnector.DeleteEvent(syncPair.LocalItem);

            Logger.Trace("Leave LocalDeleteEvent()");
        }

        #endregion

        #region Remote Create

        private void RemoteCreateContact(SyncPair<OutlookContactSyncItem> syncPair)
        {
            // Built from the Outlook contact alone, because this pair has no server card to start
            // from.
            string vCard = SyncUtils.XDavContactToString(new XDavContactSyncItem(syncPair.LocalItem).RenderVCard());

            Logger.Debug("Creating contact on server:\n{0}", vCard);

            DavEntry etagAndHref = _cardDavClient.AddContact(vCard);
            // The Href chosen by the server is saved back into Outlook. Without it the next sync
            // would see a local item with no Href and create it on the server again.
            syncPair.LocalItem.Href = etagAndHref.Href;
            _outlookConnector.UpdateOutlookContact(syncPair.LocalItem);
        }

        private void RemoteCreateEvent(SyncPair<IOutlookCalendarSyncItem> syncPair, DavEntry calendar)
        {
            Logger.Trace("Enter RemoteCreateEvent()");

            string vCalendar = _xDavCalendarSyncItemFactory.CreateFromOutlook(syncPair.LocalItem).CalString;

            Logger.Debug("Creating event on server:\n{0}", vCalendar);

            DavEntry etagAndHref = _calDavClient.AddEvent(calendar, vCalendar);
            // Same write-back as for contacts, so the next sync matches the event by its new Href.
            syncPair.LocalItem.Href = etagAndHref.Href;
            _outlookConnector.UpdateEvent(syncPair.LocalItem);

            Logger.Trace("Leave RemoteCreateEvent()");
        }

        #endregion

        #endregion

        /// <summary>
        /// Creates sync pairs for each item and decides for each pair what sync task should be done.
        /// </summary>
        /// <param name="matchedPairs">List of matched pairs of sync items</param>
        /// <returns>List of sync pairs for each item</returns>
        private List<SyncPair<T>> FlagSyncPairs<T>(IEnumerable<SyncPair<T>> matchedPairs) where T : ISyncItem
        {
            // The conditions are tested in order and the first one that holds decides the flag, so
            // later tests only see pairs the earlier ones let through.
            Logger.Trace("Enter FlagSyncPairs()");

            List<SyncPair<T>> syncPairs = new List<SyncPair<T>>();

            foreach (SyncPair<T> pair in matchedPairs)
            {
                // A server item that changed since lastSync and has no Outlook counterpart is
                // created in Outlook.
                if (pair.RemoteExists() && pair.RemoteHasBeenChanged() && !pair.LocalExists())
                {
                    pair.Flag = SyncFlag.LocalCreate;
                }
                else if (pair.LocalExists() && !pair.LocalHasHref())
                {
                    // A local item without an Href was never uploaded, so it is created on the
                    // server whatever the remote side holds.
                    pair.Flag = SyncFlag.RemoteCreate;
                }
                else if (!pair.RemoteExists() && pair.LocalHasHref())
                {
                    // A local item with an Href but no server counterpart was removed on the
                    // server and is deleted locally.
                    pair.Flag = SyncFlag.LocalDelete;
                }
                else if (!pair.RemoteHasBeenChanged() && !pair.LocalExists())
                {
                    // A server item that has not changed since lastSync and has no local
                    // counterpart is taken as deleted locally, so it is deleted on the server.
                    pair.Flag = SyncFlag.RemoteDelete;
                }
                else if (!pair.RemoteHasBeenChanged() && !pair.LocalHasBeenChanged())
                {
                    pair.Flag = SyncFlag.Nothing;
                }
                else if (!pair.RemoteHasBeenChanged() && pair.LocalHasBeenChanged())
                {
                    // Only the local side changed, so the local item overwrites the server copy.
                    pair.Flag = SyncFlag.Push;
                }
                else if (pair.RemoteHasBeenChanged() && pair.LocalExists())
                {
                    // Also reached when both sides changed: the Push test needs the remote side
                    // unchanged, so a pair changed on both sides lands here and the server version
                    // wins.
                    pair.Flag = SyncFlag.Pull;
                }
                else
                {
                    // Throwing stops the flagging, so no action is taken for any pair in the list.
                    throw new ArgumentException("Contact pair does not match any sync rules.");
                }

                syncPairs.Add(pair);
            }

            Logger.Trace("Leave FlagSyncPairs()");

            return syncPairs;
        }

        private void AdjustCalendarNames(IOrderedEnumerable<DetailedDavEntry> calendars)
        {
            // Sorts by Href, dropping the DisplayName order. The outer loop buffers this order
            // when it starts, so for each shared name the calendar with the highest Href comes
            // first and keeps the plain name.
            var ascCalendars = calendars.OrderByDescending(c=> c.Href);

            foreach (var calendar in ascCalendars)
            {
                // Starts at 1, so the first renamed duplicate is numbered 2 when no other calendar
                // already carries a number.
                int count = 1;
                // StartsWith also matches longer names such as numbered copies. Those without a
                // trailing (n) are skipped below.
                var otherCals = ascCalendars.Where(c => c.Href != calendar.Href && c.DisplayName.StartsWith(calendar.DisplayName));
                foreach (var otherCal in otherCals)
                {
                    var match = Regex.Match(otherCal.DisplayName, @"\(\d+\)$");
                    if (!match.Success) continue; // cal is fine as it has no ending (n)
                    // Example: "Work(7)" matches "(7)", and its digits parse to 7, so count
                    // becomes 7 and the next duplicate of "Work" is named "Work(8)".
                    if (!int.TryParse(Regex.Match(match.Value, @"\d+").Value, out int i)) continue; // cal has a non-int (n) at the end
                    if (i > count) count = i; // highest number wins
                }

                // Only calendars whose name equals the current one are renamed. It is evaluated
                // lazily while names change, so each duplicate is checked against its name at that
                // moment.
                var conflictCalendars = otherCals.Where(c => c.DisplayName == calendar.DisplayName);
                foreach (var conflictingCal in conflictCalendars)
                {
                    count++;
                    // Appends the number with no space. Example: three calendars named "Work" give
                    // "Work", "Work(2)" and "Work(3)", the plain name staying on the one with the
                    // highest Href.
                    conflictingCal.DisplayName = string.Format("{0}({1})", conflictingCal.DisplayName, count);
                    // The new name is sent to the server at once and also changed on the shared
                    // object, so later steps of this sync use it.
                    _calDavClient.UpdateCalendarName(conflictingCal, conflictingCal.DisplayName);
                }
            }
        }

        #endregion
    }
}
