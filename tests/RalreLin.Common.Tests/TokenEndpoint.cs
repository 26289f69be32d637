using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// A loopback listener answering the sign-in requests of one test with fixed status and
    /// body, and recording the request bodies. Settings.LexApiUrl points at it while it lives.
    /// </summary>
    internal sealed class TokenEndpoint : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        private readonly string _previousUrl;
        private readonly int _status;
        private readonly string _answer;

        public string LastRequest { get; private set; }

        public TokenEndpoint(int status, string answer)
        {
            _status = status;
            _answer = answer;

            var port = FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();

            _previousUrl = Properties.Settings.Default.LexApiUrl;
            Properties.Settings.Default.LexApiUrl = $"http://127.0.0.1:{port}/api/";
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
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

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    LastRequest = context.Request.Url.AbsolutePath + " " + reader.ReadToEnd();
                }

                var bytes = Encoding.UTF8.GetBytes(_answer);
                context.Response.StatusCode = _status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Properties.Settings.Default.LexApiUrl = _previousUrl;
            _listener.Close();
        }
    }
}
