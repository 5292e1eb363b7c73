// Runs the services' stand-in: Servers.exe [port], 5080 by default; Enter stops it.
using System;

namespace Servers
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5080))
            {
                server.Start();
                Console.WriteLine($"Bellissimo and UniversalCommunicator stand-in at {server.Url}; Enter stops it");
                Console.ReadLine();
            }
        }
    }
}
