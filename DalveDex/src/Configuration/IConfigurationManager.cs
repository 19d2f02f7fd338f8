/*
 * Contract for the application's settings: the contact and calendar sync switches, the sync
 * interval, the client id, the first-start flag, the last sync times and the mail account setup.
 * Listeners can subscribe to ConfigurationChanged.
 */
using System;
using ZenleRo.Functional;

namespace DalveDex.Configuration
{
    public interface IConfigurationManager
    {
        bool IsEmailAccountInstalled();
        void CreateEmailAccount();

        bool ContactSyncEnabled { get; }
        bool CalendarSyncEnabled { get; }
        bool FirstStart { get; }
        int SyncInterval { get; }
        string ClientId { get; }

        /// <summary>
        /// These are Optional, so "no time recorded" is a separate value from any date.
        /// </summary>
        Optional<DateTime> LastCalendarSync { get; set; }
        Optional<DateTime> LastContactSync { get; set; }

        Optional<bool> CalendarSyncBlackoutWorkaroundApplied { get; set; }

        void EnableCalendarSync();
        void DisableCalendarSync();
        void EnableContactSync();
        void DisableContactSync();
        void ClearFirstStart();

        event EventHandler ConfigurationChanged;
    }
}
