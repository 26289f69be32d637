// Stand-in for the Lex legal database's API, answering every request of RalreLin.Common's Lex API
// client (LexApiService, LexApiRestFactory, AuthenticationContext) from its data file of acts:
//   POST /api/auth/token                      sign-in (SignIn)
//   GET|POST /api/oauth/authorize             the browser sign-in page (SignIn)
//   POST /api/documents/search                the documents search (DocumentsSearch)
//   GET  /api/documents/events?nros=...       changes of documents (DocumentsSearch)
//   GET  /api/documents/{nro}/docx|pdf        the document's files (DocumentFiles)
// Every request but the sign-in needs a bearer token the sign-in gave, else 401. Only 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ApiServers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LexApiServer
{
    /// <summary>
    /// The constructor loads LexApiData.json from the application folder, gives its user to SignIn
    /// and the LexData to DocumentsSearch. Answer runs on the listener's thread and routes by the
    /// path after /api/ in a fixed order: token and authorize come before the bearer check, then
    /// search, events and files. A file request reads the version query value, which is 0 when
    /// absent or unparsable and then picks the version in force today. It answers 404 when the
    /// document or its content is missing.
    /// </summary>
    public sealed class LexApiServer : IDisposable
    {
        private static readonly Regex FilePath = new Regex(@"^documents/(?<nro>\d+)/(?<format>docx|pdf)$");

        private readonly ApiListener _listener;
        private readonly LexData _data;
        private readonly SignIn _signIn;
        private readonly DocumentsSearch _search;

        public LexApiServer(int port)
        {
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LexApiData.json");
            _data = new LexData(Parse(File.ReadAllText(dataFile, Encoding.UTF8)));
            _signIn = new SignIn(_data.User);
            _search = new DocumentsSearch(_data);
            ApiUrl = "http://127.0.0.1:" + port + "/api/";
            _listener = new ApiListener(ApiUrl, Answer);
        }

        /// <summary>
        /// The API's base address (for the LexApiUrl setting), ending with "/".
        /// </summary>
        public string ApiUrl { get; }

        public void Start()
        {
            _listener.Start();
        }

        public void Dispose()
        {
            _listener.Dispose();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.Substring("/api/".Length);

            if (path == "auth/token" && request.HttpMethod == "POST")
            {
                var answer = _signIn.Token(ReadJson(request), out var status);
                ApiListener.WriteJson(response, status, answer);
                return;
            }

            if (path == "oauth/authorize")
            {
                _signIn.Authorize(request, response);
                return;
            }

            if (!_signIn.IsSignedIn(request.Headers["Authorization"]))
            {
                ApiListener.WriteJson(response, 401, new JObject { ["message"] = "Sign-in required." });
                return;
            }

            var file = FilePath.Match(path);
            if (path == "documents/search" && request.HttpMethod == "POST")
            {
                ApiListener.WriteJson(response, 200, _search.Search(ReadJson(request)));
            }
            else if (path == "documents/events" && request.HttpMethod == "GET")
            {
                ApiListener.WriteJson(response, 200, _search.Events(request.QueryString));
            }
            else if (file.Success && request.HttpMethod == "GET")
            {
                long.TryParse(request.QueryString["version"], out var version);
                var found = _data.Find(long.Parse(file.Groups["nro"].Value));
                var content = found == null ? null : (string)_data.ChooseVersion(found, version, null)?["content"];

                if (content == null)
                {
                    ApiListener.WriteJson(response, 404, new JObject { ["message"] = "No such document." });
                    return;
                }

                var docx = file.Groups["format"].Value == "docx";
                var bytes = docx ? DocumentFiles.Docx(content) : DocumentFiles.Pdf(content);
                response.ContentType = docx ? "application/vnd.openxmlformats-officedocument.wordprocessingml.document" : "application/pdf";
                ApiListener.Write(response, 200, bytes);
            }
            else
            {
                ApiListener.WriteJson(response, 404, new JObject { ["message"] = "No such resource: " + path });
            }
        }

        private static JObject ReadJson(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : Parse(text);
            }
        }

        /// <summary>
        /// Dates stay the yyyy-MM-dd strings they are written as.
        /// </summary>
        private static JObject Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
