using System;
using System.Net;
using System.Windows;
using NLog;
using DalveDex.Credential;
using DalveDex.Lightbox;
using DalveDex.Sync.Engine;

namespace DalveDex.Ui
{
    public partial class CredentialInput
    {
        private ISyncEngine _syncEngine;
        private readonly SettingsWindow _settingsWindow;
        private readonly string _emailSuffix;
        private readonly ILoginManager _loginManager;
        private readonly EventHandler _closeOnLogout;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        public CredentialInput(string currentUsername, ISyncEngine syncEngine, string emailSuffix, ILoginManager loginManager, SettingsWindow settingsWindow)
        {
            InitializeComponent();
            _syncEngine = syncEngine;
            // Syncing stays paused while the dialog is open.
            _syncEngine.Enabled = false;
            _syncEngine.DisablePeriodicSync();
            _emailSuffix = emailSuffix;
            _loginManager = loginManager;
            _closeOnLogout = (sender, e) => Close();
            _loginManager.BeforeLogout += _closeOnLogout;
            _settingsWindow = settingsWindow;
            usernameTextBox.Text = currentUsername;
            usernameTextBox.Focus();
        }
        
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Trace("User confirmed new credentials.");
            try
            {
                var username = usernameTextBox.Text;
                if (username.EndsWith(_emailSuffix))
                {
                    // Only an exact trailing suffix is removed: with suffix "@x", "user@x" logs in
                    // as "user". Other input is passed unchanged.
                    username = username.Substring(0, username.Length - _emailSuffix.Length);
                }
                _loginManager.Login(username, passwordTextBox.Password);
                // The login has built a new engine with the new credentials and handed it to the
                // settings window; the old engine stays paused.
                _syncEngine = _settingsWindow.SyncEngine;
                _syncEngine.Enabled = true;
                _syncEngine.StartSync();
                this.Close();
            }
            catch (LoginFailedException)
            {
                Logger.Debug("Login failed");
                this.Hide();
                _settingsWindow.ShowLightbox("Login fehlgeschlagen. Bitte überprüfen Sie " +
                    "E-Mail-Adresse und Passwort.", "DalveDex", 
                    LightBoxDialogStyle.Warning, "OK");
                // The handler only returns once the reopened dialog closes, so each retry runs
                // nested inside this failed attempt.
                this.ShowDialog();
                usernameTextBox.Focus();
            }
            catch (WebException)
            {
                // The server was not reached, so the credentials were never judged.
                Logger.Debug("Server Error");
                this.Hide();
                _settingsWindow.ShowLightbox("Der Server ist derzeit nicht erreichbar. Bitte versuchen Sie es " +
                    "später erneut.", "DalveDex",
                    LightBoxDialogStyle.Warning, "OK");
                this.ShowDialog();
                usernameTextBox.Focus();
            }
        }
        
        private void Window_Closed(object sender, EventArgs e)
        {
            // This runs on every close (OK, cancel, or the logout-triggered close), so syncing is
            // always resumed: on the engine the dialog paused, or after a login on the new one.
            // The closed dialog stops listening for a logout.
            _loginManager.BeforeLogout -= _closeOnLogout;
            _syncEngine.Enabled = true;
            _syncEngine.EnablePeriodicSync();
        }
        
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
