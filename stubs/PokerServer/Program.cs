// A plain stand-in for the game server. The game server is not part of this project: this
// program answers what the client (002_PokerGame) and the bots (001_Benchmark) send, from
// in-memory state, so that their code can run. It is not the real server and keeps no data
// between runs.
//
// Start it from the repository root:
//     dotnet run --project stubs/PokerServer -- 14444     (the client's default port)
//     dotnet run --project stubs/PokerServer -- 10123     (the Benchmark's "Localhost")
// An optional second argument sets the seconds a player has to act (default 20).
// It listens on ws://127.0.0.1:<port + 1> (the client adds 1 to the port it is given).
// A line typed on its console is sent to every logged-in player as a server message; without a
// console (input closed or redirected from nothing) it just runs.
using System;
using System.Threading;

namespace PokerServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int basePort = args.Length > 0 && int.TryParse(args[0], out int port) ? port : 14444;
            int actionTimeoutMs = 20000;
            if (args.Length > 1 && int.TryParse(args[1], out int seconds) && seconds > 0)
                actionTimeoutMs = seconds * 1000;

            GameServer server = new GameServer(actionTimeoutMs);
            server.Start(basePort);
            Console.WriteLine($"Stand-in game server listening on ws://127.0.0.1:{basePort + 1}"
                + $" (base port {basePort})");
            Console.WriteLine($"Demo account: username \"{GameServer.DemoUser}\","
                + $" password \"{GameServer.DemoPassword}\"");
            Console.WriteLine("Type a line to message every player; press Ctrl+C to stop.");
            // On a background thread: a closed input ends it at once, and it never holds the stop.
            new Thread(() =>
            {
                for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
                    if (line.Trim().Length > 0)
                        server.AdminMessage(line.Trim());
            }) { IsBackground = true }.Start();

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, cancel) =>
            {
                cancel.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
