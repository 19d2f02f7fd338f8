// Stand-in for the provider's CalDAV/CardDAV server, which can't be had here.
// Usage: DavServer <port> <data folder>; it serves http://127.0.0.1:<port>/ until Enter is pressed.
using System;

namespace DavServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = new Server(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/, press Enter to stop", args[1], args[0]);
                Console.ReadLine();
            }
        }
    }
}
