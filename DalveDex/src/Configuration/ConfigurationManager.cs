/*
 * Serves the sync settings to the rest of the program through one cached Configuration. Every
 * getter goes through GetConfiguration. On first use it loads from the store, or, if nothing was
 * stored, builds defaults and writes them at once. A change builds a new Configuration with a With
 * method and passes it to StoreConfiguration, which updates the cache and then the store. The
 * Enable and Disable methods raise ConfigurationChanged only when the flag actually flips. The
 * timestamp setters, the workaround setter and ClearFirstStart write without raising it. The class
 * also checks for, and creates, an Outlook email account for the logged-in user.
 */
using System;
using NLog;
using ZenleRo.Base;
using ZenleRo.Functional;
using DalveDex.Credential;
using DalveDex.Outlook;
using DalveDex.Tracking;

namespace DalveDex.Configuration
{
    public class ConfigurationManager : IConfigurationManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used only by DefaultConfiguration, when the store has no configuration.
        /// </summary>
        private const int DefaultSyncInterval = 15;
        private readonly IConfigurationStore _configurationStore;
        private readonly ILoginManager _loginManager;
        private readonly IClientIdFactory _clientIdFactory;
        private readonly IEmailAccountManager _emailAccountManager;
        private readonly IOutlookConnector _outlookConnector;
        /// <summary>
        /// Starts as None and is filled by the first GetConfiguration call. After that, only
        /// StoreConfiguration replaces it, so this instance doesn't see changes made to the file by
        /// anything else.
        /// </summary>
        private Optional<Configuration> _cachedConfiguration = Optional.None<Configuration>();

        public ConfigurationManager(IConfigurationStore configurationStore, ILoginManager loginManager, IClientIdFactory clientIdFactory,
                                    IEmailAccountManager emailAccountManager, IOutlookConnector outlookConnector)
        {
            _outlookConnector = outlookConnector.NotNull("outlookConnector");
            _emailAccountManager = emailAccountManager.NotNull("emailAccountManager");
            _clientIdFactory = clientIdFactory.NotNull("clientIdFactory");
            _loginManager = loginManager.NotNull("loginManager");
            _configurationStore = configurationStore.NotNull("configurationStore");
        }

        public bool IsEmailAccountInstalled()
        {
            // Lowers both the current user's name and each Outlook account's Username, so a
            // difference in letter case still counts as installed.
            var emailAddress = _loginManager.GetCurrentUser().Username;
            return _outlookConnector.ListEmailAccounts().Exists(e => e.Username.ToLower() == emailAddress.ToLower());
        }

        public void CreateEmailAccount()
        {
            Logger.Debug("Creating email account");
            // This check comes before GetCurrentUser is read. Without a login the call throws
            // InvalidOperationException and CreateAccount is never reached.
            if(!_loginManager.IsLoggedIn())
            {
                Logger.Warn("No user is logged in");
                throw new InvalidOperationException("No user is logged in");
            }
            _emailAccountManager.CreateAccount(_loginManager.GetCurrentUser().Username);
        }

        public bool ContactSyncEnabled
        {
            get
            {
                return GetConfiguration().SynchronizeContacts;
            }
        }

        public string ClientId
        {
            get
            {
                return GetConfiguration().ClientId;
            }
        }

        public bool CalendarSyncEnabled
        {
            get
            {
                return GetConfiguration().SynchronizeCalendar;
            }
        }

        public bool FirstStart
        {
            get
            {
                return GetConfiguration().FirstStart;
            }
        }

        public int SyncInterval
        {
            get
            {
                return GetConfiguration().SyncInterval;
            }
        }

        public Optional<DateTime> LastCalendarSync
        {
            get
            {
                return GetConfiguration().LastCalendarSync;
            }
            // Writes to the store at once but, unlike the Enable and Disable methods, doesn't
            // raise ConfigurationChanged.
            set
            {
                StoreConfiguration(GetConfiguration().WithLastCalendarSync(value));
            }
        }

