// Stand-in for the Lex legal database's API: starts the server.
// Usage: LexApiServer.exe <port>   (the data file is LexApiData.json beside the program). The API
// answers on http://127.0.0.1:<port>/api/ until the process is ended; point the add-in's LexApiUrl
// setting there.
using System;
using System.Threading;

namespace LexApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: LexApiServer.exe <port>");
                return 2;
            }

            using (var server = new LexApiServer(port))
            {
                server.Start();
                Console.WriteLine("Lex API stand-in listening on " + server.ApiUrl);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
