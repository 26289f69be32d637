/*
 * Builds the HttpWebRequests for the Lex API. Each public method passes a relative path and an
 * HTTP method to Create, which puts the configured API address in front and adds the access token
 * through JsonRequest. The token is read from the authentication context on every call, so each
 * request carries the token that is current when it is created.
 */
using System;
using System.Net;
using RalreLin.Common.Authentication;
using RalreLin.Common.Extensions;
using RalreLin.Common.Links;
using RalreLin.Common.Properties;

namespace RalreLin.Common.Services.LexApi.Rest
{
    public class LexApiRestFactory : ILexApiRestFactory
    {
        private readonly IAuthenticationContext _authenticationContext;

        public LexApiRestFactory(IAuthenticationContext authenticationContext)
        {
            _authenticationContext = authenticationContext;
        }

        public HttpWebRequest CreateDocumentsRequest()
        {
            var request = Create("documents/search", "POST");
            request.ContentType = "application/json; charset=utf-8";
            return request;
        }

        public HttpWebRequest CreateEventsRequest(string parameters)
        {
            return Create("documents/events" + parameters, "GET");
        }

        public HttpWebRequest CreateDocxDocumentRequest(Link link)
        {
            return Create(FilePath(link, "docx"), "GET");
        }

        public HttpWebRequest CreatePdfDocumentRequest(Link link)
        {
            return Create(FilePath(link, "pdf"), "GET");
        }

        private static string FilePath(Link link, string format)
        {
            // The nro is escaped for use in a path, and a missing nro leaves that segment empty.
            // Nro 123 with version 4 gives documents/123/docx?version=4.
            return $"documents/{Uri.EscapeDataString(link.Nro ?? string.Empty)}/{format}?version={link.Version}";
        }

        private HttpWebRequest Create(string path, string method)
        {
            return JsonRequest.Create(Settings.Default.LexApiUrl.WithTrailingSlash() + path, method, _authenticationContext.AccessToken);
        }
    }
}
