/*
 * Runs the settings window where the user turns calendar and contact sync on or off, creates a
 * mail account and reads version and imprint details. Pressing apply writes the choices to the
 * configuration manager. If either sync is now on, it starts the sync engine and shows the
 * confirmation only after the engine reports success or failure. Otherwise the confirmation
 * appears at once. Closing the window only hides it, so the same instance is reused, and each time
 * it becomes visible its controls are reloaded from the configuration.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Controls;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using DalveDex.Configuration;
using DalveDex.Credential;
using DalveDex.Lightbox;
using DalveDex.Sync.Engine;

using NLog.LayoutRenderers;


namespace DalveDex.Ui
{
    public partial class SettingsWindow
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IConfigurationManager _configurationManager;
        private ISyncEngine _syncEngine;

        /// <summary>
        /// Set by the apply click when it starts a sync, and cleared by the finish handler just
        /// before the confirmation is shown.
        /// </summary>
        private bool _showConfirmationAfterSync;

        public ILoginManager LoginManager { get; set; }

        public Version SoftwareVersion { get; set; }

        public ISyncEngine SyncEngine
        {
            get => _syncEngine;
            // The new value must not be null, because its events are subscribed to at once.
            // Handlers on the old engine are removed first so that events from a replaced engine
            // no longer reach this window. The controls and spinner are then set to match whether
            // the new engine is already syncing.
            set
            {
                if (_syncEngine != null)
                {
                    _syncEngine.SyncStarted -= SyncEngine_SyncStarted;
                    _syncEngine.SyncFinished -= SyncEngine_SyncFinished;
                    _syncEngine.SyncFailed -= SyncEngine_SyncFinished;
                }

                _syncEngine = value;
                _syncEngine.SyncStarted += SyncEngine_SyncStarted;
                _syncEngine.SyncFinished += SyncEngine_SyncFinished;
                // A failed sync is handled like a finished one, so the controls are enabled again
                // and any pending confirmation still appears.
                _syncEngine.SyncFailed += SyncEngine_SyncFinished;

                AdjustControls(!_syncEngine.IsSyncRunning);
                circularProgressBar.Visibility = _syncEngine.IsSyncRunning ? Visibility.Visible : Visibility.Hidden;
            }
        }


        public bool FirstStart { get; set; }

        public SettingsWindow(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
            InitializeComponent();
            AdjustApplyButton();
        }

        /// <summary>
        /// The engine may raise this event off the UI thread, so each control update is marshalled
        /// through Dispatcher.Invoke, which runs synchronously. The flag is read here but reset
        /// inside the dispatcher call before the confirmation is shown, so only one confirmation
        /// follows each sync started by apply.
        /// </summary>
        private void SyncEngine_SyncFinished(object sender, EventArgs e)
        {
            // stop circular progress bar
            Dispatcher.Invoke((Action)(() => circularProgressBar.Visibility = Visibility.Hidden));
            Dispatcher.Invoke((Action)AdjustApplyButton);
            Dispatcher.Invoke((Action)(() => AdjustControls(true)));
            if (_showConfirmationAfterSync)
            {
                Dispatcher.Invoke((Action)(() => _showConfirmationAfterSync = false));
                Dispatcher.Invoke((Action)ShowConfirmation);
            }
        }

        private void SyncEngine_SyncStarted(object sender, EventArgs e)
        {
            // start circular progress bar and disable buttons
            Dispatcher.Invoke((Action)(() => circularProgressBar.Visibility = Visibility.Visible));
            Dispatcher.Invoke((Action)(() => AdjustControls(false)));
        }

        /// <summary>
        /// Disabling always turns off the apply button. Enabling does not turn it on directly but
        /// recomputes it, so it stays off when nothing has changed.
        /// </summary>
        private void AdjustControls(bool enabled)
        {
            if (!enabled)
            {
                applyButton.IsEnabled = false;
            }
            else
            {
                AdjustApplyButton();
            }

            createEmailAccountButton.IsEnabled = enabled;
            enableContactSync.IsEnabled = enabled;
            enableCalendarSync.IsEnabled = enabled;
            disableContactSync.IsEnabled = enabled;
            disableCalendarSync.IsEnabled = enabled;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces the {VERSION} placeholder in the label text, so SoftwareVersion must be set
            // before the window loads.
            versionLabel.Content = versionLabel.Content.ToString().Replace("{VERSION}", SoftwareVersion.ToString());
            Darbox_Meldung.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Apply configuration if a checkbox has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'apply' button");
            // IsChecked.Value is read without a null check, so the radio buttons are expected to
            // hold true or false. The configuration is written before the check below, so that
            // check sees the new choices.
            if (enableCalendarSync.IsChecked.Value)
                _configurationManager.EnableCalendarSync();
            else
                _configurationManager.DisableCalendarSync();

            if (enableContactSync.IsChecked.Value)
                _configurationManager.EnableContactSync();
            else
                _configurationManager.DisableContactSync();

            if (_configurationManager.CalendarSyncEnabled || _configurationManager.ContactSyncEnabled)
            {
                _showConfirmationAfterSync = true;
                // The confirmation is deferred until SyncFinished or SyncFailed fires, and the
                // window stays open with its controls disabled until then.
                _syncEngine.StartSync();
            }
            else
            {
                ShowConfirmation();
            }
        }

        private void ShowConfirmation()
        {
            // Stays empty when neither sync is enabled, so the second message below gets no
            // prefix.
            var what = "";

            // NOTE: In the German Language it grants a special form for Combining singular and plural therefore differrent sentences are needed. 
            if (_configurationManager.CalendarSyncEnabled && _configurationManager.ContactSyncEnabled)
                what = "Adressbuch und Kalender werden";
            else if (_configurationManager.CalendarSyncEnabled)
                what = "Der Kalender wird";
            else if (_configurationManager.ContactSyncEnabled)
                what = "Die Kontakte werden";

            if (_configurationManager.CalendarSyncEnabled || _configurationManager.ContactSyncEnabled)
            {
                ShowLightbox(what + " jetzt automatisch synchronisiert. Sie können jederzeit Änderungen vornehmen, " +
                    "indem Sie DalveDex erneut über das Symbol in der Taskleiste öffnen.",
                    "DalveDex", LightBoxDialogStyle.Success, "Schließen");
            }
            else
            {
                ShowLightbox(what + "Adressbuch und Kalender werden nicht automatisch synchronisiert. Sie können jederzeit Änderungen vornehmen, " +
                    "indem Sie DalveDex erneut über das Symbol in der Taskleiste öffnen.",
                    "DalveDex", LightBoxDialogStyle.Info, "Schließen");
            }

            AdjustApplyButton();
            AdjustIconOpacity();
            // Hiding the window instead of closing it keeps the instance alive for the next time
            // it is opened from the taskbar icon.
            Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Cancelling the close means the window is never destroyed by the user. It is only
            // hidden, and IsVisibleChanged reloads its state when it is shown again.
            e.Cancel = true;
        }

        private void ImprintLabel_Clicked(object sender, MouseButtonEventArgs e)
        {
            Logger.Trace("User clicked the 'imprint' link");
            Process.Start("https://www.mailprovider.example/service/redir/emailcenter_sync_client_impressum.htm");
        }

        /// <summary>
        /// Show a lightbox that prompts the user whether he wants to create an email account in Outlook or not.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCreateEmailAccountButtonClicked(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User clicked the 'create email account' button");
            if (_configurationManager.IsEmailAccountInstalled())
            {
                ShowLightbox("Es wurde bereits ein kompatibler E-Mail-Account in Outlook gefunden.",
                    "DalveDex", LightBoxDialogStyle.Info, "OK");
            }
            else
            {
                // The callback receives true when the first button is chosen. Only then is the
                // account created, and the text is updated with true so that it does not query the
                // installation state again.
                ShowLightboxQuestion("Für die Einrichtung von E-Mail wird Outlook geschlossen.\nPrüfen Sie vorab bitte, ob Sie Fenster geöffnet haben, die Sie sichern möchten.", "Hinweis", LightBoxDialogStyle.Info,
                    "Einrichten",
                    "Prüfen und Sichern",
                    (result) =>
                    {
                        if (result)
                        {
                            _configurationManager.CreateEmailAccount();
                            AdjustEmailText(true); // force render
                        }
                    });
            }
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations = TextDecorations.Underline;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations = null;
        }

        private void AdjustIconOpacity()
        {
            calendarIcon.Opacity = _configurationManager.CalendarSyncEnabled ? 1 : 0.5;
            addressbookIcon.Opacity = _configurationManager.ContactSyncEnabled ? 1 : 0.5;
        }

        /// <summary>
        /// Passing true skips the installed check. In either case the text shows the current user's
        /// name and the create button is collapsed; otherwise nothing changes.
        /// </summary>
        private void AdjustEmailText(bool forceOff = false)
        {
            if (forceOff || _configurationManager.IsEmailAccountInstalled())
            {
                var username = LoginManager.GetCurrentUser().Username;
                eMailTextBlock.Text = $"E-Mail-Konto {Environment.NewLine}{username}{Environment.NewLine} eingerichtet.";
                createEmailAccountButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Enabled when either radio button differs from the stored setting. For example, with
        /// calendar stored as on and checked, true == !true is false; with contacts stored as off
        /// but checked, true == !false is true, so the button turns on. A null IsChecked never
        /// equals a bool, so it counts as unchanged.
        /// </summary>
        private void AdjustApplyButton()
        {
            // must be called in UI thread
            applyButton.IsEnabled = (enableCalendarSync.IsChecked == !_configurationManager.CalendarSyncEnabled) ||
                                    (enableContactSync.IsChecked == !_configurationManager.ContactSyncEnabled);
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            AdjustApplyButton();
        }

        private void LightboxEnabledWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs each time the hidden window is shown. On the first start both syncs are
            // preselected as on, and the flag is cleared so this happens only once; after that the
            // radio buttons mirror the stored configuration.
            if (((LightboxEnabledWindow)sender).Visibility == Visibility.Visible)
            {
                if (FirstStart)
                {
                    FirstStart = false;
                    enableCalendarSync.IsChecked = true;
                    enableContactSync.IsChecked = true;
                }
                else
                {
                    enableCalendarSync.IsChecked = _configurationManager.CalendarSyncEnabled;
                    enableContactSync.IsChecked = _configurationManager.ContactSyncEnabled;
                }
                // Each disable button is set to the opposite of its enable partner so that the
                // pair stays consistent when the enable side is assigned in code.
                disableCalendarSync.IsChecked = !enableCalendarSync.IsChecked;
                disableContactSync.IsChecked = !enableContactSync.IsChecked;

                AdjustApplyButton();
                AdjustIconOpacity();
                AdjustEmailText();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link target as a new process. Marking the event handled stops WPF from
            // also trying to navigate inside the window.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
