using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PokerGameServer;
using PokerServer;

namespace PokerGame.Tests
{
    /// <summary>
    /// The stand-in game server on a free port, with the client's settings pointed at it, for the
    /// tests that run the client's and the bots' own code. It stops with the tests.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        #region Fields

        public const int ActionSeconds = 3;
        private readonly GameServer _server = new GameServer(ActionSeconds * 1000);
        private readonly List<WebsocketConnection> _connections = new List<WebsocketConnection>();

        #endregion

        #region Start and stop

        public StandInServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int websocketPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The client connects to the base port + 1.
            _server.Start(websocketPort - 1);
            SettingsProgram.ServerIP = "localhost";
            SettingsProgram.Port = websocketPort - 1;
        }

        public void Dispose()
        {
            lock (_connections)
                _connections.ForEach(connection => connection.Disconnect());
            _server.Stop();
        }

        #endregion

        #region Clients

        /// <summary>
        /// A client connected as the lobby connects it; logged in when a name is given, after the
        /// account is created (as the bots create theirs) unless it is the demo account.
        /// </summary>
        public CPGE Connect(string username = null)
        {
            CPGE client = new CPGE(false) { DisableInterface = true };
            Track(client);
            client.Connect(SettingsProgram.ServerIP, SettingsProgram.Port, false);
            if (username == null)
                return client;
            string password = GameServer.DemoPassword;
            if (username != GameServer.DemoUser)
            {
                client.Send(new MemberProfile
                {
                    Username = username, Password = password, Email = username + "@example.com",
                    Gender = 'F', AgeGroup = 2,
                }, ClientMsgType.MemberProfile);
            }
            client.Connect(username, password, null);
            if (!WaitUntil(() => Cash(client) > 0))
                throw new TimeoutException($"{username} did not log in");
            return client;
        }

        /// <summary>The play money a client can spend, as its balance messages left it.</summary>
        public static long Cash(CPGE client) =>
            client.GetMoneyBalance(Currency.PlayMoney, AccountType.CashAvailable);

        /// <summary>Disconnected when the tests end.</summary>
        public void Track(WebsocketConnection connection)
        {
            lock (_connections)
                _connections.Add(connection);
        }

        /// <summary>
        /// Waits for the client's own state, polling; false when the time runs out.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        #endregion
    }
}