        public Optional<DateTime> LastContactSync
        {
            get
            {
                return GetConfiguration().LastContactSync;
            }
            set
            {
                StoreConfiguration(GetConfiguration().WithLastContactSync(value));
            }
        }

        public Optional<bool> CalendarSyncBlackoutWorkaroundApplied
        {
            get
            {
                return GetConfiguration().CalendarSyncBlackoutWorkaroundApplied;
            }
            set
            {
                StoreConfiguration(GetConfiguration().WithCalendarSyncBlackoutWorkaroundApplied(value));
            }
        }

        public void EnableCalendarSync()
        {
            var configuration = GetConfiguration();
            // Does nothing if calendar sync is already on: nothing is written and no event fires,
            // so repeated calls don't notify listeners again.
            if(!configuration.SynchronizeCalendar)
            {
                // The store happens before the event, so a handler that reads the properties gets
                // the new value from the cache.
                StoreConfiguration(configuration.WithSynchronizeCalendar(true));
                OnConfigurationChanged();
            }
        }

        public void DisableCalendarSync()
        {
            var configuration = GetConfiguration();
            if(configuration.SynchronizeCalendar)
            {
                StoreConfiguration(configuration.WithSynchronizeCalendar(false));
                OnConfigurationChanged();
            }
        }

        public void EnableContactSync()
        {
            var configuration = GetConfiguration();
            if(!configuration.SynchronizeContacts)
            {
                StoreConfiguration(configuration.WithSynchronizeContacts(true));
                OnConfigurationChanged();
            }
        }

        public void DisableContactSync()
        {
            var configuration = GetConfiguration();
            if(configuration.SynchronizeContacts)
            {
                StoreConfiguration(configuration.WithSynchronizeContacts(false));
                OnConfigurationChanged();
            }
        }

        public void ClearFirstStart()
        {
            var configuration = GetConfiguration();
            // Writes only while the flag is still true. Unlike the sync toggles, it doesn't raise
            // ConfigurationChanged.
            if(configuration.FirstStart)
            {
                Logger.Debug("Clearing first start flag");
                StoreConfiguration(configuration.WithFirstStart(false));
            }
        }

        public event EventHandler ConfigurationChanged;

        protected virtual void OnConfigurationChanged()
        {
            // Copying the delegate into a local before the null check means a handler removed on
            // another thread between the check and the call can't cause a call on null.
            var handler = ConfigurationChanged;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The cache is set before the write. If Store throws, this instance keeps serving the new
        /// values while the file still holds the old ones.
        /// </summary>
        private void StoreConfiguration(Configuration configuration)
        {
            _cachedConfiguration = Optional.Some(configuration);
            _configurationStore.Store(configuration);
        }

        /// <summary>
        /// On a cache miss, a Some from the store is cached as it is. None leads to defaults, which
        /// are written to disk right away, so the ClientId made by the factory is loaded again on
        /// later starts instead of being regenerated.
        /// </summary>
        private Configuration GetConfiguration()
        {
            if(_cachedConfiguration.IsNone)
            {
                Logger.Trace("Cache miss, loading configuration");
                var loadedConfiguration = _configurationStore.Load();
                if(loadedConfiguration.IsSome)
                {
                    Logger.Debug("Configuration found");
                    _cachedConfiguration = loadedConfiguration;
                }
                else
                {
                    Logger.Debug("No configuration found, creating one with default values");
                    var defaultConfiguration = DefaultConfiguration();
                    StoreConfiguration(defaultConfiguration);
                    _cachedConfiguration = Optional.Some(defaultConfiguration);
                }
            }
            // Both branches above leave the cache as Some, so reading Value here doesn't meet
            // None.
            return _cachedConfiguration.Value;
        }

        private Configuration DefaultConfiguration()
        {
            // Defaults are contacts off, calendar off, FirstStart true, a new ClientId, an
            // interval of 15, and None for both timestamps and the workaround flag. The first
            // argument is contacts.
            return new Configuration(false, false, true, _clientIdFactory.Create(), DefaultSyncInterval, Optional.None<DateTime>(), Optional.None<DateTime>(), Optional.None<bool>());
        }
    }
}
