using System;
using System.Net;
using System.Net.Sockets;
using Autofac;
using RalreLin.Common.Authentication;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// The Lex API stand-in on a free loopback port, the LexApiUrl setting pointing at it and
    /// Common's container, signed in as the data file's user unless told otherwise.
    /// </summary>
    internal sealed class LexStandIn : IDisposable
    {
        public const string Login = "jan.kowalski";
        public const string Password = "Haslo-1234";

        private readonly LexApiServer.LexApiServer _server = new LexApiServer.LexApiServer(FreePort());
        private readonly IContainer _container;
        private readonly string _previousUrl = Settings.Default.LexApiUrl;

        public LexStandIn(bool signIn = true)
        {
            _server.Start();
            Settings.Default.LexApiUrl = _server.ApiUrl;
            _container = CommonContainer.Build();

            if (signIn)
            {
                Authentication.LogOn(Login, Password);
            }
        }

        public ILexApiService Api => _container.Resolve<ILexApiService>();

        public IAuthenticationContext Authentication => _container.Resolve<IAuthenticationContext>();

        public T Resolve<T>() => _container.Resolve<T>();

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Authentication.Clear();
            _container.Dispose();
            Settings.Default.LexApiUrl = _previousUrl;
            _server.Dispose();
        }
    }
}
