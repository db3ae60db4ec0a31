/*
 * Runs a poker load test from a WPF window: a background loop keeps the number of bot clients
 * equal to the count picked on a slider, and client events feed traffic, hand and error counters.
 * A one-second DispatcherTimer shows those counters and resets the per-second ones, then counts
 * bots by table stage and player state. The bot list is shared by the loop, the timer, the
 * disconnect handler and the change-table button, and each takes a lock on it. Checkbox and text
 * handlers write straight into the saved settings. The server radio buttons also set
 * SettingsProgram.ServerIP and Port, which the title and the connect-failure log show.
 */
using PokerGame;
using PokerGameServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;

namespace Benchmark
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Slider positions map to these bot counts, and the constructor sets the slider maximum to the
    /// last index. For example, slider value 7 asks for 8 bots, and index 0 asks for none.
    /// </summary>
    private readonly double[] _nbClients = new double[]{0, 1, 2, 3, 4, 5, 6, 8, 9, 10, 11, 15, 20, 25, 30, 35, 40, 45, 50, 60, 75, 85, 100, 125, 150, 175, 200, 225, 250, 275, 300, 350, 400, 500};
    
    /// <summary>
    /// Bots that are alive now. Code that changes or walks this list locks on the list itself,
    /// because the loop runs on a pool thread while the handlers run on other threads.
    /// </summary>
    private readonly List<Client> _clients = new List<Client>();

    /// <summary>
    /// Start time for the uptime shown in the title on every tick.
    /// </summary>
    private readonly DateTime _dateStart = DateTime.Now;
    /// <summary>
    /// ApplicationIdle priority runs ticks on the UI thread when it is idle, so the tick handler
    /// can set labels directly.
    /// </summary>
    private readonly DispatcherTimer _timerUpdate = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

    private Settings _s = Settings.Current;
    
    /// <summary>
    /// Fields without "Total" that the tick zeroes after showing them are per-second figures. The
    /// Total fields only grow. Disconnects, errors and exceptions are never reset.
    /// </summary>
    private int _dataReceived;
    private int _dataReceivedTotal;
    private int _dataSent;
    private int _dataSentTotal;
    private int _nbCountMessageReceive;
    private int _nbCountMessageReceiveTotal;
    private int _nbDisconnect;
    private int _nbErrors;
    private int _nbExceptions;
    private int _nbHand;
    private int _nbHandTotal;
    /// <summary>
    /// Set from the slider and read by the background loop, which adds or removes bots to match it.
    /// </summary>
    private int RequestedClientNumber { get; set; }

    public MainWindow()
    {
      WPFMessageBox.DisableMessage = true;

      InitializeComponent();

      txtPrefix.Text = _s.NamePrefix;

      // A non-blank custom server wins over the localhost flag. When neither is set, the demo
      // server is chosen.
      if (!string.IsNullOrWhiteSpace(_s.CustomServer))
      {
        txtServerCustom.Text = _s.CustomServer;
        txtServerCustomPort.Text = _s.CustomServerPort.ToString();
        radServerCustom.IsChecked = true;
      }
      else if (_s.ServerLocalhost)
      {
        radServerLocalHost.IsChecked = true;
      }
      else
      {
        radServerDemo.IsChecked = true;
      }

      sliderNbClient.Maximum = _nbClients.Length - 1;

      chkPlayInstant.IsChecked = _s.PlayInstant;
      chkPlayRing.IsChecked = _s.PlayRing;
      chkPlaySitnGo.IsChecked = _s.PlaySitNGo;
      chkPlayTournament.IsChecked = _s.PlayMTT;      
      chkPlayNow.IsChecked = _s.PlayNow;

      chkReEntryTournament.IsChecked = _s.ReEntry;
      chkMakeDeal.IsChecked = _s.MakeDeal;

      chkTexas.IsChecked = _s.VariantTexasHoldEm;
      chkOmaha.IsChecked = _s.VariantOmaha;
      chk7Stud.IsChecked = _s.Variant7Stud;

      // With a one-second interval, the values zeroed on each tick read as amounts per second.
      _timerUpdate.Interval = TimeSpan.FromSeconds(1);
      _timerUpdate.Tick += _timerUpdate_Tick;
      _timerUpdate.Start();

      ExceptionLog.OnException += ExceptionLog_OnException;

      // The loop never returns, so it holds a pool thread for the life of the process.
      Task.Factory.StartNew(CreateAndDestroyClient);

      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
    }

    /// <summary>
    /// Runs for the life of the window: adds one bot at a time until RequestedClientNumber bots
    /// exist, and disconnects the newest ones when the slider asks for fewer.
    /// </summary>
    private void CreateAndDestroyClient()
    {
      while (true)
      {
        // The bot to add or remove is picked under the lock, but Connect and Dispose run after the
        // lock is released. Slow network work therefore never blocks the timer or the handlers.
        Client added = null, surplus = null;
        AvatarClass gender = AvatarClass.Male;
        lock (_clients)
        {
          if (_clients.Count < RequestedClientNumber)
          {
            // When the name pool is empty this gives null, so nothing is added. The loop then
            // falls through to the 200 ms sleep and tries again.
            var name = NameGenerator.GetRandomName(out gender);
            if (name != null)
            {
              // Names given back to the pool already carry the prefix.
              added = new Client(name.StartsWith(_s.NamePrefix ?? "") ? name : _s.NamePrefix + name, gender);
              // Hooks every counter and log handler before the bot is listed and connected, so
              // early traffic is counted.
              added.Log += C_Log;
              added.OnServerMsg += c_OnServerMsg;
              added.OnDataSent += c_OnDataSent;
              added.OnDataReceive += c_OnDataReceive;
              added.OnClientDisconnect += c_OnDisconnect;
              _clients.Add(added);
            }
          }
          else if (_clients.Count > RequestedClientNumber)
          {
            // The newest bot is removed first.
            surplus = _clients[_clients.Count - 1];
            // Unhooked before removal, so a disconnect this bot raises afterwards is not counted
            // and does not reach c_OnDisconnect.
            surplus.OnClientDisconnect -= c_OnDisconnect;
            _clients.Remove(surplus);
            if (surplus.Profile != null)
            {
              // Returns the name to the pool so a later bot can use it.
              NameGenerator.AddName(surplus.Profile.Username, surplus.Profile.Gender);
            }
          }
        }

        // Only one bot is added or removed per pass, and a successful add or removal does not
        // sleep. The count therefore moves toward the target as fast as Connect and Dispose
        // return.
        if (added != null)
        {
          UpdateClientCount();
          try
          {
            added.Connect();
          }
          catch (Exception ex)
          {
            // A bad host (e.g. an empty custom server) ends this bot, not the loop.
            ExceptionLog.Log($"Cannot connect {added.Username} to {SettingsProgram.ServerIP}", ex);
            lock (_clients)
            {
              _clients.Remove(added);
            }
            // The pool takes gender as a char, so the AvatarClass is mapped to 'M' or 'F'.
            NameGenerator.AddName(added.Username, gender == AvatarClass.Male ? 'M' : 'F');
            added.Dispose();
            UpdateClientCount();
            // Pauses after a failed connect so that an unreachable host does not cause a tight
            // retry loop.
            System.Threading.Thread.Sleep(1000);
          }
        }
        else if (surplus != null)
        {
          UpdateClientCount();
          surplus.Dispose();
        }
        else
        {
          // Nothing to change, so the loop polls the target again after 200 ms.
          System.Threading.Thread.Sleep(200);
        }
      }
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      ExceptionLog.Log("CurrentDomain_UnhandledException", e.ExceptionObject as Exception, false);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName();
      // The tick handler replaces this title every second.
      Title = $"Bots - { ver.Version.ToString(4)}";
    }

    private void ExceptionLog_OnException(string msg, Exception ex, bool critical)
    {
      // Counted here and shown on the next tick.
      _nbExceptions += 1;

      // Exceptions can be logged from any thread, so label and log updates are marshalled to the
      // UI thread.
      lblExceptionTitle.Dispatcher.BeginInvoke(new Action(() =>
      {
        lblExceptionTitle.ToolTip = msg + " " + ex.Message;
        Log(msg + " " + ex.Message);
      }), DispatcherPriority.Normal);
    }

    private void c_OnServerMsg(CPGE sender, ServerMsg msg)
    {
      // Only server errors that no other code has handled are counted.
      if (msg.Type != ServerMsgType.Error)
      {
        return;
      }

      if (msg.IsHandled())
      {
        return;
      }

      _nbErrors++;
      
      Dispatcher.BeginInvoke(new Action(() =>
      {
        lblErrorsTitle.ToolTip = $"{(Error)msg.Value}{msg.Text}";
      }), DispatcherPriority.Normal);
    }

    private void cmdChangeTable_Click(object sender, RoutedEventArgs e)
    {
      lock (_clients)
      {
        foreach (Client client in _clients)
        {
          // NextDouble is in [0, 1), so roughly one bot in ten is moved per click.
          if (Util.Rnd.NextDouble() > 0.1)
          {
            continue;
          }

          // A bot leaves its current table only if it is seated somewhere, and then every picked
          // bot looks for another table.
          if (client.Tables != null && client.Tables.Any())
          {
            client.LeaveCurrentTable();
          }

          client.JoinAnotherTable();
        }
      }
    }

    private void LogDispatch(string msg, params object[] parameters)
    {
      // Used from client threads, and queues the write on the text box's dispatcher.
      txtLog.Dispatcher.BeginInvoke(new Action(() =>
      {
        Log(msg, parameters);
      }));
    }

    private void Log(string msg, params object[] parameters)
    {
      // Once past 1000 lines the whole box is cleared, not trimmed.
      if (txtLog.LineCount > 1000)
      {
        txtLog.Clear();
      }
      txtLog.AppendText(DateTime.Now.ToShortTimeString() + " ");
      // string.Format runs only when arguments are given, so interpolated text that contains
      // braces is appended as it is.
      if (parameters != null && parameters.Any())
      {
        txtLog.AppendText(string.Format(msg, parameters));
      }
      else
      {
        txtLog.AppendText(msg);
      }

      txtLog.AppendText(Environment.NewLine);
      txtLog.ScrollToEnd();
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    }

    /// <summary>
    /// Writes the box into the settings and saves them at once.
    /// </summary>
    private void chkPlayInstant_Checked(object sender, RoutedEventArgs e)
    {
      _s.PlayInstant = chkPlayInstant.IsChecked.Value;

      _s.Save();
    }

    private void chkPlayRing_Checked(object sender, RoutedEventArgs e)
    {
      _s.PlayRing = chkPlayRing.IsChecked.Value;

      _s.Save();
    }

    private void chkPlayNow_Checked(object sender, RoutedEventArgs e)
    {
      _s.PlayNow = chkPlayNow.IsChecked.Value;

      _s.Save();
    }

    private void chkPlaySitnGo_Checked(object sender, RoutedEventArgs e)
    {
      _s.PlaySitNGo = chkPlaySitnGo.IsChecked.Value;

      _s.Save();
    }

    private void chkPlayTournament_Checked(object sender, RoutedEventArgs e)
    {
      _s.PlayMTT = chkPlayTournament.IsChecked.Value;

      _s.Save();
    }

    private void chkAggresive_Checked(object sender, RoutedEventArgs e)
    {
      _s.Aggresive = chkAggresive.IsChecked.Value;
    }

    private void chkTexas_Checked(object sender, RoutedEventArgs e)
    {
      _s.VariantTexasHoldEm = chkTexas.IsChecked.Value;

      _s.Save();
    }

    private void chkOmaha_Checked(object sender, RoutedEventArgs e)
    {
      _s.VariantOmaha = chkOmaha.IsChecked.Value;

      _s.Save();
    }

    private void chk7Stud_Checked(object sender, RoutedEventArgs e)
    {
      _s.Variant7Stud = chk7Stud.IsChecked.Value;

      _s.Save();
    }

    private void chkMakeDeal_Checked(object sender, RoutedEventArgs e)
    {
      _s.MakeDeal = chkMakeDeal.IsChecked.Value;

      _s.Save();
    }

    private void chkReEntry_Checked(object sender, RoutedEventArgs e)
    {
      _s.ReEntry = chkReEntryTournament.IsChecked.Value;

      _s.Save();
    }

    private void _timerUpdate_Tick(object sender, EventArgs e)
    {
      // Read, then reset, so the label shows messages received in the last second.
      lblMessageReceivePerSec.Content = _nbCountMessageReceive.ToString("n0");
      _nbCountMessageReceive = 0;

      lblDisconnections.Content = _nbDisconnect.ToString();

      lblErrors.Content = _nbErrors.ToString();

      // Bytes per second shown in units of 1024, for example 2048 shows as 2.00.
      lblUpload.Content = (_dataSent / 1024.0).ToString("n2");
      _dataSent = 0;

      lblDownload.Content = (_dataReceived / 1024.0).ToString("n2");
      _dataReceived = 0;

      lblNbMsgTotal.Content = _nbCountMessageReceiveTotal.ToString("n0");
      // Totals are divided by 1024 squared, for example 1,048,576 shows as 1.000.
      lblUploadTotal.Content = (_dataSentTotal / (1024.0 * 1024.0)).ToString("n3");
      lblDownloadTotal.Content = (_dataReceivedTotal / (1024.0 * 1024.0)).ToString("n3");
      lblHand.Content = _nbHand.ToString("n0");
      _nbHand = 0;
      lblHandTotal.Content = _nbHandTotal.ToString("n0");

      lblExceptions.Content = _nbExceptions.ToString("n0");

      try
      {
        int readyPlayer = 0;

        var playing = 0; var fold = 0; var disconnected = 0;
        var search = 0; var wait = 0; var pre = 0; var flop = 0; var turn = 0; var river = 0;
        var showdown = 0;

        lock (_clients)
        {

          foreach (var client in _clients)
          {
            // An unauthenticated bot is counted as disconnected but still goes through the table
            // checks below.
            if (!client.IsAuthenticated)
            {
              disconnected++;
            }

            // Only the first table of each bot is counted.
            var t = client.Tables.FirstOrDefault();
            if (t == null)
            {
              search++;
              continue;
            }

            var me = t.Me;
            // Without its own seat the bot is left out of the stage and player counts, though it
            // was not counted as searching.
            if (me == null)
            {
              continue;
            }

            // Statuses not listed here are not counted.
            switch (t.Info.Status)
            {
              case GameStatus.WaitingPlayers: wait++; break;
              case GameStatus.PreFlop: pre++; break;
              case GameStatus.Flop: flop++; break;
              case GameStatus.Turn: turn++; break;
              case GameStatus.River: river++; break;
              case GameStatus.Showdown: showdown++; break;
            }

            // player
            if (me.Status == PlayerStatus.Ready)
            {
              readyPlayer += 1;
            }

            if (me.Cards != null && me.Cards.Count > 0)
            {
              playing += 1;
            }

            if (me.HasFold)
            {
              fold++;
            }
          }
        }

        lblReady.Text = $"Ready: {readyPlayer}/{_clients.Count}";
        lblPlaying.Text = $"Playing: {playing}";
        lblFold.Text = $"Fold: {fold}";
        lblDisconnected.Text = $"Disconnected: {disconnected}";
        lblWaitingPlayers.Text = $"Waiting for players: {wait}";
        lblSearchTable.Text = $"Search Table: {search}";
        lblPreFlop.Text = $"Pre-Flop: {pre}";
        lblFlop.Text = $"Flop: {flop}";
        lblTurn.Text = $"Turn: {turn}";
        lblRiver.Text = $"River: {river}";
        lblShowdown.Text = $"Showdown: {showdown}";

      }
      catch (Exception ex)
      {
        ExceptionLog.Log("Error while counting the bots", ex, false);
      }

      string str = "Bots running for ";
      var uptime = DateTime.Now.Subtract(_dateStart);

      // Chooses the largest non-zero unit. For example, an uptime of 1 h 30 min has Days 0 and
      // Hours 1, so it shows "1.500 hours".
      if (uptime.Days > 0)
      {
        str += uptime.TotalDays.ToString("n4") + " days";
      }
      else if (uptime.Hours > 0)
      {
        str += uptime.TotalHours.ToString("n3") + " hours";
      }
      else if (uptime.Minutes > 0)
      {
        str += uptime.TotalMinutes.ToString("n2") + " minutes";
      }
      else
      {
        str += uptime.TotalSeconds.ToString("n0") + " seconds";
      }

      Title = $"{str}  on {SettingsProgram.ServerIP}:{SettingsProgram.Port}. v:{System.Reflection.Assembly.GetEntryAssembly().GetName().Version}";
    }

    private void C_Log(Client client, string msg)
    {
      LogDispatch($"{client} {msg}");
    }

    private void sliderNbClient_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // ValueChanged can fire while the XAML is still loading, before the labels exist.
      if (lblNbClient == null)
      {
        return;
      }

      // The slider value is used as an index into _nbClients. For example, value 12 gives 20 bots.
      RequestedClientNumber = (int)_nbClients[(int)sliderNbClient.Value];

      UpdateClientCount();
    }

    private void UpdateClientCount()
    {
      // Queued on the dispatcher so that the background loop can call it too.
      Dispatcher.BeginInvoke(new Action(() =>
      {
        lblNbClient.Content = $"{_clients.Count} / {RequestedClientNumber}";
      }));
    }

    private void c_OnDataSent(object sender, ClientMsgType type, int size)
    {
      _dataSent += size;
      _dataSentTotal += size;
    }

    private void c_OnDataReceive(CustomMessageType type, JToken data)
    {
      // Received volume is the length of the token's text form, in characters, not the bytes on
      // the wire.
      int n = data.ToString().Length;
      _dataReceived += n;
      _dataReceivedTotal += n;
      _nbCountMessageReceive++;
      _nbCountMessageReceiveTotal++;

      if (type != CustomMessageType.ServerMsg)
      {
        return;
      }

      // A ServerMsg payload holds a list of messages.
      var msgs = data.ToObject<List<ServerMsg>>();
      if (msgs == null)
      {
        return;
      }

      foreach (var msg in msgs)
      {
        switch (msg.Type)
        {
          case ServerMsgType.EndOfHand:
            // One EndOfHand message counts as one hand.
            _nbHand++;
            _nbHandTotal++;
            break;

          case ServerMsgType.ConnectResponse:
            
            // LoginUserNotFound, the answer before a bot has created its account, is treated like NoError and not logged.
            if (msg.ErrorCode != Error.NoError && msg.ErrorCode != Error.LoginUserNotFound)
            {
              LogDispatch($"Error {msg.MsgTypeLog} {msg.ErrorCode} ");
            }
            break;

          case ServerMsgType.Error:

            LogDispatch($"Error {(Error)msg.Value} {msg.Text} ");
            break;
        }
      }
    }

    /// <summary>
    /// Removes and disposes the bot and returns its name to the pool. The background loop then
    /// finds fewer bots than requested and adds a replacement.
    /// </summary>
    private void c_OnDisconnect(Client client)
    {
      LogDispatch($"Client {client.Username} disconnected");
      _nbDisconnect++;

      lock (_clients)
      {
        _clients.Remove(client);
        UpdateClientCount();
        if (client.Profile != null)
        {
          NameGenerator.AddName(client.Profile.Username, client.Profile.Gender);
        }
        client.Dispose();
      }
    }

    private void txtPrefix_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Saved on every keystroke, and used for bots created from then on.
      _s.NamePrefix = txtPrefix.Text;
      _s.Save();
    }

    private void radServerLocalHost_Checked(object sender, RoutedEventArgs e)
    {
      _s.ServerLocalhost = true;
      _s.CustomServer = null;
      _s.Save();

      // Changes only the target for later connects. Bots already connected stay where they are.
      SettingsProgram.ServerIP = "localhost";
      SettingsProgram.Port = 10123;
    }

    private void radServerDemo_Checked(object sender, RoutedEventArgs e)
    {
      _s.ServerLocalhost = false;
      _s.CustomServer = null;
      _s.Save();

      SettingsProgram.ServerIP = "testgame.demo-server.example";
      SettingsProgram.Port = 14444;
    }

    private void txtServerCustom_KeyUp(object sender, KeyEventArgs e)
    {
      _s.CustomServer = txtServerCustom.Text;
      _s.CustomServerPort = PokerGameServer.Utility.StrToInt(txtServerCustomPort.Text, 0);
      _s.Save();

      // When the custom radio is not selected, the values are only saved and the current server is
      // kept.
      if (radServerCustom.IsChecked == true)
      {
        SettingsProgram.ServerIP = _s.CustomServer;
        SettingsProgram.Port = _s.CustomServerPort;
      }
    }

    /// <summary>
    /// Applies what the host and port boxes hold, as a key in them does.
    /// </summary>
    private void radServerCustom_Checked(object sender, RoutedEventArgs e)
    {
      _s.ServerLocalhost = false;
      // Passes null for the key arguments, which the handler never reads.
      txtServerCustom_KeyUp(sender, null);
    }
  }
}
