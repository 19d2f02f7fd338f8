/*
 * Tracks the application's login state. Login asks the SPICA connector to verify a username and
 * password, persists them through the credentials store on success, and raises OnLogin. Later
 * queries read the stored credentials lazily and cache them. Every Store or Delete is followed by
 * cache invalidation, so the next read reloads from the store. Logout raises BeforeLogout while
 * the credentials still exist, deletes them, then raises UserLoggedOut.
 */
using System;
using NLog;
using ZenleRo.Functional;
using DalveDex.Webservice;

namespace DalveDex.Credential
{
    public class LoginManager : ILoginManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ICredentialsStore _credentialsStore;
        private readonly ISpicaConnector _spicaConnector;
        /// <summary>
        /// Outer None means the store has not been read yet. Some(None) means it was read and held
        /// no credentials, so repeated IsLoggedIn calls do not reread the file.
        /// </summary>
        private Optional<Optional<Credentials>> _cachedCredentials = Optional.None<Optional<Credentials>>();

        public LoginManager(ICredentialsStore credentialsStore, ISpicaConnector spicaConnector)
        {
            if (credentialsStore == null) throw new ArgumentNullException("credentialsStore");
            if (spicaConnector == null) throw new ArgumentNullException("spicaConnector");

            _credentialsStore = credentialsStore;
            _spicaConnector = spicaConnector;
        }

        public event EventHandler OnLogin;
        public event EventHandler BeforeLogout;
        public event EventHandler UserLoggedOut;

        private Optional<Credentials> GetCredentials()
        {
            if (_cachedCredentials.IsNone) {
                Logger.Trace("Cache miss, loading credentials");
                _cachedCredentials = Optional.Some(_credentialsStore.Load());
            }
            return _cachedCredentials.Value;
        }

        public bool IsLoggedIn()
        {
            return GetCredentials().IsSome;
        }

        public void Login(string username, string password)
        {
            if (username == null) throw new ArgumentNullException("username");
            if (password == null) throw new ArgumentNullException("password");

            Logger.Debug("Logging in as {0}", username);
            // The remote check comes first, so a rejected login throws without touching the stored
            // credentials.
            if (!_spicaConnector.CanLogin(username, password)) {
                Logger.Debug("SPICA says no!");
                throw new LoginFailedException();
            }
            Logger.Debug("Login successful, storing credentials");
            _credentialsStore.Store(new Credentials(username, password));
            // The cache is cleared rather than filled, so the next GetCredentials reads back what
            // the store actually persisted.
            InvalidateCache();
            if (OnLogin != null) {
                Logger.Trace("Firing login event");
                OnLogin(this, EventArgs.Empty);
            }
        }

        private void InvalidateCache()
        {
            Logger.Trace("Invalidating cache");
            _cachedCredentials = Optional.None<Optional<Credentials>>();
        }

        public Credentials GetCurrentUser()
        {
            var userCredentials = GetCredentials();
            if (userCredentials.IsNone) {
                throw new InvalidOperationException("No user logged in");
            }

            return userCredentials.Value;
        }

        public void Logout()
        {
            // When nobody is logged in, Logout does nothing and raises no events.
            if (IsLoggedIn()) {
                Logger.Debug("Log out");
                // BeforeLogout fires before deletion, so its handlers can still call
                // GetCurrentUser.
                if (BeforeLogout != null) {
                    Logger.Trace("Firing before-logout event");
                    BeforeLogout(this, EventArgs.Empty);
                }
                Logger.Debug("Deleting credentials");
                _credentialsStore.Delete();
                InvalidateCache();
                if (UserLoggedOut != null) {
                    Logger.Trace("Firing logout event");
                    UserLoggedOut(this, EventArgs.Empty);
                }
            }
        }
    }
}
