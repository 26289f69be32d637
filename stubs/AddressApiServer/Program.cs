// Stand-in for an address API (an address source of the address book): starts the server.
// Usage: AddressApiServer.exe <port> [data file]   (the data file defaults to AddressApiData.json
// beside the program). It listens on http://127.0.0.1:<port>/ until the process is ended.
using System;
using System.Threading;

namespace AddressApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: AddressApiServer.exe <port> [data file]");
                return 2;
            }

            using (var server = args.Length > 1 ? new AddressApiServer(port, args[1]) : new AddressApiServer(port))
            {
                server.Start();
                Console.WriteLine("Address API stand-in listening on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
