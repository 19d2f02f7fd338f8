/*
 * Runs the login dialog. A click on login first checks whether the sync engine is still syncing
 * and purging; if so, an info lightbox is shown. Otherwise, a username without "@" gets
 * EmailSuffix appended, and the credentials go to LoginManager. On success the window hides and
 * SettingsWindow opens with FirstStart set. A LoginFailedException or WebException instead reveals
 * one of two error blocks. Closing only hides the window, so the same instance can be reused after
 * ClearCredentials.
 */
using NLog;
using DalveDex.Credential;
using DalveDex.Lightbox;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalveDex.Ui {
    public partial class LoginWindow : LightboxEnabledWindow {

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public String EmailSuffix;
        public ILoginManager LoginManager { get; set; }
        public DalveDex.Sync.Engine.ISyncEngine SyncEngine;
        public SettingsWindow SettingsWindow { get; set; }
        public Version SoftwareVersion { get; set; }

        public LoginWindow() {
            InitializeComponent();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e) {
            Logger.Trace("User clicked the 'login' button");
            // Both error blocks are hidden up front so a message from the previous attempt does
            // not linger next to the new result.
            Darbox_Meldung.Visibility = System.Windows.Visibility.Hidden;
            Darbox_ServerError.Visibility = System.Windows.Visibility.Hidden;


            // A null SyncEngine skips this check and login proceeds directly.
            if (SyncEngine != null && SyncEngine.IsSyncAndPurging) {
                this.ShowLightbox("Bitte warten Sie, bis die Synchronisierung des abgemeldeten Accounts abgeschlossen ist.",
                                         "Synchronisierung im Gange",
                                         LightBoxDialogStyle.Info,
                                         "OK");
            } else {
                try {
                    String username = usernameField.Text;
                    // An "@" anywhere in the input counts as a full address, so no suffix is
                    // added.
                    if (!username.Contains("@")) {
                        username = username + EmailSuffix;
                    }
                    LoginManager.Login(username, passwordField.Password);

                    VisualStateManager.GoToState(usernameField, "Valid", true);
                    VisualStateManager.GoToState(passwordField, "Valid", true);
                    this.Hide();

                    // FirstStart is set before Show is called.
                    SettingsWindow.FirstStart = true;
                    SettingsWindow.Show();
                } catch (LoginFailedException) {
                    Logger.Debug("Login failed");
                    Darbox_Meldung.Visibility = System.Windows.Visibility.Visible;
                    usernameField.Focus();
                    VisualStateManager.GoToState(usernameField, "InvalidFocused", true);
                    VisualStateManager.GoToState(passwordField, "InvalidFocused", true);
                } catch (WebException) {
                    Logger.Debug("Server Error");
                    Darbox_ServerError.Visibility = System.Windows.Visibility.Visible;
                    usernameField.Focus();
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // If the label text has no "{VERSION}" placeholder, Replace leaves it unchanged; a
            // null SoftwareVersion throws here.
            VersionLabel.Text = VersionLabel.Text.Replace("{VERSION}", SoftwareVersion.ToString());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.Hide();
            // Cancelling the close keeps the window object alive, so it can be shown again later
            // instead of being recreated.
            e.Cancel = true;
        }

        /// <summary>
        /// Enable or disable the login button depending on the username and password.
        /// </summary>
        private void emailAddressOrPassword_TextChanged(object sender, RoutedEventArgs e) {
            // The button reference can still be null if this event fires while the XAML content is
            // being loaded.
            if (this.loginButton != null) {
                loginButton.IsEnabled = !string.IsNullOrWhiteSpace(usernameField.Text) && !string.IsNullOrWhiteSpace(passwordField.Password);
            }
        }

        /// <summary>
        /// Help label
        /// </summary>
        private void HelpLabel_Clicked(object sender, MouseButtonEventArgs e) {
            Logger.Trace("User clicked the 'help' label");
            Process.Start("https://www.mailportal.example/service/redir/emailcenter_sync_client_hilfe.htm");
        }

        /// <summary>
        /// Imprint label
        /// </summary>
        private void ImprintLabel_Clicked(object sender, MouseButtonEventArgs e) {
            Logger.Trace("User clicked the 'imprint' label");
            Process.Start("https://www.mailportal.example/service/redir/emailcenter_sync_client_impressum.htm");

        }

        /**
         * (Re-)Sets the username and password
         */
        public void ClearCredentials() {
            usernameField.Text = "";
            passwordField.Password = "";
        }

        /**
         * MouseEnter event for link labels
         */
        void TextBlock_MouseEnter(object sender, MouseEventArgs e) {
            ((TextBlock)sender).TextDecorations = TextDecorations.Underline;
        }

        /**
         * MouseLeave event for link labels
         */
        void TextBlock_MouseLeave(object sender, MouseEventArgs e) {
            ((TextBlock)sender).TextDecorations = null;
        }
    }
}
