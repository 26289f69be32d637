// Stand-in for an address API (an address source of the address book), answering the two calls
// of RalreLin.Common.Services.AddressApiService from its data file:
//   GET  /status          -> the API's definition {"name", "authRequired"}
//   POST /entries/search  -> the entries matching the EntryFilter in the body: "text" contained
//                            (ignoring case) in any value of the entry, and each of "fields"
//                            ({"field": JSON path such as "address.town", "contains"}) in that field.
// When the data file says authRequired, a search without a bearer token gets 401.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddressApiServer
{
    public sealed class AddressApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private Thread _thread;

        public AddressApiServer(int port)
            : this(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddressApiData.json"))
        {
        }

        public AddressApiServer(int port, string dataFile)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile, Encoding.UTF8));
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
        }

        /// <summary>
        /// The base address the server answers on, ending with "/".
        /// </summary>
        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Write(context.Response, 500, new JObject { ["message"] = e.Message });
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;

            if (request.HttpMethod == "GET" && path == "/status")
            {
                Write(context.Response, 200, new JObject
                {
                    ["name"] = _data["name"],
                    ["authRequired"] = _data["authRequired"]
                });
            }
            else if (request.HttpMethod == "POST" && path == "/entries/search")
            {
                if ((bool?)_data["authRequired"] == true
                    && !(request.Headers["Authorization"] ?? string.Empty).StartsWith("Bearer "))
                {
                    Write(context.Response, 401, new JObject { ["message"] = "Sign-in required." });
                    return;
                }

                JObject filter;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    filter = JObject.Parse(reader.ReadToEnd());
                }

                var found = ((JArray)_data["entries"]).Children<JObject>().Where(e => Matches(e, filter));
                Write(context.Response, 200, new JArray(found));
            }
            else
            {
                Write(context.Response, 404, new JObject { ["message"] = "No such resource: " + path });
            }
        }

        private static bool Matches(JObject entry, JObject filter)
        {
            var text = (string)filter["text"];
            if (!string.IsNullOrWhiteSpace(text)
                && !entry.Descendants().OfType<JValue>().Any(v => Contains(v, text)))
            {
                return false;
            }

            var fields = filter["fields"] as JArray ?? new JArray();
            return fields.All(f => Contains(entry.SelectToken((string)f["field"] ?? string.Empty) as JValue, (string)f["contains"] ?? string.Empty));
        }

        private static bool Contains(JValue value, string text)
        {
            return value?.Value != null
                && value.Value.ToString().IndexOf(text.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private static void Write(HttpListenerResponse response, int status, JToken body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
