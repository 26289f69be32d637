// Part of the stand-ins for the Lex legal database's API and for an address API (compiled into
// both servers): the HttpListener loop on 127.0.0.1 that hands each request to the server's own
// answer, and the writing of its JSON or byte answers.
using System;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServers
{
    /// <summary>
    /// Start opens the listener and a background thread that serves requests one at a time until
    /// Dispose closes the listener, which ends the loop; an exception from the answer becomes a 500
    /// JSON message.
    /// </summary>
    internal sealed class ApiListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Action<HttpListenerContext> _answer;
        private Thread _thread;

        public ApiListener(string url, Action<HttpListenerContext> answer)
        {
            _answer = answer;
            _listener.Prefixes.Add(url);
        }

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
                    _answer(context);
                }
                catch (Exception e)
                {
                    WriteJson(context.Response, 500, new JObject { ["message"] = e.Message });
                }
            }
        }

        public static void WriteJson(HttpListenerResponse response, int status, JToken body)
        {
            response.ContentType = "application/json; charset=utf-8";
            Write(response, status, Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));
        }

        public static void Write(HttpListenerResponse response, int status, byte[] bytes)
        {
            response.StatusCode = status;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
