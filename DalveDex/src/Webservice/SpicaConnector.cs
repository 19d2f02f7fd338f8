/*
 * Checks a username and password against a CalDAV server by sending a PROPFIND with HTTP Basic
 * authentication to a URL built from a template, optionally adding a fixed User-Agent header. Only
 * the status code decides the result; the response body is ignored.
 */
using System;
using System.Collections.Generic;
using NLog;
using ZenleRo.Base;
using ZenleRo.Functional;
using ZenleRo.Network.Http;

namespace DalveDex.Webservice
{
    public class SpicaConnector : ISpicaConnector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IHttpClient _httpClient;
        private readonly string _spicaCalDavUrlTemplate;
        private readonly Optional<string> _userAgent;

        public SpicaConnector(IHttpClient httpClient, string spicaCalDavUrlTemplate, Optional<string> userAgent)
        {
            _userAgent = Precondition.NotNull(userAgent, "userAgent");
            _httpClient = Precondition.NotNull(httpClient, "httpClient");
            _spicaCalDavUrlTemplate = Precondition.NotNull(spicaCalDavUrlTemplate, "spicaCalDavUrlTemplate");
        }

        public bool CanLogin(string username, string password)
        {
            if (username == null) throw new ArgumentNullException("username");
            if (password == null) throw new ArgumentNullException("password");

            // Every {{USERNAME}} placeholder in the template is replaced with the username as
            // given.
            var url = new Uri(_spicaCalDavUrlTemplate.Replace("{{USERNAME}}", username));
            var headers = new List<Header> {new BasicAuthenticationHeader(username, password)};
            if (_userAgent.IsSome) {
                headers.Add(new Header("User-Agent", _userAgent.Value));
            }
            Logger.Debug("Trying to log in {0}", username);

            var response = _httpClient.Execute(new Request(url, "PROPFIND", headers, Content.None()));
            Logger.Debug("Got {0} {1}", response.StatusCode, response.ReasonPhrase);
            // Integer division groups status codes by hundreds: 207 Multi-Status gives 2 and
            // succeeds, while 401 gives 4 and fails.
            return response.StatusCode / 100 == 2;
        }
    }
}
