/*
 * Runs a tray-resident WPF application that keeps calendars and contacts synchronised between
 * Outlook and a remote CalDAV/CardDAV account. The constructor wires the services together, checks
 * for a second instance, checks that Outlook is installed and logs on to Outlook, setting
 * _shutsDown on failure. OnStartup then shows the tray icon and builds the sync engine if a user
 * is already logged in. After that, login, logout and sync events from LoginManager and the engine
 * drive the tray icon, the context-menu state and lightbox messages. UI changes from those events
 * are marshalled onto the Dispatcher, because the events may be raised off the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ATE.Common;
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using ValtaNex;
using ZenleRo.Network.Http;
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
using MenuItem = System.Windows.Controls.MenuItem;

namespace DalveDex.Ui
{
    public partial class TrayGui
    {
        /// <summary>
        /// Command-line switch, for example from autostart, that starts the app with only the tray
        /// icon and no login or settings window.
        /// </summary>
        private const string HiddenCommandLineArgument = "-hidden";
        /// <summary>
        /// Name every instance opens for its single-instance mutex; a second process finds it
        /// already owned and shuts down.
        /// </summary>
        private const string MutexName = "DalveDex-7B1396E1-6EB7-4314-BB36-F1D5257341EA";
        /// <summary>
        /// Win32 WM_CLOSE message value, which ListenForWMCloseAsync waits for so another process
        /// can ask this one to exit.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Assigned only in OnStartup and null during the constructor; the lightbox handlers check
        /// for null because of this.
        /// </summary>
        private TaskbarIcon _trayIcon;
        /// <summary>
        /// Created in OnStartup from _trayIcon and driven by the sync engine's started, finished
        /// and failed events.
        /// </summary>
        private IProgressIndicator _trayProgressIndicator;
        private readonly SettingsWindow _settingsWindow;
        private readonly LoginWindow _loginWindow;

        private readonly LoginManager _loginManager;
        private readonly IConfigurationManager _configurationManager;
        /// <summary>
        /// Null until a user is logged in; _buildSyncEngine replaces it with a new engine on every
        /// login.
        /// </summary>
        private ISyncEngine _syncEngine;
        private readonly AutoUpdater _autoUpdater;
        private readonly IOutlookConnector _outlookConnector;

        /// <summary>
        /// Kept for the life of the process so the name stays owned; it is disposed in OnExit.
        /// </summary>
        private Mutex _singleInstanceMutex;
        /// <summary>
        /// Set by the constructor when startup must be aborted, so that OnStartup returns before
        /// touching the tray or the sync engine.
        /// </summary>
        private bool _shutsDown;
        private readonly DefaultHttpClient _httpClient;
        private readonly Version _softwareVersion;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call comes first; the early return below skips only this class's own
            // startup.
            base.OnStartup(e);

            if (_shutsDown)
                return;

            Logger.Trace("Entering OnStartup()");

            // With explicit shutdown, hiding or closing the login and settings windows does not
            // end the app; only Shutdown calls do.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Logger.Trace("Checking for first start");
            // The flag is cleared only after OnFirstStart returns, so if deleting the old data
            // throws, the cleanup runs again on the next start.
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
            // The icon is declared as an application resource; the progress indicator below needs
            // it, so it must be created first.
            _trayIcon = (TaskbarIcon) FindResource("TrayIcon");
            _trayIcon.Visibility = Visibility.Visible;
            Logger.Trace("Tray icon is now visible");

            Logger.Trace("Creating progress indicator");
            _trayProgressIndicator = new TrayIconProgressIndicator(_trayIcon);

            Logger.Trace("Checking if user is logged in...");
            // When no user is logged in, the engine is built later by _loginManager_OnLogin.
            if (_loginManager.IsLoggedIn())
            {
                Logger.Trace("User is logged in, building sync engine");
                _buildSyncEngine();
            }
            else
            {
                Logger.Trace("User is not logged in");
            }

            // Queued rather than called, so the menu is updated after startup completes and on the
            // UI thread.
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));

            _autoUpdater.Start();
            
            // Do not show the login / main window if start was in hidden mode (e.g. autostart)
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

            // Started last and not awaited; it runs in the background until WM_CLOSE arrives.
            ListenForWMCloseAsync();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // Ends the Outlook session opened by the constructor's Logon call.
            _outlookConnector.Logoff();
            _singleInstanceMutex.Dispose();

            Logger.Info("DalveDex exiting");
        }

        /// <summary>
        /// Returns true when another instance already owns the mutex. The first instance takes
        /// ownership atomically at creation through initiallyOwned = true, so two processes
        /// starting together cannot both see a new instance.
        /// </summary>
        private bool CheckForRunningInstance()
        {
            _singleInstanceMutex = new Mutex(true, MutexName, out bool isNewInstance);

            if (!isNewInstance)
                return true;

            return false;
        }

        /// <summary>
        /// Blocks a thread-pool thread in WindowMessage.WaitForSignal until WM_CLOSE is received,
        /// then resumes on the UI context and shuts the app down. As an async void method, any
        /// exception it does not catch would go unobserved, so failures are caught and logged here.
        /// </summary>
        private async void ListenForWMCloseAsync()
        {
            try
            {
                await Task.Run(() =>
                {
                    WindowMessage.WaitForSignal(WM_CLOSE);
                    return;
                });

                Shutdown();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to listen for Window Messages", e);
            }
        }

        public TrayGui()
        {
            // Hooked first so exceptions thrown while the rest of the constructor builds services
            // are reported and end the process.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // The assembly version goes into the log line, both user-agent strings, the update
            // check and both windows.
            _softwareVersion = GetType().Assembly.GetName().Version;

            Logger.Info("DalveDex {0} starting", _softwareVersion);

            IOutlookManager outlookManager = new OutlookManager();

            string applicationFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Brirenix", "DalveDex");

            // Creates the per-user data folder if it is missing; the credential and configuration
            // stores and the Outlook connector all use it.
            Directory.CreateDirectory(applicationFolder);

            Logger.Debug("Application data directory: {0}", applicationFolder);

            _httpClient = new DefaultHttpClient();

            var userAgent = ZenleRo.Functional.Optional.Some("DalveDex Outlook ({{VERSION}})".Replace("{{VERSION}}", _softwareVersion.ToString()));
            // Receives the calendar URL with {{USERNAME}} still in it; _buildSyncEngine
            // substitutes it itself for the DAV clients.
            ISpicaConnector spicaClient = new SpicaConnector(_httpClient,
                "https://dav.provider.example/spica-xdav/principals/{{USERNAME}}/calendars/", userAgent);

            IEmailAccountManager emailAccountManager = new OutlookEmailAccountManager("imap.provider.example",
                "smtp.provider.example", outlookManager);

            ICredentialsStore credentialsStore = new CredentialsStore(applicationFolder);
            IConfigurationStore configurationStore = new ConfigurationStore(applicationFolder);

            _outlookConnector = new OutlookConnector(applicationFolder, "DalveDex");

            _loginManager = new LoginManager(credentialsStore, spicaClient);

            _configurationManager = new ConfigurationManager(configurationStore,
                _loginManager,
                new AteClientIdFactory(), emailAccountManager, _outlookConnector);

            // Any configuration change, such as enabling or disabling calendar or contact sync,
            // refreshes the menu, which affects whether "sync now" is enabled.
            _configurationManager.ConfigurationChanged += _configurationManager_ConfigurationChanged;

            // The updater reports back through two callbacks. OnNewVersionAvailable asks the user,
            // and OnUpdateStarted shuts this process down.
            _autoUpdater = new AutoUpdater(new Updater(_httpClient,
                new Uri("https://updates.provider.example/download/Update.xml"), _softwareVersion),
                OnNewVersionAvailable, OnUpdateStarted);

            _loginManager.OnLogin += _loginManager_OnLogin;
            _loginManager.BeforeLogout += LoginManagerBeforeLogout;
            _loginManager.UserLoggedOut += _loginManager_UserLoggedOut;

            // Both windows are created before the checks below, because each failing check shows
            // its message through _loginWindow.
            _settingsWindow = new SettingsWindow(_configurationManager)
            {
                SoftwareVersion = _softwareVersion,
                LoginManager = _loginManager
            };

            _settingsWindow.LightboxOpened += _LightboxOpened;
            _settingsWindow.LightboxClosed += _LightboxClosed;

            _loginWindow = new LoginWindow
            {
                LoginManager = _loginManager,
                SettingsWindow = _settingsWindow,
                SoftwareVersion = _softwareVersion,
                EmailSuffix = "@provider.example"
            };

            _loginWindow.LightboxOpened += _LightboxOpened;
            _loginWindow.LightboxClosed += _LightboxClosed;

            Logger.Trace("Checking for another running instance...");
            // On this path and the Outlook check below, Current.Shutdown only requests the exit.
            // _shutsDown is what stops OnStartup from continuing.
            if (CheckForRunningInstance())
            {
                Logger.Debug("There is already an instance running, shutting down.");
                _shutsDown = true;

                // Warns that DalveDex is already running.
                _loginWindow.ShowLightbox("DalveDex läuft bereits.", "Fehler", LightBoxDialogStyle.Warning, "OK");

                // Shutdown does not end the constructor, so it returns here; _shutsDown makes
                // OnStartup return early.
                Current.Shutdown();
                return;
            }
            else
            {
                Logger.Trace("No running instance found");
            }

            // Without Outlook there is nothing to sync into, so the app shows a warning and exits.
            Logger.Trace("Checking if Outlook is installed...");
            if (!outlookManager.OutlookInstalled)
            {
                Logger.Error("No Outlook found, exiting");
                _shutsDown = true;

                _loginWindow.ShowLightbox("Es wurde kein installiertes Outlook gefunden. " +
                                          "Bitte installieren Sie Outlook und starten Sie DalveDex erneut.",
                    "DalveDex", LightBoxDialogStyle.Warning, "OK");

                Current.Shutdown();
                return;
            }
            else
            {
                Logger.Trace("Outlook is installed");
            }

            Logger.Debug("Logon to Outlook...");
            // Logon fails with NoMapiProfilesException when Outlook has no profile. In that case
            // the app warns and shuts down in the same way as the checks above.
            try
            {
                _outlookConnector.Logon();
                Logger.Debug("Successfully logged on to Outlook");
            }
            catch (NoMapiProfilesException)
            {
                Logger.Error("No MAPI profiles found, exiting");
                _shutsDown = true;

                _loginWindow.ShowLightbox("Es wurden keine Profile in Outlook gefunden. " +
                                          "Bitte starten Sie Outlook, erstellen Sie ein Profil und " +
                                          "starten Sie DalveDex erneut.",
                    "DalveDex", LightBoxDialogStyle.Warning, "OK");

                Current.Shutdown();
            }
        }

        /// <summary>
        /// Kept separate from the lightbox and sync handlers so that a configuration change only
        /// updates the enabled state of the menu items.
        /// </summary>
        private void _configurationManager_ConfigurationChanged(object sender, EventArgs e)
        {
            UpdateMenuItems();
        }

        private void _LightboxClosed(object sender, EventArgs e)
        {
            // Restores the icon for the current login state, replacing the info or warning icon
            // set in _LightboxOpened. As there, a lightbox closed in the constructor finds no
            // tray icon yet.
            if (_trayIcon == null)
                return;

            _resetTrayIcon();
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        /// <summary>
        /// Shows an info or warning tray icon while a lightbox of that style is open; other styles
        /// leave the icon unchanged.
        /// </summary>
        private void _LightboxOpened(object sender, LightboxEventArgs e)
        {
            if (_trayIcon == null)
                return;

            switch (e.Style)
            {
                case LightBoxDialogStyle.Info:
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/info.ico"));
                    }));
                    break;
                case LightBoxDialogStyle.Warning:
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/warning.ico"));
                    }));
                    break;
            }
        }

        /// <summary>
        /// Shows the success icon for a short time; _startTraySuccessIconTimer then restores the
        /// normal icon.
        /// </summary>
        private void _syncEngine_SyncFinished(object sender, EventArgs e)
        {
            _trayProgressIndicator.OnStop();
            Dispatcher.BeginInvoke(new Action(ShowTraySuccess));
        }

        /// <summary>
        /// Refreshes the menu so that sync, settings, logout and quit are disabled while the sync
        /// runs.
        /// </summary>
        private void _syncEngine_SyncStarted(object sender, EventArgs e)
        {
            _trayProgressIndicator.OnStart();
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        /// <summary>
        /// The icon change is queued to the dispatcher, and a separate thread is then started to
        /// reset it after a delay.
        /// </summary>
        private void ShowTraySuccess()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/success.ico"));
            }));

            _startTraySuccessIconTimer();
        }

        /// <summary>
        /// Shows the logged-off icon and turns off both sync kinds in the configuration, so nothing
        /// stays enabled for a user who is no longer logged in.
        /// </summary>
        private void _loginManager_UserLoggedOut(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/loggedoff.ico"));
            }));

            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
            _configurationManager.DisableCalendarSync();
            _configurationManager.DisableContactSync();
        }

        /// <summary>
        /// Uses a dedicated thread so the 3-second sleep does not block the UI or the thread that
        /// raised SyncFinished.
        /// </summary>
        private void _startTraySuccessIconTimer()
        {
            new Thread(_resetTraySuccessWorkerThread).Start();
        }

        private void _resetTraySuccessWorkerThread()
        {
            // 3000 ms is how long the success icon stays up before it is replaced by the icon for
            // the current login state.
            Thread.Sleep(3000);

            // Invoke waits for the icon reset to finish before the menu refresh is queued.
            Dispatcher.Invoke(new Action(_resetTrayIcon));
            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        /// <summary>
        /// Picks the normal icon when a user is logged in and the logged-off icon otherwise. It
        /// touches _trayIcon directly, so callers must be on the UI thread.
        /// </summary>
        private void _resetTrayIcon()
        {
            _trayIcon.IconSource = _loginManager.IsLoggedIn()
                ? new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/normal.ico"))
                : new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/loggedoff.ico"));
        }

        /// <summary>
        /// Logs the exception and tells the user through whichever window fits the login state,
        /// then ends the process with exit code 1. Environment.Exit skips the normal WPF shutdown,
        /// so OnExit and its Outlook logoff do not run on this path.
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.ErrorException("Unhandled exception occured", (Exception)e.ExceptionObject);

            if (_loginManager.IsLoggedIn())
            {
                Dispatcher.Invoke(() =>
                {
                    _settingsWindow.ShowLightbox("Es ist ein Fehler aufgetreten. DalveDex wird jetzt beendet. Sollte diese Meldung häufiger auftreten, wenden Sie sich bitte an den Kundenservice unter www.provider.example/email/kontakt.",
                        "Fehler", LightBoxDialogStyle.Warning, "OK");
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    _loginWindow.ShowLightbox("Es ist ein Fehler aufgetreten. DalveDex wird jetzt beendet. Sollte diese Meldung häufiger auftreten, wenden Sie sich bitte an den Kundenservice unter www.provider.example/email/kontakt.",
                        "Fehler", LightBoxDialogStyle.Warning, "OK");
                });
            }

            Environment.Exit(1);
        }

        /// <summary>
        /// Runs before LoginManager completes a logout. It stops periodic syncing and starts a sync
        /// that also purges, while the engine still exists; nothing happens when no engine was ever
        /// built.
        /// </summary>
        private void LoginManagerBeforeLogout(object sender, EventArgs e)
        {
            Logger.Debug("Received 'user logged out' event");

            if (_syncEngine != null)
            {
                _syncEngine.DisablePeriodicSync();
                _syncEngine.StartSyncAndPurge();
            }
        }

        /// <summary>
        /// Sets the enabled state and labels of the tray context menu from the login state, the
        /// sync settings and whether a sync is running. First throws if the SysTrayMenu resource
        /// lacks any of the four named items.
        /// </summary>
        private void UpdateMenuItems()
        {
            Logger.Debug("Updating menu items");

            var contextMenu = (System.Windows.Controls.ContextMenu) FindResource("SysTrayMenu");

            var syncNowMenuItem = contextMenu.Items.Cast<System.Windows.Controls.Control>()
                .First(i => i.Name == "syncNowMenuItem");
            var settingsMenuItem = contextMenu.Items.Cast<System.Windows.Controls.Control>()
                .First(i => i.Name == "settingsMenuItem");
            var logoutMenuItem = contextMenu.Items.Cast<System.Windows.Controls.Control>()
                .First(i => i.Name == "logoutMenuItem");

            // Example: logged in with only contact sync enabled gives true; logged in with neither
            // sync kind enabled gives false.
            syncNowMenuItem.IsEnabled = _loginManager.IsLoggedIn() &&
                                        (_configurationManager.CalendarSyncEnabled ||
                                         _configurationManager.ContactSyncEnabled);

            settingsMenuItem.IsEnabled = _loginManager.IsLoggedIn();

            ((MenuItem) logoutMenuItem).Header = _loginManager.IsLoggedIn()
                ? $"{_loginManager.GetCurrentUser().Username.Replace("_", "__")} abmelden"
                : "Anmelden";

            if (_loginManager.IsLoggedIn())
            {
                // While logged in, a running sync also disables settings, logout and quit, so the
                // user cannot change or leave things in the middle of a sync.
                syncNowMenuItem.IsEnabled = syncNowMenuItem.IsEnabled && !_syncEngine.IsSyncRunning;
                settingsMenuItem.IsEnabled = !_syncEngine.IsSyncRunning;
                logoutMenuItem.IsEnabled = !_syncEngine.IsSyncRunning;
                contextMenu.Items.Cast<System.Windows.Controls.Control>()
                    .First(i => i.Name == "quitMenuItem")
                    .IsEnabled = !_syncEngine.IsSyncRunning;
            }
        }

        /// <summary>
        /// Builds a new sync engine for the current user, starts periodic syncing, starts an
        /// immediate sync and hands the engine to both windows. It is called from OnStartup when a
        /// user is already logged in and from the login handler.
        /// </summary>
        private void _buildSyncEngine()
        {
            Logger.Trace("Enter _buildSyncEngine()");

            Logger.Debug("Building sync engine, user: {0}", _loginManager.GetCurrentUser().Username);

            var userAgent = ZenleRo.Functional.Optional.Some("DalveDex Outlook ({{VERSION}})".Replace("{{VERSION}}",
                _softwareVersion.ToString()));

            // The {{USERNAME}} placeholder is replaced by the current username in both the
            // calendar and the address-book URL.
            var calendarServiceUrl = new Uri("https://dav.provider.example/spica-xdav/principals/{{USERNAME}}/calendars/"
                .Replace("{{USERNAME}}", _loginManager.GetCurrentUser().Username));
            var addressBookUrl =
                new Uri("https://dav.provider.example/spica-xdav/principals/{{USERNAME}}/addressBooks/default/".Replace("{{USERNAME}}",
                    _loginManager.GetCurrentUser().Username));

            // Both DAV clients are wrapped in retrying clients using Constants.NumberOfRetries,
            // and both share the single _httpClient and the same user-agent.
            ICalDavClient calDavClient = new RetryingCalDavClient(
                new CalDavClient(calendarServiceUrl,
                    _loginManager.GetCurrentUser().Username, _loginManager.GetCurrentUser().Password,
                    _httpClient, userAgent), Constants.NumberOfRetries);
            ICardDavClient cardDavClient = new RetryingCardDavClient(
                new CardDavClient(addressBookUrl,
                    _loginManager.GetCurrentUser().Username, _loginManager.GetCurrentUser().Password,
                    _httpClient, userAgent), Constants.NumberOfRetries);

            _syncEngine = new SyncEngine(_configurationManager,
                _outlookConnector, cardDavClient, calDavClient,
                new XDavCalendarSyncItemFactory(_outlookConnector.GetOutlookVersion()));

            // Handlers are attached before EnablePeriodicSync and StartSync, so the events of the
            // first sync are not missed.
            _syncEngine.FolderNotFound += _syncEngine_FolderNotFound;
            _syncEngine.WebError += _syncEngine_WebError;
            _syncEngine.SyncStarted += _syncEngine_SyncStarted;
            _syncEngine.SyncFinished += _syncEngine_SyncFinished;
            _syncEngine.SyncFailed += _syncEngine_SyncFailed;

            _syncEngine.EnablePeriodicSync();
            _syncEngine.StartSync();

            _loginWindow.SyncEngine = _syncEngine;
            _settingsWindow.SyncEngine = _syncEngine;

            Logger.Trace("Leave _buildSyncEngine()");
        }

        /// <summary>
        /// Stops the progress display and shows the warning icon for every reason; only the four
        /// reasons below also show a message. The CredentialsRejected dialog is queued with
        /// BeginInvoke because ShowDialog stays open until the user closes it, and Invoke would
        /// hold the raising thread for that long.
        /// </summary>
        private void _syncEngine_SyncFailed(object sender, SyncFailedEventArgs e)
        {
            _trayProgressIndicator.OnStop();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/warning.ico"));
            }));

            switch (e.Reason)
            {
                case SyncFailedReason.InvalidContact:
                    // e.Data is put into the message as the name of the invalid contact.
                    Dispatcher.Invoke(() => _settingsWindow.ShowLightbox(
                        $"Der Kontakt \"{e.Data}\" enthält ungültige Daten, mit denen Outlook nicht " +
                        $"synchronisiert werden kann. Korrigieren Sie bitte den Kontakt im E-Mail Center und " + 
                        $"synchronisieren Sie erneut.",
                        "Fehler", LightBoxDialogStyle.Warning, "OK"));
                    break;
                case SyncFailedReason.InvalidEvent:
                    // e.Data names the recurring appointment whose first occurrence is an
                    // exception.
                    Dispatcher.Invoke(() => _settingsWindow.ShowLightbox(
                        $"Der Serientermin {e.Data} enthält als Starttermin " +
                        $"eine Ausnahme, mit der Outlook nicht synchronisiert " +
                        $"werden kann. Ändern Sie bitte den Starttermin im E-Mail Center, " +
                        $"sodass er keine Ausnahme mehr ist, und synchronisieren Sie erneut.\n\n" +
                        $"Hinweis: Ohne Anpassung des oben genannten Serientermins wird der " +
                        $"Kalender und das Adressbuch nicht vollständig synchronisiert.",
                        "Fehler", LightBoxDialogStyle.Warning, "OK"));
                    break;
                case SyncFailedReason.MapiBlocked:
                    // Tells the user that another application or add-in is blocking access to the
                    // Outlook calendar.
                    Dispatcher.Invoke(() => _settingsWindow.ShowLightbox("Eine andere Anwendung oder ein Outlook-Plugin verhindert den Zugriff " +
                                                                 "auf den Microsoft Outlook Kalender. Bitte deaktivieren Sie " +
                                                                 "alle Outlook-Plugins und Anwendungen, die auf Microsoft Outlook zugreifen " +
                                                                 "oder deaktivieren Sie die Kalendersynchronisation.",
                        "Warnung", LightBoxDialogStyle.Warning, "OK"));
                    break;
                case SyncFailedReason.CredentialsRejected:
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The credential dialog gets the engine and login manager so the user can
                        // enter new credentials for the current username.
                        new CredentialInput(_loginManager.GetCurrentUser().Username, _syncEngine, "@provider.example", _loginManager, _settingsWindow).ShowDialog();
                    }));
                    break;
            }
        }

        /// <summary>
        /// The message goes to the settings window when a user is logged in and to the login window
        /// otherwise.
        /// </summary>
        private void _syncEngine_WebError(object sender, EventArgs e)
        {
            if (_loginManager.IsLoggedIn())
            {
                Dispatcher.Invoke(() => _settingsWindow.ShowLightbox("Es kann keine Verbindung zum Server hergestellt werden. " +
                                                             "Prüfen Sie die Internetverbindung und wiederholen Sie die Synchronisation.",
                    "Warnung", LightBoxDialogStyle.Warning, "OK"));
            }
            else
            {
                Dispatcher.Invoke(() => _loginWindow.ShowLightbox("Es kann keine Verbindung zum Server hergestellt werden. " +
                                                          "Prüfen Sie die Internetverbindung und wiederholen Sie die Synchronisation.",
                    "Warnung", LightBoxDialogStyle.Warning, "OK"));
            }
        }

        /// <summary>
        /// Shown only through the settings window, since it is raised during a sync and a sync
        /// needs a logged-in user.
        /// </summary>
        private void _syncEngine_FolderNotFound(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => _settingsWindow.ShowLightbox("Ein Kalender aus dem E-Mail Center konnte in Outlook " +
                                                         "nicht angelegt werden. Bitte starten Sie Outlook und " +
                                                         "wiederholen Sie die Synchronisation.",
                "Warnung", LightBoxDialogStyle.Warning, "OK"));
        }

        /// <summary>
        /// Sets the normal icon synchronously, then builds the sync engine for the new user. The
        /// menu is refreshed last, so it sees the new engine.
        /// </summary>
        private void _loginManager_OnLogin(object sender, EventArgs e)
        {
            Logger.Debug("Received 'user logged in' event");

            Dispatcher.Invoke(new Action(() =>
            {
                _trayIcon.IconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Tray/normal.ico"));
            }));

            _buildSyncEngine();

            Dispatcher.BeginInvoke(new Action(UpdateMenuItems));
        }

        /// <summary>
        /// Shutdown is called on the UI thread through the Dispatcher, so the app exits while the
        /// update runs.
        /// </summary>
        private void OnUpdateStarted()
        {
            Logger.Debug("Update has been started, exiting");

            Dispatcher.Invoke(new Action(() => { Application.Current.Shutdown(); }));
        }

        /// <summary>
        /// Asks the user through the window that fits the login state. The download and install
        /// start only if the user answers yes.
        /// </summary>
        private void OnNewVersionAvailable()
        {
            Logger.Debug("A new version is available");

            LightboxEnabledWindow window;

            if (_loginManager.IsLoggedIn())
                window = _settingsWindow;
            else
                window = _loginWindow;

            Dispatcher.Invoke(new Action(() => { window.ShowLightboxQuestion(
                "Es wurde eine aktualisierte Version der Software gefunden. Soll diese heruntergeladen und installiert werden?",
                "DalveDex", LightBoxDialogStyle.Info, "Ja", "Nein", result =>
                {
                    if (result)
                    {
                        Logger.Debug("Downloading and installing the new version");
                        _autoUpdater.DownloadAndInstallNewVersion();
                    }
                    else
                    {
                        Logger.Debug("User denied the update");
                    }
                }); 
            }));
        }

        /// <summary>
        /// Called once from OnStartup on the first start, before the tray icon exists.
        /// </summary>
        private void OnFirstStart()
        {
            Logger.Debug("Deleting calendar and contacts from old software");
            _outlookConnector.DeleteCalendarAndContactsFromOldSoftware();
        }

        #region Event handler

        /// <summary>
        /// Asks for confirmation only when a user is logged in; when no user is logged in there is
        /// nothing to lose, so the app exits at once.
        /// </summary>
        private void MenuItemQuit_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'quit' menu item");

            if (_loginManager.IsLoggedIn())
            {
                _settingsWindow.ShowLightboxQuestion("Wollen Sie DalveDex wirklich beenden?",
                    "DalveDex beenden?", LightBoxDialogStyle.Info, "Beenden", "Abbrechen",
                    result => { if (result) { Application.Current.Shutdown(); } });
            }
            else
            {
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Setting Topmost to true and then back to false raises the window above the others
        /// without keeping it on top.
        /// </summary>
        private void MenuItemSettings_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'settings' menu item");

            if (_loginManager.IsLoggedIn())
            {
                _settingsWindow.Show();
                _settingsWindow.Topmost = true;
                _settingsWindow.Topmost = false;
            }
        }

        /// <summary>
        /// Serves as both the login and the logout item, depending on the current login state.
        /// Logging out hides settings, calls Logout, which raises BeforeLogout to sync and purge
        /// and UserLoggedOut to disable syncing, and then ends the app.
        /// </summary>
        private void MenuItemLogout_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'login'/'logout' menu item");

            if (!_loginManager.IsLoggedIn())
            {
                _loginWindow.Show();
                _loginWindow.Focus();
                _loginWindow.Topmost = true;
                _loginWindow.Topmost = false;
            }
            else
            {
                _settingsWindow.ShowLightboxQuestion("Synchronisierte Kontakte und Termine werden von diesem Computer entfernt. Ihre E-Mails bleiben gespeichert und müssen separat gelöscht werden.",
                    "Endgültig abmelden?", LightBoxDialogStyle.Info, "Abmelden", "Abbrechen",
                    result =>
                    {
                        if (result)
                        {
                            _settingsWindow.Hide();
                            _loginManager.Logout();

                            Current.Shutdown();
                        }
                    });
            }
        }

        private void MenuItemHelp_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'help' menu item");
            // Process.Start with a URL opens the help page in the default browser.
            Process.Start("https://www.provider.example/service/redir/emailcenter_sync_client_hilfe.htm");
        }

        private void MenuItemSyncNow_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'sync now' menu item");
            // Relies on UpdateMenuItems, which disables this item unless a user is logged in and
            // so an engine exists.
            _syncEngine.StartSync();
        }

        private void MenuItemConfigureSmartphone_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'configure smartphone' menu item");
            // Opens the smartphone setup page in the default browser.
            Process.Start("https://sync.provider.example/");
        }

        /// <summary>
        /// A double-click opens settings when a user is logged in and the login window otherwise.
        /// </summary>
        private void TrayIcon_OnTrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User double-clicked the tray icon");
            
            if (_loginManager.IsLoggedIn())
                MenuItemSettings_OnClick(sender, e);
            else
                MenuItemLogout_Click(sender, e);
        }

        #endregion
    }
}
