using System;
using System.IO;
using DalveDex.Configuration;
using DalveDex.Credential;
using DalveDex.Outlook;
using DalveDex.Sync.Converter;
using DalveDex.Sync.Engine;
using DalveDex.Tracking;
using DalveDex.Webservice;
using Microsoft.Office.Interop.Outlook;
using ValtaNex;
using ZenleRo.Functional;
using ZenleRo.Network.Http;

namespace DalveDex.Tests
{
    /// <summary>
    /// The tray program's classes joined as the TrayGui constructor and _buildSyncEngine join them,
    /// with the server URLs pointed at a <see cref="TestServer"/>, the application folder at a temp
    /// folder and a fresh Outlook stand-in.
    /// </summary>
    public sealed class TrayProgram : IDisposable
    {
        public const string UserAgent = "DalveDex Outlook (1.0.0.0)";

        public TrayProgram()
        {
            OutlookStandIn.Reset();
            Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tray-" + Guid.NewGuid())).FullName;
            HttpClient = new DefaultHttpClient();
            var spicaClient = new SpicaConnector(HttpClient, Server.Root + "/principals/{{USERNAME}}/calendars/", Optional.Some(UserAgent));
            OutlookManager = new OutlookManager();
            EmailAccountManager = new OutlookEmailAccountManager("imap.provider.test", "smtp.provider.test", OutlookManager);
            CredentialsStore = new CredentialsStore(Folder);
            ConfigurationStore = new ConfigurationStore(Folder);
            OutlookConnector = new OutlookConnector(Folder, "DalveDex");
            LoginManager = new LoginManager(CredentialsStore, spicaClient);
            ConfigurationManager = new ConfigurationManager(ConfigurationStore, LoginManager, new AteClientIdFactory(), EmailAccountManager, OutlookConnector);
            OutlookConnector.Logon();
        }

        public TestServer Server { get; } = new TestServer();

        public string Folder { get; }

        public IHttpClient HttpClient { get; }

        internal OutlookManager OutlookManager { get; }

        public OutlookEmailAccountManager EmailAccountManager { get; }

        public CredentialsStore CredentialsStore { get; }

        public ConfigurationStore ConfigurationStore { get; }

        public OutlookConnector OutlookConnector { get; }

        public LoginManager LoginManager { get; }

        public ConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// Logs the test user in and builds the sync engine as _buildSyncEngine does, without
        /// starting its timer or a first sync; the calendars URL is the server's unless given.
        /// </summary>
        public SyncEngine BuildSyncEngine(string password = TestServer.Password, Uri calendarsUri = null)
        {
            LoginManager.Login(TestServer.User, TestServer.Password);
            var user = LoginManager.GetCurrentUser();
            var userAgent = Optional.Some(UserAgent);
            ICalDavClient calDavClient = new RetryingCalDavClient(
                new CalDavClient(calendarsUri ?? Server.CalendarsUri, user.Username, password, HttpClient, userAgent), 4);
            ICardDavClient cardDavClient = new RetryingCardDavClient(
                new CardDavClient(Server.AddressBookUri, user.Username, password, HttpClient, userAgent), 4);
            return new SyncEngine(ConfigurationManager, OutlookConnector, cardDavClient, calDavClient,
                new XDavCalendarSyncItemFactory(OutlookConnector.GetOutlookVersion()));
        }

        public void Dispose()
        {
            OutlookConnector.Logoff();
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
