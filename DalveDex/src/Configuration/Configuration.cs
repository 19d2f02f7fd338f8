/*
 * Holds one immutable snapshot of the sync settings: the contact and calendar flags, the
 * first-start flag, the client id, the interval, and three optional values. Every field is
 * readonly. The With methods change one value by reading all current values through the getters
 * and passing them, with one replaced, to the constructor, which returns a new instance and leaves
 * this one as it was. Because they go through the constructor, the NotNull checks run again on
 * each copy. SyncInterval and ClientId have no With method, so only a new constructor call can
 * change them.
 */
using System;
using ZenleRo.Base;
using ZenleRo.Functional;

namespace DalveDex.Configuration
{
    public class Configuration
    {
        private readonly bool _synchronizeContacts;
        private readonly bool _synchronizeCalendar;
        private readonly bool _firstStart;
        private readonly string _clientId;
        /// <summary>
        /// Not range-checked here. ConfigurationManager's defaults put 15 in this field.
        /// </summary>
        private readonly int _syncInterval;
        /// <summary>
        /// None means no calendar sync has been recorded. ConfigurationStore then leaves the
        /// element out of the file, and Load turns the missing element back into None.
        /// </summary>
        private readonly Optional<DateTime> _lastCalendarSync;
        private readonly Optional<DateTime> _lastContactSync;
        /// <summary>
        /// Has three states: None, Some(true) and Some(false). Consumers must tell None apart from
        /// false.
        /// </summary>
        private readonly Optional<bool> _calendarSyncBlackoutWorkaroundApplied;

        /// <summary>
        /// Note the argument order: contacts comes before calendar. NotNull is applied to clientId
        /// and both last-sync values, but not to calendarSyncBlackoutWorkaroundApplied.
        /// </summary>
        public Configuration(bool synchronizeContacts, bool synchronizeCalendar, bool firstStart, string clientId, int syncInterval,
                             Optional<DateTime> lastCalendarSync, Optional<DateTime> lastContactSync, Optional<bool> calendarSyncBlackoutWorkaroundApplied)
        {
            _synchronizeContacts = synchronizeContacts;
            _synchronizeCalendar = synchronizeCalendar;
            _firstStart = firstStart;
            _syncInterval = syncInterval;
            _lastCalendarSync = lastCalendarSync.NotNull("lastCalendarSync");
            _lastContactSync = lastContactSync.NotNull("lastContactSync");
            _clientId = clientId.NotNull("clientId");
            _calendarSyncBlackoutWorkaroundApplied = calendarSyncBlackoutWorkaroundApplied;
        }

        public int SyncInterval
        {
            get { return _syncInterval; }
        }

        public bool SynchronizeContacts
        {
            get { return _synchronizeContacts; }
        }

        public bool SynchronizeCalendar
        {
            get { return _synchronizeCalendar; }
        }

        public bool FirstStart
        {
            get { return _firstStart; }
        }

        public string ClientId
        {
            get { return _clientId; }
        }

        public Optional<DateTime> LastCalendarSync
        {
            get { return _lastCalendarSync; }
        }

        public Optional<DateTime> LastContactSync
        {
            get { return _lastContactSync; }
        }

        /// <summary>
        /// Reads the field calendarSyncBlackoutWorkaroundApplied. It is None when the value has
        /// never been written.
        /// </summary>
        public Optional<bool> CalendarSyncBlackoutWorkaroundApplied
        {
            get { return _calendarSyncBlackoutWorkaroundApplied; }
        }

        /// <summary>
        /// The constructor takes contacts before calendar, so the new calendar value goes into the
        /// second argument and SynchronizeContacts goes into the first.
        /// </summary>
        public Configuration WithSynchronizeCalendar(bool value)
        {
            return new Configuration(SynchronizeContacts, value, FirstStart, ClientId, SyncInterval, LastCalendarSync, LastContactSync, CalendarSyncBlackoutWorkaroundApplied);
        }

        public Configuration WithSynchronizeContacts(bool value)
        {
            return new Configuration(value, SynchronizeCalendar, FirstStart, ClientId, SyncInterval, LastCalendarSync, LastContactSync, CalendarSyncBlackoutWorkaroundApplied);
        }

        public Configuration WithFirstStart(bool value)
        {
            return new Configuration(SynchronizeContacts, SynchronizeCalendar, value, ClientId, SyncInterval, LastCalendarSync, LastContactSync, CalendarSyncBlackoutWorkaroundApplied);
        }

        /// <summary>
        /// Passing None clears the recorded timestamp. The constructor's NotNull check still runs
        /// on the value.
        /// </summary>
        public Configuration WithLastCalendarSync(Optional<DateTime> value)
        {
            return new Configuration(SynchronizeContacts, SynchronizeCalendar, FirstStart, ClientId, SyncInterval, value, LastContactSync, CalendarSyncBlackoutWorkaroundApplied);
        }

        public Configuration WithLastContactSync(Optional<DateTime> value)
        {
            return new Configuration(SynchronizeContacts, SynchronizeCalendar, FirstStart, ClientId, SyncInterval, LastCalendarSync, value, CalendarSyncBlackoutWorkaroundApplied);
        }

        /// <summary>
        /// Passing None makes the next ConfigurationStore.Store leave the element out, so a later
        /// Load reads the value back as None.
        /// </summary>
        public Configuration WithCalendarSyncBlackoutWorkaroundApplied(Optional<bool> value)
        {
            return new Configuration(SynchronizeContacts, SynchronizeCalendar, FirstStart, ClientId, SyncInterval, LastCalendarSync, LastContactSync, value);
        }
    }
}
