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
using ApiServers;
using Newtonsoft.Json.Linq;

namespace AddressApiServer
{
    public sealed class AddressApiServer : IDisposable
    {
        private readonly ApiListener _listener;
        private readonly JObject _data;

        public AddressApiServer(int port)
            : this(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddressApiData.json"))
        {
        }

        public AddressApiServer(int port, string dataFile)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile, Encoding.UTF8));
            Url = "http://127.0.0.1:" + port + "/";
            _listener = new ApiListener(Url, Answer);
        }

        /// <summary>
        /// The base address the server answers on, ending with "/".
        /// </summary>
        public string Url { get; }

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
            var path = request.Url.AbsolutePath;

            if (request.HttpMethod == "GET" && path == "/status")
            {
                ApiListener.WriteJson(context.Response, 200, new JObject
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
                    ApiListener.WriteJson(context.Response, 401, new JObject { ["message"] = "Sign-in required." });
                    return;
                }

                JObject filter;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    filter = JObject.Parse(reader.ReadToEnd());
                }

                var found = ((JArray)_data["entries"]).Children<JObject>().Where(e => Matches(e, filter));
                ApiListener.WriteJson(context.Response, 200, new JArray(found));
            }
            else
            {
                ApiListener.WriteJson(context.Response, 404, new JObject { ["message"] = "No such resource: " + path });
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
    }
}
