using System;
using Autofac;
using RalreLin.Common.Authentication;
using RalreLin.Common.Properties;
using RalreLin.Common.Services;
using RalreLin.Tests;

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

        private readonly LexApiServer.LexApiServer _server = new LexApiServer.LexApiServer(Loopback.FreePort());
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

        public void Dispose()
        {
            Authentication.Clear();
            _container.Dispose();
            Settings.Default.LexApiUrl = _previousUrl;
            _server.Dispose();
        }
    }
}
