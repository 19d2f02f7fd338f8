// Stand-in for the provider's CalDAV/CardDAV server, which can't be had here: a small WebDAV server
// on 127.0.0.1 that answers what the tray program's clients send and read.
//
// The data folder holds:
//   users                            one "user:password" line per account (Basic auth, 401 otherwise)
//   principals/{user}/calendars/{c}/ one folder per calendar with its *.ics events; an optional file
//                                    .displayname holds its name, a file .readonly grants only "read"
//   principals/{user}/addressBooks/default/   the address book with its *.vcf contacts
//   www/                             plain files served by GET without auth (update pages, setup file)
// Every path from "/principals/" on is mapped into the data folder, whatever comes before it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DavServer
{
    public class Server : IDisposable
    {
        private static readonly XNamespace Dav = "DAV:";
        private const string PrincipalsSegment = "/principals/";

        private readonly string _dataFolder;
        private readonly HttpListener _listener = new HttpListener();

        public Server(int port, string dataFolder)
        {
            _dataFolder = Path.GetFullPath(dataFolder);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                var index = path.IndexOf(PrincipalsSegment, StringComparison.Ordinal);
                if (index < 0)
                {
                    ServeFile(response, Path.Combine(_dataFolder, "www", path.TrimStart('/')));
                }
                else if (!IsAuthorized(context.Request))
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"DavServer\"");
                }
                else
                {
                    var local = Path.Combine(_dataFolder, path.Substring(index + 1).TrimEnd('/'));
                    HandleDav(context.Request, response, path, local);
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Write(response, e.Message);
            }

            response.Close();
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal))
            {
                return false;
            }

            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            return File.ReadAllLines(Path.Combine(_dataFolder, "users")).Contains(credentials);
        }

        private void HandleDav(HttpListenerRequest request, HttpListenerResponse response, string path, string local)
        {
            var isFile = File.Exists(local);
            if (!isFile && !Directory.Exists(local) && request.HttpMethod != "PUT")
            {
                // A user of the list without a data folder is the server's own fault.
                var user = path.Substring(path.IndexOf(PrincipalsSegment, StringComparison.Ordinal) + PrincipalsSegment.Length).Split('/')[0];
                response.StatusCode = Directory.Exists(Path.Combine(_dataFolder, "principals", user)) ? 404 : 500;
                return;
            }

            var writable = !IsReadOnly(isFile || request.HttpMethod == "PUT" ? Path.GetDirectoryName(local) : local);
            switch (request.HttpMethod)
            {
                // PROPFIND here ignores the Depth header and the request body: a folder always
                // lists itself and its direct children, and each entry always carries the same
                // fixed set of properties. A WebDAV server instead returns only the resource
                // itself for Depth 0 and returns only the properties that were asked for.
                case "PROPFIND":
                    response.StatusCode = 207;
                    var parent = path.EndsWith("/") || isFile ? path : path + "/";
                    var entries = new[] { Entry(path, local) };
                    if (!isFile)
                    {
                        entries = entries.Concat(Directory.GetFileSystemEntries(local)
                            .Where(e => !Path.GetFileName(e).StartsWith("."))
                            .OrderBy(e => e)
                            .Select(e => Entry(parent + Path.GetFileName(e) + (Directory.Exists(e) ? "/" : ""), e))).ToArray();
                    }

                    Write(response, new XElement(Dav + "multistatus", entries).ToString());
                    break;
                case "GET":
                    ServeFile(response, local);
                    break;
                case "PUT":
                    if (!writable || !Directory.Exists(Path.GetDirectoryName(local)))
                    {
                        response.StatusCode = writable ? 409 : 403;
                        return;
                    }

                    response.StatusCode = isFile ? 204 : 201;
                    using (var file = File.Create(local))
                    {
                        request.InputStream.CopyTo(file);
                    }

                    response.AddHeader("ETag", ETag(local));
                    break;
                case "DELETE":
                    response.StatusCode = writable ? 204 : 403;
                    if (writable)
                    {
                        File.Delete(local);
                    }

                    break;
                // PROPPATCH here reads only the first DAV displayname in the body and ignores
                // every other property. If the body has no displayname, First throws and the
                // request ends with 500. The 207 reply holds just the href, with no propstat,
                // whereas a WebDAV server reports a status for each property.
                case "PROPPATCH":
                    var displayName = XElement.Load(request.InputStream).Descendants(Dav + "displayname").First().Value;
                    File.WriteAllText(Path.Combine(local, ".displayname"), displayName);
                    response.StatusCode = 207;
                    Write(response, new XElement(Dav + "multistatus", new XElement(Dav + "response", new XElement(Dav + "href", path))).ToString());
                    break;
                default:
                    response.StatusCode = 405;
                    break;
            }
        }

        private XElement Entry(string href, string local)
        {
            var isDirectory = Directory.Exists(local);
            var resourceType = new XElement(Dav + "resourcetype");
            if (isDirectory)
            {
                resourceType.Add(new XElement(Dav + "collection"));
                var parentName = Path.GetFileName(Path.GetDirectoryName(local));
                if (parentName == "calendars")
                {
                    resourceType.Add(new XElement(XName.Get("calendar", "urn:ietf:params:xml:ns:caldav")));
                }
                else if (parentName == "addressBooks")
                {
                    resourceType.Add(new XElement(XName.Get("addressbook", "urn:ietf:params:xml:ns:carddav")));
                }
            }

            var nameFile = Path.Combine(local, ".displayname");
            var displayName = File.Exists(nameFile) ? File.ReadAllText(nameFile) : Path.GetFileName(local);
            var privileges = IsReadOnly(isDirectory ? local : Path.GetDirectoryName(local)) ? new[] { "read" } : new[] { "all" };
            var lastModified = isDirectory ? Directory.GetLastWriteTimeUtc(local) : File.GetLastWriteTimeUtc(local);

            return new XElement(Dav + "response",
                new XElement(Dav + "href", href),
                new XElement(Dav + "propstat",
                    new XElement(Dav + "prop",
                        new XElement(Dav + "displayname", displayName),
                        new XElement(Dav + "getetag", isDirectory ? "\"" + lastModified.Ticks + "\"" : ETag(local)),
                        resourceType,
                        new XElement(Dav + "current-user-privilege-set",
                            privileges.Select(p => new XElement(Dav + "privilege", new XElement(Dav + p)))),
                        new XElement(Dav + "getlastmodified", lastModified.ToString("r"))),
                    new XElement(Dav + "status", "HTTP/1.1 200 OK")));
        }

        private static bool IsReadOnly(string folder)
        {
            return File.Exists(Path.Combine(folder, ".readonly"));
        }

        private static string ETag(string file)
        {
            using (var md5 = MD5.Create())
            {
                return "\"" + BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "") + "\"";
            }
        }

        private static void ServeFile(HttpListenerResponse response, string file)
        {
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }

            response.AddHeader("ETag", ETag(file));
            var bytes = File.ReadAllBytes(file);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void Write(HttpListenerResponse response, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = "application/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
