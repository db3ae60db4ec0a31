using System.Windows;
using PokerGameServer;

namespace PokerGame
{
    /// <summary>
    /// Starts the client on SettingsProgram's server; the arguments "host [port]" point it
    /// elsewhere, e.g. "localhost 14444" for the server stand-in.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                SettingsProgram.ServerIP = e.Args[0];
            if (e.Args.Length > 1)
                SettingsProgram.Port = e.Args[1].StrToInt(SettingsProgram.Port);
            SettingsProgram.DemoUrl = "https://testgame.cardroom.example/";

            SoundPlay.Init();
            MainWindow = new WinLobby();
            MainWindow.Show();
        }
    }
}
