/*
 * Sends a Request through HttpWebRequest and turns the reply into a Response whose body is fully
 * buffered in memory. Execute builds the platform request, routes each header through ApplyHeader,
 * and writes a body for methods other than GET and HEAD. It then reads back the status, body and
 * headers. HTTP error statuses come back as ordinary responses, while network-level failures
 * propagate as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ZenleRo.Base;

namespace ZenleRo.Network.Http
{
    /// <summary>
    /// Simple implementation of <see cref="IHttpClient"/> using <see cref="HttpWebRequest"/>.
    /// Sometimes you may wish to replace this implementation with one that uses external libraries.
    /// 
    /// Headers: when using apply via <see cref="Request"/>, some headers will be set to equivalent platform-specific values.
    /// </summary>
    public class DefaultHttpClient : IHttpClient
    {
        public Response Execute(Request request)
        {
            var webRequest = (HttpWebRequest) WebRequest.Create(request.Uri);
            webRequest.Method = request.Method;

            // Headers are applied in sequence order, so a later header with a property-mapped name
            // overwrites the earlier value.
            foreach (var header in request.Headers)
            {
                ApplyHeader(header, webRequest);
            }

            // HttpWebRequest refuses a request stream for GET and HEAD, so the body is skipped
            // there, even if Content is not empty.
            if (IsBodyAllowed(webRequest))
            {
                // Copies from the stream's current position, so wrapped-stream content already
                // read sends nothing. The length is set up front, as some runtimes send no body
                // for WebDAV methods such as PROPFIND without it.
                byte[] body = Streams.ToByteArray(request.Content.Stream);
                webRequest.ContentLength = body.Length;
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }

            HttpWebResponse webResponse;

            try
            {
                // GetResponse throws WebException for error statuses such as 404 or 500, as well
                // as for transport failures.
                webResponse = (HttpWebResponse) webRequest.GetResponse();
            }
            catch (WebException e)
            {
                // ProtocolError means the server did answer, so e.Response holds a real reply; a
                // 404 becomes a Response with StatusCode 404. Timeouts or connection failures are
                // rethrown with their original stack.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    webResponse = (HttpWebResponse) e.Response;
                }
                else
                {
                    throw;
                }
            }

            byte[] responseData;
            // The full body is copied into memory before the response stream is disposed, so the
            // returned content stays readable with no open connection behind it.
            using (var content = new MemoryStream())
            {
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    responseStream.CopyTo(content);
                    responseData = content.ToArray();
                }
            }

            var responseHeaders = new List<Header>();

            // One Header per distinct name; for a name sent several times, the collection indexer
            // returns the values joined with commas.
            foreach (string key in webResponse.Headers.AllKeys)
            {
                responseHeaders.Add(new Header(key, webResponse.Headers[key]));
            }

            // Casting the HttpStatusCode enum gives the numeric code, for example NotFound becomes
            // 404.
            return new Response((int) webResponse.StatusCode, webResponse.StatusDescription, Content.FromBytes(responseData), responseHeaders);
        }

        private bool IsBodyAllowed(HttpWebRequest webRequest)
        {
          // The comparison ignores case, so "get" or "Head" also count as bodiless.
          return !webRequest.Method.Equals("HEAD", StringComparison.InvariantCultureIgnoreCase) &&
            !webRequest.Method.Equals("GET", StringComparison.InvariantCultureIgnoreCase);
        }

        private void ApplyHeader(Header header, HttpWebRequest request)
        {
            // The switch matches names case-sensitively, so only these exact spellings reach the
            // dedicated properties that HttpWebRequest keeps for them; any other spelling or name
            // goes to the Headers collection.
            switch (header.Name)
            {
                case "User-Agent":
                    request.UserAgent = header.Value;
                    break;
                case "Referer":
                    request.Referer = header.Value;
                    break;
                case "If-Modified-Since":
                    // DateTime.Parse uses the current culture, and a value it cannot parse raises
                    // FormatException out of Execute.
                    request.IfModifiedSince = DateTime.Parse(header.Value);
                    break;
                case "Host":
                    request.Host = header.Value;
                    break;
                case "Date":
                    request.Date = DateTime.Parse(header.Value);
                    break;
                case "Expect":
                    request.Expect = header.Value;
                    break;
                case "Accept":
                    request.Accept = header.Value;
                    break;
                case "Content-Type":
                    request.ContentType = header.Value;
                    break;
                default:
                    request.Headers.Add(header.Name, header.Value);
                    break;
            }
        }
    }
}
