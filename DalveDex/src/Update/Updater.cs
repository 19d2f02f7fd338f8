/*
 * Decides whether a newer Windows build exists and fetches it, in two HTTP steps. First, the
 * configured update URI returns a page whose first "target = '...'" value names an XML file.
 * Second, that file's Updates element lists entries with os, version and url attributes.
 * CheckForNewVersion and DownloadNewVersion each repeat both steps, so a download uses whatever
 * the server lists at that moment, not what an earlier check saw. Any non-200 response raises
 * UpdateCheckFailedException.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NLog;
using ZenleRo.Base;
using ZenleRo.Functional;
using ZenleRo.Network.Http;

namespace DalveDex.Update
{
    public class Updater : IUpdater
    {
        private class Update
        {
            public string Os { get; set; }
            public string Version { get; set; }
            public string Url { get; set; }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The lazy group stops at the first closing quote, so "target = 'a.xml' x = 'b'" captures
        /// only a.xml. The spaces around = must match exactly.
        /// </summary>
        private const string RedirectTargetRegex = "target = '(.*?)'";

        private readonly IHttpClient _httpClient;
        private readonly Uri _updateUri;
        private readonly Version _clientVersion;
        private const string Os = "Windows";

        public Updater(IHttpClient httpClient, Uri updateUri, Version clientVersion)
        {
            _clientVersion = Precondition.NotNull(clientVersion, "clientVersion");
            _updateUri = Precondition.NotNull(updateUri, "updateUri");
            _httpClient = Precondition.NotNull(httpClient, "httpClient");
        }

        private Uri ResolveUpdateFile()
        {
            Logger.Debug("Requesting redirect from {0}", _updateUri);
            var response = _httpClient.Execute(new Request(_updateUri, "GET", Headers.None, Content.None()));
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            // Only exactly 200 is accepted. Any other status, including other 2xx codes, ends the
            // check with UpdateCheckFailedException.
            if (response.StatusCode == 200)
            {
                Logger.Debug("Found redirection page");
                var match = Regex.Match(response.Content.ToUtf8String(), RedirectTargetRegex);
                if (match.Success)
                {
                    return new Uri(match.Groups[1].Value);
                }

                Logger.Error("Expected a target for the redirect, but found none");
                throw new UpdateCheckFailedException("Expected a target for the redirect, but found none");
            }

            Logger.Warn("Update check failed: Got {0} {1} from {2}", response.StatusCode, response.ReasonPhrase, _updateUri);
            throw new UpdateCheckFailedException(response.ReasonPhrase);
        }

        private Optional<Update> FindAvailableVersion(Uri updateFileUri)
        {
            Logger.Debug("Requesting update information from {0}", updateFileUri);
            var response = _httpClient.Execute(new Request(updateFileUri, "GET", Headers.None, Content.None()));
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            if (response.StatusCode == 200)
            {
                Logger.Trace("Loading XML");
                // Element("Updates") searches the children of the document's root element, so the
                // file needs a wrapping root element around Updates.
                var updatesElement = XElement.Load(response.Content.Stream).Element("Updates");
                foreach (var element in updatesElement.Elements())
                {
                    var definedOs = element.Attribute("os").Value;
                    // The first entry whose os attribute is exactly "Windows" wins; later entries
                    // are ignored, even if they carry higher versions.
                    if (definedOs == Os)
                    {
                        var version = element.Attribute("version").Value;
                        var url = element.Attribute("url").Value;
                        Logger.Debug("Found version {0} at {1}", version, url);
                        return Optional.Some(new Update
                        {
                            Os = definedOs,
                            Url = url,
                            Version = version
                        });
                    }
                }

                Logger.Debug("Found no update");
                return Optional.None<Update>();
            }

            Logger.Warn("Update check failed: Got {0} {1} from {2}", response.StatusCode, response.ReasonPhrase, updateFileUri);
            throw new UpdateCheckFailedException(response.ReasonPhrase);
        }

        public bool CheckForNewVersion()
        {
            var updateFileUri = ResolveUpdateFile();
            var latestAvailableVersion = FindAvailableVersion(updateFileUri);
            // None here means the XML listed no Windows entry, which is reported as no update.
            if (latestAvailableVersion.IsNone)
            {
                return false;
            }

            var serverVersion = new Version(latestAvailableVersion.Value.Version);
            // System.Version compares component by component as numbers. For example, client 1.2.0
            // against server "1.10" compares minor 2 < 10, so an update is reported.
            var updateAvailable = _clientVersion < serverVersion;

            Logger.Debug("Server version: {0}", serverVersion);
            Logger.Debug("Client version: {0}", _clientVersion);
            Logger.Debug("Update available: {0}", updateAvailable);
            return updateAvailable;
        }

        public string DownloadNewVersion()
        {
            var updateFileUri = ResolveUpdateFile();
            var latestAvailableVersion = FindAvailableVersion(updateFileUri).Value;
            // The extension is everything from the URL's last dot. A url ending in setup.exe gives
            // ".exe", so the download is saved as a fresh GUID-named .exe in the temp directory.
            var extension = latestAvailableVersion.Url.Substring(latestAvailableVersion.Url.LastIndexOf('.'));
            var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            Logger.Debug("Downloading update from {0} to {1}", latestAvailableVersion.Url, tempFile);
            var response = _httpClient.Execute(new Request(new Uri(latestAvailableVersion.Url), "GET", Headers.None, Content.None()));
            if (response.StatusCode != 200)
            {
                Logger.Warn("Update download failed: Got {0} {1} from {2}", response.StatusCode, response.ReasonPhrase, latestAvailableVersion.Url);
                throw new UpdateCheckFailedException(response.ReasonPhrase);
            }

            // The whole installer is held in memory before it is written. The temp file is left
            // for the caller and is not deleted here.
            File.WriteAllBytes(tempFile, response.Content.ToByteArray());
            Logger.Debug("Update download complete");
            return tempFile;
        }
    }
}
