using System.Net;
using System.Net.Sockets;

namespace RalreLin.Tests
{
    /// <summary>
    /// This computer's loopback address, where the tests start their servers.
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
