/*
 * Gives each test its own DAV server over a temporary data folder, together with the URLs that
 * point at it. The constructor picks a free port, writes the users file and folder layout, and
 * then starts the server. Dispose stops the server and deletes the whole folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace DalveDex.Tests
{
    /// <summary>
    /// Starts stubs/DavServer in-process on a free port over a fresh data folder with the user
    /// "anna" (password "secret"), a calendar "home", a read-only calendar "holidays" and an empty
    /// address book.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public const string User = "anna";
        public const string Password = "secret";

        private readonly DavServer.Server _server;

        public TestServer()
        {
            // Port 0 asks the OS for a free port; the listener is stopped so the server can bind
            // that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Data = Path.Combine(Path.GetTempPath(), "davserver-" + Guid.NewGuid());
            // The users file holds one user:password line.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Data).FullName, "users"), User + ":" + Password);
            Directory.CreateDirectory(Path.Combine(UserFolder, "calendars", "home"));
            Directory.CreateDirectory(Path.Combine(UserFolder, "calendars", "holidays"));
            // An empty .readonly file in a calendar folder is what marks that calendar as
            // read-only.
            File.WriteAllText(Path.Combine(UserFolder, "calendars", "holidays", ".readonly"), "");
            Directory.CreateDirectory(Path.Combine(UserFolder, "addressBooks", "default"));
            Directory.CreateDirectory(Path.Combine(Data, "www"));

            _server = new DavServer.Server(Port, Data);
            _server.Start();
        }

        public int Port { get; }

        public string Data { get; }

        public string UserFolder => Path.Combine(Data, "principals", User);

        public string Root => "http://127.0.0.1:" + Port + "/spica-xdav";

        public Uri CalendarsUri => new Uri(Root + "/principals/" + User + "/calendars/");

        public Uri AddressBookUri => new Uri(Root + "/principals/" + User + "/addressBooks/default/");

        public void Dispose()
        {
            _server.Dispose();
            // The server is disposed before the recursive delete of its data folder.
            Directory.Delete(Data, true);
        }
    }
}
