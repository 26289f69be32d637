using System.Net;
using System.Net.Sockets;

namespace RalreLin.Tests
{
    /// <summary>
    /// This computer's loopback address, where the tests start the Lex API stand-in.
    /// </summary>
    internal static class Loopback
    {
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
