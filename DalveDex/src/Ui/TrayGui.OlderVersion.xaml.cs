/*
 * Runs a tray-resident WPF application that keeps Outlook calendars and contacts in step with a
 * CalDAV/CardDAV server. The constructor wires the services, login events and windows, then quits
 * early through `_shutsDown` if another instance holds the mutex, Outlook is missing or no MAPI
 * profile exists. OnStartup shows the tray icon and builds the sync engine if a user is already
 * logged in. It then shows the settings or login window unless the hidden argument was passed.
 * Later, login, logout, sync and lightbox events switch the tray icon image and refresh the
 * context menu's enabled states through the Dispatcher, since many of these events can arrive off
 * the UI thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using ValtaNex;
using ZenleRo.Network.Http;
using ZenleRo.Functional;
using DalveDex.Configuration;
using DalveDex.Credential;
using DalveDex.Lightbox;
using DalveDex.Outlook;
using DalveDex.Sync;
using DalveDex.Sync.Converter;
using DalveDex.Sync.Engine;
using DalveDex.Tracking;
using DalveDex.Ui.Tray;
using DalveDex.Update;
using DalveDex.Webservice;
using Application = System.Windows.Application;
namespace DalveDex.Ui
{
    public partial class TrayGui
    {
        /// <summary>
        /// When this argument is on the command line, startup shows no window and leaves only the
        /// tray icon visible.
        /// </summary>
        private const string HiddenCommandLineArgument = "-hidden";
        /// <summary>
        /// Name of the Windows mutex used to detect a second running copy; only processes that open
        /// this exact name see each other.
        /// </summary>
        private const string MutexName = @"DalveDex-7B1396E1-6EB7-4314-BB36-F1D5257341EA";

        /// <summary>
        /// Null until OnStartup loads it from the "TrayIcon" resource, so handlers that can fire
        /// earlier must check it first.
        /// </summary>
        private TaskbarIcon _trayIcon;
        /// <summary>
        /// Wraps `_trayIcon`, so it is created only after the icon exists; sync start and stop
        /// events drive it.
        /// </summary>
        private IProgressIndicator _trayProgressIndicator;

        private readonly SettingsWindow _settingsWindow;
        private readonly LoginWindow _loginWindow;
        private readonly LoginManager _loginManager;
        private readonly IConfigurationManager _configurationManager;
        /// <summary>
        /// Stays null until a user is logged in and BuildSyncEngine runs; each call replaces it
        /// with a new engine.
        /// </summary>
        private ISyncEngine _syncEngine;

        private readonly AutoUpdater _autoUpdater;
        private readonly IOutlookConnector _outlookConnector;

        /// <summary>
        /// Created by CheckForRunningInstance during construction and disposed in OnExit.
        /// </summary>
        private Mutex _singleInstanceMutex;
        /// <summary>
        /// Set by the constructor when it has already requested shutdown, so OnStartup skips all of
        /// its setup.
        /// </summary>
        private bool _shutsDown;

        /// <summary>
        /// A single HTTP client shared by the Spica connector, the updater and every CalDAV/CardDAV
        /// client built later.
        /// </summary>
        private readonly DefaultHttpClient _httpClient;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read from the assembly; used in log lines, in the user agent strings and by the updater
        /// to compare versions.
        /// </summary>
        private readonly Version _softwareVersion;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call comes first; when the constructor has already decided to quit, nothing
            // after the `_shutsDown` check runs.
            base.OnStartup(e);

            if (_shutsDown)
                return;

            Logger.Trace("Entering OnStartup()");

            // The app lives in the tray, so closing the login or settings window must not end it;
            // only an explicit Shutdown() does.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Logger.Trace("Checking for first start");

            // OnFirstStart runs before ClearFirstStart, so if the cleanup throws, the flag stays
            // set and the cleanup is tried again on the next start.
            if (_configurationManager.FirstStart)
            {
                
                OnFirstStart();
                _configurationManager.ClearFirstStart();
            }
            else
            {
                Logger.Trace("This is not the first start");
            }


            Logger.Trace("Showing tray icon");

            // The icon is defined as an application resource; making it visible here is what puts
            // it in the notification area.
            _trayIcon = (TaskbarIcon)FindResource("TrayIcon");
            _trayIcon.Visibility = Visibility.Visible;

            Logger.Trace("Tray icon is now visible");

            Logger.Trace("Creating progress indicator");
            _trayProgressIndicator = new TrayIconProgressIndicator(_trayIcon);

            Logger.Trace("Checking if user is logged in...");

            // The sync engine exists only for a logged-in user; otherwise it is built later by the
            // OnLogin handler.
            if (_loginManager.IsLoggedIn())
            {
                Logger.Trace("User is logged in, building sync engine");

                BuildSyncEngine();
            }
            else
            {
                Logger.Trace("User is not logged in");
            }

            // Queued rather than called directly, so the menu is refreshed only after startup has
            // finished and the resources are in place.
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));

            _autoUpdater.Start();

            // Without the hidden argument, the user sees the settings window if already logged in
            // and the login window otherwise.
            if (!Environment.GetCommandLineArgs().Contains(HiddenCommandLineArgument))
            {
                if (_loginManager.IsLoggedIn())
                {
                    Logger.Trace("Showing settings window");

                    _settingsWindow.Show();
                }
                else
                {
                    Logger.Trace("Showing login window");

                    _loginWindow.Show();
                }
            }
        }

        
            
        
        
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Releases the single-instance mutex taken during construction, as the process ends.
            _singleInstanceMutex.Dispose();

            Logger.Info("DalveDex exiting");
        }

        /// <summary>
        /// Returns true when the named mutex already existed, meaning another instance holds it.
        /// The mutex is stored in the field in both cases, and requesting initial ownership makes
        /// this process the owner only when it created the mutex.
        /// </summary>
        private bool CheckForRunningInstance()
        {
            bool createdNew;

            _singleInstanceMutex = new Mutex(true, MutexName, out createdNew);

            if (!createdNew)
                return true;

            return false;
        }

        public TrayGui()
        {
            // Registered first, so a failure anywhere in the rest of the constructor is logged and
            // shown to the user.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            
            _softwareVersion = GetType().Assembly.GetName().Version;

            Logger.Info("DalveDex {0} starting", _softwareVersion);

            
            
            var outlookManager = new OutlookManager();

            // Per-user roaming application data folder; CreateDirectory does nothing if it already
            // exists. Credentials, configuration and Outlook connector data are kept here.
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                                            "Brirenix", 
                                            "DalveDex");
            Directory.CreateDirectory(folderPath);

            Logger.Debug("Application data directory: {0}", folderPath);

            _httpClient = new DefaultHttpClient();

            var userAgent = Optional.Some<string>("DalveDex Outlook ({{VERSION}})".Replace("{{VERSION}}", _softwareVersion.ToString()));

            // The `{{USERNAME}}` placeholder is passed in unresolved; BuildSyncEngine substitutes
            // it itself when it builds its own calendar URI.
            ISpicaConnector spicaConnector = new SpicaConnector(_httpClient, "https://dav.mailhost.example/spica-xdav/principals/{{USERNAME}}/calendars/", userAgent);

            var emailAccountManager = new OutlookEmailAccountManager("imap.mailhost.example", "smtp.mailhost.example", outlookManager);

            var credentialsStore = new CredentialsStore(folderPath);
            var configurationStore = new ConfigurationStore(folderPath);

            _outlookConnector = new OutlookConnector(folderPath, "DalveDex");

            _loginManager = new LoginManager(credentialsStore, spicaConnector);
            _configurationManager = new ConfigurationManager(configurationStore, _loginManager, new AteClientIdFactory(), emailAccountManager, _outlookConnector);
            // Any configuration change re-evaluates which tray menu items are enabled, for example
            // after sync is switched on or off in settings.
            _configurationManager.ConfigurationChanged += _configurationManager_ConfigurationChanged;

            // The updater calls OnNewVersionAvailable to ask the user, and OnUpdateStarted once
            // installation begins, which shuts this app down.
            _autoUpdater = new AutoUpdater(new Updater(_httpClient, new Uri("https://www.mailhost.example/service/redir/emailcenter_sync_client_update_xdav.htm"), _softwareVersion), OnNewVersionAvailable, OnUpdateStarted);

            // Login builds the sync engine, the pre-logout event purges synced data, and the
            // logged-out event resets the icon and disables sync.
            _loginManager.OnLogin += _loginManager_OnLogin;
            _loginManager.BeforeLogout += LoginManagerBeforeLogout;
            _loginManager.UserLoggedOut += _loginManager_UserLoggedOut;

            // Both windows are created before the instance and Outlook checks below, because those
            // checks report their errors through `_loginWindow`'s lightbox.
            _settingsWindow = new SettingsWindow(_configurationManager) { SoftwareVersion = _softwareVersion, LoginManager = _loginManager };
            // Lightbox events from either window switch the tray icon; they can fire here in the
            // constructor, while `_trayIcon` is still null.
            _settingsWindow.LightboxOpened += _LightboxOpened;
            _settingsWindow.LightboxClosed += _LightboxClosed;

            _loginWindow = new LoginWindow
            {
                LoginManager = _loginManager,
                SettingsWindow = _settingsWindow,
                SoftwareVersion = _softwareVersion,
                EmailSuffix = "@mailhost.example"
            };

            _loginWindow.LightboxOpened += _LightboxOpened;
            _loginWindow.LightboxClosed += _LightboxClosed;

            Logger.Trace("Checking for another running instance...");

            // On each of the three failure paths below, `_shutsDown` is set before Shutdown() so
            // that OnStartup, which still runs, returns at once.
            if (CheckForRunningInstance())
            {
                Logger.Debug("There is already an instance running, shutting down.");
                _shutsDown = true;
                _loginWindow.ShowLightbox("DalveDex läuft bereits.", "Fehler", LightBoxDialogStyle.Error, "OK");
                Application.Current.Shutdown();
                return;
            }
            else
            {
                Logger.Trace("No running instance found");
            }

            Logger.Trace("Checking if Outlook is installed...");

            if (!outlookManager.OutlookInstalled)
            {
                Logger.Error("No Outlook found, exiting");

                _shutsDown = true;

                _loginWindow.ShowLightbox("Es wurde kein installiertes Outlook gefunden. Bitte installieren Sie Outlook und starten Sie DalveDex erneut.", "DalveDex", LightBoxDialogStyle.Error, "OK");
                Application.Current.Shutdown();
                return;
            }
            else
            {
                Logger.Trace("Outlook is installed");
            }

            Logger.Debug("Logon to Outlook...");

            // Outlook must be logged on before any sync engine can use the connector; a missing
            // MAPI profile is the one failure handled here.
            try
            {
                _outlookConnector.Logon();
                Logger.Debug("Successfully logged on to Outlook");
            }
            catch (NoMapiProfilesException)
            {
                Logger.Error("No MAPI profiles found, exiting");

                _shutsDown = true;

                _loginWindow.ShowLightbox("Es wurden keine Profile in Outlook gefunden. Bitte starten Sie Outlook, erstellen Sie ein Profil und starten Sie DalveDex erneut.", "DalveDex", LightBoxDialogStyle.Error, "OK");
                // No return is needed here, as this is the end of the constructor.
                Application.Current.Shutdown();
            }
        }
        void _configurationManager_ConfigurationChanged(object sender, EventArgs e)
        {
            UpdateMenuItems();
        }

        private void _LightboxClosed(object sender, EventArgs e)
        {
            // Lightboxes shown from the constructor close before the tray icon exists, so there is
            // nothing to reset then.
            if (_trayIcon == null)
                return;

            // Returns the icon from its info or warning state to normal or logged-off, then
            // refreshes the menu.
            ResetTrayIcon();
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        private void _LightboxOpened(object sender, LightboxEventArgs e)
        {
            

            if (_trayIcon == null)
                return;

            // Only the Info and Error styles change the icon; any other style leaves the current
            // image in place.
            switch (e.Style)
            {
                case LightBoxDialogStyle.Info:
                    Dispatcher.BeginInvoke(new Action(() => _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/info.ico"))));
                    break;

                case LightBoxDialogStyle.Error:
                    Dispatcher.BeginInvoke(new Action(() => _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/warning.ico"))));
                    break;
            }
        }

        private void _syncEngine_SyncFinished(object sender, EventArgs e)
        {
            // Sync events may come from the engine's own thread, so UI work goes through the
            // Dispatcher; the progress indicator is called directly.
            _trayProgressIndicator.OnStop();
            Dispatcher.BeginInvoke(new Action(ShowTraySuccess));
        }

        private void _syncEngine_SyncStarted(object sender, EventArgs e)
        {
            _trayProgressIndicator.OnStart();
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        /// <summary>
        /// Shows the success image, then a worker thread puts the normal icon back after 3 seconds.
        /// </summary>
        private void ShowTraySuccess()
        {
            Dispatcher.BeginInvoke(new Action(() => _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/success.ico"))));
            StartTraySuccessIconTimer();
        }

        private void _loginManager_UserLoggedOut(object sender, EventArgs e)
        {
            // Queued on the Dispatcher because logout events may be raised outside the UI thread.
            Dispatcher.BeginInvoke(new Action(() => _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/loggedoff.ico"))));
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));

            // Turning both sync kinds off in the configuration means a later login starts with
            // sync disabled until the user enables it again.
            _configurationManager.DisableCalendarSync();
            _configurationManager.DisableContactSync();
        }

        private void StartTraySuccessIconTimer()
        {
            // A separate thread does the waiting, so the 3-second sleep never blocks the UI
            // thread.
            var myWorker = new Thread(ResetTraySuccessWorkerThread);
            myWorker.Start();
        }

        private void ResetTraySuccessWorkerThread()
        {
            // 3000 ms is how long the success icon stays visible.
            Thread.Sleep(3000);

            // Invoke waits until the icon has been reset on the UI thread before the menu refresh
            // is queued.
            Dispatcher.Invoke(new Action(ResetTrayIcon));

            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        /// <summary>
        /// The resting icon depends only on login state: normal when logged in, logged-off
        /// otherwise.
        /// </summary>
        private void ResetTrayIcon()
        {
            System.Windows.Media.Imaging.BitmapImage icon = _loginManager.IsLoggedIn() ? new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/normal.ico")) : new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/loggedoff.ico"));
            _trayIcon.IconSource = icon;
        }

        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.ErrorException("Unhandled exception occured", (Exception)e.ExceptionObject);

            // The message goes to the settings window when logged in and to the login window
            // otherwise, matching the window the user works with.
            if (_loginManager.IsLoggedIn())
            {
                Dispatcher.Invoke(new Action(() => _settingsWindow.ShowLightbox("Es ist ein Fehler aufgetreten. DalveDex wird jetzt beendet. Sollte diese Meldung häufiger auftreten, wenden Sie sich bitte an den Kundenservice unter www.mailhost.example/email/kontakt.", "Fehler", LightBoxDialogStyle.Error, "OK")));
            }
            else
            {
                Dispatcher.Invoke(new Action(() => _loginWindow.ShowLightbox("Es ist ein Fehler aufgetreten. DalveDex wird jetzt beendet. Sollte diese Meldung häufiger auftreten, wenden Sie sich bitte an den Kundenservice unter www.mailhost.example/email/kontakt.", "Fehler", LightBoxDialogStyle.Error, "OK")));
            }

            // Exit code 1 ends the process right away after the message, without running normal
            // WPF shutdown.
            Environment.Exit(1);
        }

        /// <summary>
        /// Runs before the logout takes effect, while the stored credentials are still usable for
        /// the purge.
        /// </summary>
        private void LoginManagerBeforeLogout(object sender, EventArgs e)
        {
            Logger.Debug("Received 'user logged out' event");

            if (_syncEngine != null)
            {
                // Periodic sync is switched off first, so the timer does not start further syncs
                // once the purging sync begins.
                _syncEngine.DisablePeriodicSync();
                _syncEngine.StartSyncAndPurge();
            }
        }

        private void UpdateMenuItems()
        {
            Logger.Debug("Updating menu items");

            // Items are found by their Name in the "SysTrayMenu" resource; First throws if any of
            // these names is missing from the menu.
            var contextMenu = (ContextMenu) FindResource("SysTrayMenu");

            var syncNowMenuItem = contextMenu.Items.Cast<Control>().First(i => i.Name == "syncNowMenuItem");
            var settingsMenuItem = contextMenu.Items.Cast<Control>().First(i => i.Name == "settingsMenuItem");
            var logoutMenuItem = (MenuItem) contextMenu.Items.Cast<Control>().First(i => i.Name == "logoutMenuItem");

            // "Sync now" needs a logged-in user and at least one of calendar or contact sync
            // enabled. For example, logged in with only contacts enabled gives true; with neither
            // enabled it gives false.
            syncNowMenuItem.IsEnabled = _loginManager.IsLoggedIn() && (_configurationManager.CalendarSyncEnabled || _configurationManager.ContactSyncEnabled);
            settingsMenuItem.IsEnabled = _loginManager.IsLoggedIn();

            // The logout item doubles as the login item. Underscores are doubled because WPF menu
            // headers treat a single underscore as an access-key marker, so user "a_b" shows as
            // "a_b abmelden".
            logoutMenuItem.Header = _loginManager.IsLoggedIn() ? _loginManager.GetCurrentUser().Username.Replace("_", "__") + " abmelden" : "Anmelden";

            // While a sync is running, every item that could disrupt it is disabled, and "Quit"
            // too; when logged out, "Quit" keeps whatever state it had.
            if (_loginManager.IsLoggedIn())
            {
                // Narrows the earlier result: with sync enabled but a sync already running, the
                // item ends up disabled.
                syncNowMenuItem.IsEnabled = syncNowMenuItem.IsEnabled && !_syncEngine.IsSyncRunning;
                settingsMenuItem.IsEnabled = !_syncEngine.IsSyncRunning;
                logoutMenuItem.IsEnabled = !_syncEngine.IsSyncRunning;

                var quitMenuItem = contextMenu.Items.Cast<Control>().First(i => i.Name == "quitMenuItem");
                quitMenuItem.IsEnabled = !_syncEngine.IsSyncRunning;
            }
        }
        private void BuildSyncEngine()
        {
            Logger.Trace("Enter _buildSyncEngine()");

            Logger.Debug("Building sync engine, user: {0}", _loginManager.GetCurrentUser().Username);

            // Both DAV roots are per user: the current username replaces the `{{USERNAME}}`
            // placeholder in each URL.
            var calendarRoot =
                new Uri("https://dav.mailhost.example/spica-xdav/principals/{{USERNAME}}/calendars/"
                    .Replace("{{USERNAME}}", _loginManager.GetCurrentUser().Username));

            var addressbookRoot =
                new Uri("https://dav.mailhost.example/spica-xdav/principals/{{USERNAME}}/addressBooks/default/"
                    .Replace("{{USERNAME}}", _loginManager.GetCurrentUser().Username));

            var userAgent = Optional.Some<string>("DalveDex Outlook ({{VERSION}})".Replace("{{VERSION}}", _softwareVersion.ToString()));


            // Each DAV client is wrapped in a retrying decorator, and the engine uses only the
            // wrapped clients.
            var calDavClient = new RetryingCalDavClient(new CalDavClient(calendarRoot, _loginManager.GetCurrentUser().Username, _loginManager.GetCurrentUser().Password, _httpClient, userAgent), 4);
            var cardDavClient = new RetryingCardDavClient(new CardDavClient(addressbookRoot, _loginManager.GetCurrentUser().Username, _loginManager.GetCurrentUser().Password, _httpClient, userAgent), 4);

            // The calendar item factory is given the installed Outlook version, read from the
            // connector that was logged on in the constructor.
            _syncEngine = new SyncEngine(_configurationManager, _outlookConnector, cardDavClient, calDavClient, new XDavCalendarSyncItemFactory(_outlookConnector.GetOutlookVersion()));

            // Handlers are attached before EnablePeriodicSync and StartSync, so the events of the
            // very first sync are not missed.
            _syncEngine.FolderNotFound += _syncEngine_FolderNotFound;
            _syncEngine.WebError += _syncEngine_WebError;
            _syncEngine.SyncStarted += _syncEngine_SyncStarted;
            _syncEngine.SyncFinished += _syncEngine_SyncFinished;
            _syncEngine.SyncFailed += _syncEngine_SyncFailed;

            _syncEngine.EnablePeriodicSync();
            _syncEngine.StartSync();

            // Both windows receive the new engine so their controls act on the current user's
            // engine.
            _loginWindow.SyncEngine = _syncEngine;
            _settingsWindow.SyncEngine = _syncEngine;
            Logger.Trace("Leave _buildSyncEngine()");
        }

        private void _syncEngine_SyncFailed(object sender, SyncFailedEventArgs e)
        {
            _trayProgressIndicator.OnStop();
            Dispatcher.BeginInvoke(new Action(() => _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/warning.ico"))));

            // Each failure gets the warning icon. InvalidContact and InvalidEvent insert `e.Data`
            // into their message; reasons not listed here only change the icon.
            switch (e.Reason)
            {
                case SyncFailedReason.InvalidContact:
                    Dispatcher.Invoke(new Action(() => _settingsWindow.ShowLightbox(String.Format("Der Kontakt \"{0}\" enthält ungültige Daten, mit denen Outlook nicht synchronisiert werden kann. Korrigieren Sie bitte den Kontakt im E-Mail Center und synchronisieren Sie erneut.", e.Data), "Fehler", LightBoxDialogStyle.Error, "OK")));
                    break;

                case SyncFailedReason.InvalidEvent:
                    Dispatcher.Invoke(new Action(() => _settingsWindow.ShowLightbox(String.Format("Der Serientermin {0} enthält als Starttermin eine Ausnahme, mit der Outlook nicht synchronisiert werden kann. Ändern Sie bitte den Starttermin im E-Mail Center, sodass er keine Ausnahme mehr ist, und synchronisieren Sie erneut.\n\nHinweis: Ohne Anpassung des oben genannten Serientermins wird der Kalender und das Adressbuch nicht vollständig synchronisiert.", e.Data), "Fehler", LightBoxDialogStyle.Error, "OK")));
                    break;

                case SyncFailedReason.MapiBlocked:
                    Dispatcher.Invoke(new Action(() => _settingsWindow.ShowLightbox("Eine andere Anwendung oder ein Outlook-Plugin verhindert den Zugriff auf den Microsoft Outlook Kalender. Bitte deaktivieren Sie alle Outlook-Plugins und Anwendungen, die auf Microsoft Outlook zugreifen oder deaktivieren Sie die Kalendersynchronisation.", "Warnung", LightBoxDialogStyle.Error, "OK")));
                    break;

                case SyncFailedReason.CredentialsRejected:
                    // BeginInvoke is used so that the modal credential dialog does not block the
                    // thread that raised the failure while it waits for input.
                    Dispatcher.BeginInvoke(new Action(() => new CredentialInput(_loginManager.GetCurrentUser().Username, _syncEngine, "@mailhost.example", _loginManager, _settingsWindow).ShowDialog()));
                    break;
            }
        }

        /// <summary>
        /// The connection error is shown in the settings window when logged in, otherwise in the
        /// login window.
        /// </summary>
        void _syncEngine_WebError(object sender, EventArgs e)
        {
            if (_loginManager.IsLoggedIn())
            {
                Dispatcher.Invoke(new Action(() => _settingsWindow.ShowLightbox("Es kann keine Verbindung zum Server hergestellt werden. Prüfen Sie die Internetverbindung und wiederholen Sie die Synchronisation.", "Warnung", LightBoxDialogStyle.Error, "OK")));
            }
            else
            {
                Dispatcher.Invoke(new Action(() => _loginWindow.ShowLightbox("Es kann keine Verbindung zum Server hergestellt werden. Prüfen Sie die Internetverbindung und wiederholen Sie die Synchronisation.", "Warnung", LightBoxDialogStyle.Error, "OK")));
            }
        
        }

        void _syncEngine_FolderNotFound(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => _settingsWindow.ShowLightbox("Ein Kalender aus dem E-Mail Center konnte in Outlook nicht angelegt werden. Bitte starten Sie Outlook und wiederholen Sie die Synchronisation.", "Warnung", LightBoxDialogStyle.Error, "OK")));
        }

        /// <summary>
        /// A new login sets the normal icon synchronously, builds a fresh sync engine for that
        /// user, which starts its first sync, and then queues a menu refresh.
        /// </summary>
        private void _loginManager_OnLogin(object sender, EventArgs e)
        {
            Logger.Debug("Received 'user logged in' event");

            Dispatcher.Invoke(new Action(() => _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/normal.ico"))));

            BuildSyncEngine();
            
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        private void OnUpdateStarted()
        {
            Logger.Debug("Update has been started, exiting");

            // Invoke runs the shutdown on the UI thread, whichever thread the updater uses for
            // this callback.
            Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
        }

        private void OnNewVersionAvailable()
        {
            Logger.Debug("A new version is available");

            // The question appears in whichever window matches the login state, as in the error
            // handlers.
            LightboxEnabledWindow window;

            if (_loginManager.IsLoggedIn())
            {
                window = _settingsWindow;
            }
            else
            {
                window = _loginWindow;
            }

            Dispatcher.Invoke(new Action(() => window.ShowLightboxQuestion("Es wurde eine aktualisierte Version der Software gefunden. Soll diese heruntergeladen und installiert werden?", "DalveDex", LightBoxDialogStyle.Info, "Ja", "Nein", result =>
                                                                                                                                                                                                   {
                                                                                                                                                                                                       // Only a "Ja" answer starts the download; declining
                                                                                                                                                                                                       // just logs, and the updater decides when to ask
                                                                                                                                                                                                       // again.
                                                                                                                                                                                                       if (result)
                                                                                                                                                                                                       {
                                                                                                                                                                                                           Logger.Debug("Downloading and installing the new version");
                                                                                                                                                                                                           _autoUpdater.DownloadAndInstallNewVersion();
                                                                                                                                                                                                       }
                                                                                                                                                                                                       else
                                                                                                                                                                                                       {
                                                                                                                                                                                                           Logger.Debug("User denied the update");
                                                                                                                                                                                                       }
                                                                                                                                                                                                   })));
        }

        /// <summary>
        /// Called once per installation from OnStartup while the first-start flag is set.
        /// </summary>
        private void OnFirstStart()
        {
            Logger.Debug("Deleting calendar and contacts from old software");
            _outlookConnector.DeleteCalendarAndContactsFromOldSoftware();
        }

        private void MenuItemQuit_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'quit' menu item");

            // A confirmation is asked only when logged in; with no user logged in, quitting is
            // immediate.
            if (_loginManager.IsLoggedIn())
            {
                _settingsWindow.ShowLightboxQuestion("Wollen Sie DalveDex wirklich beenden?", "DalveDex beenden?", LightBoxDialogStyle.Info, "Beenden", "Abbrechen", result =>
                                                                                                                                                          {
                                                                                                                                                              if (result)
                                                                                                                                                              {
                                                                                                                                                                  Application.Current.Shutdown();
                                                                                                                                                              }
                                                                                                                                                          });
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        private void MenuItemSettings_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'settings' menu item");

            if (_loginManager.IsLoggedIn())
            {   
                _settingsWindow.Show();
                // Setting Topmost to true and then back to false brings the window to the front
                // without keeping it above other windows.
                _settingsWindow.Topmost = true;
                _settingsWindow.Topmost = false;
            }
        }

        private void MenuItemLogout_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'login'/'logout' menu item");

            // Logged out, this item acts as "Anmelden" and brings the login window to the front.
            if (!_loginManager.IsLoggedIn())
            {
                _loginWindow.Show();
                _loginWindow.Focus();
                _loginWindow.Topmost = true;
                _loginWindow.Topmost = false;
            }
            else
            {
                // After confirmation, logging out also ends the application instead of returning
                // to the login window.
                _settingsWindow.ShowLightboxQuestion("Synchronisierte Kontakte und Termine werden von diesem Computer entfernt. Ihre E-Mails bleiben gespeichert und müssen separat gelöscht werden.", "Endgültig abmelden?", LightBoxDialogStyle.Info, "Abmelden", "Abbrechen", result =>
                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                if (result)
                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                    _settingsWindow.Hide();
                                                                                                                                                                                                                                    // Logout raises the pre-logout event, which purges
                                                                                                                                                                                                                                    // synced data through the sync engine, before
                                                                                                                                                                                                                                    // Shutdown is requested.
                                                                                                                                                                                                                                    _loginManager.Logout();
                                                                                                                                                                                                                                    Application.Current.Shutdown();
                                                                                                                                                                                                                                }
                                                                                                                                                                                                                            });
            }
        }

        private void MenuItemHelp_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'help' menu item");
            // Opens the help page with the shell, which hands the URL to the default browser.
            System.Diagnostics.Process.Start("http://www.mailhost.example/service/redir/emailcenter_sync_client_hilfe.htm");
        }

        private void MenuItemSyncNow_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'sync now' menu item");
            // The menu item is enabled only while logged in, when BuildSyncEngine has set
            // `_syncEngine`.
            _syncEngine.StartSync();
        }

        private void MenuItemConfigureSmartphone_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'configure smartphone' menu item");
            System.Diagnostics.Process.Start("http://sync.mailhost.example/");
        }

        /// <summary>
        /// A double-click opens the settings when logged in, and otherwise takes the logged-out
        /// path of the login/logout item, which shows the login window.
        /// </summary>
        private void TrayIcon_OnTrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User double-clicked the tray icon");

            if (_loginManager.IsLoggedIn())
            {
                MenuItemSettings_OnClick(sender, e);
            }
            else
            {
                MenuItemLogout_Click(sender, e);
            }
        }
    }
}
