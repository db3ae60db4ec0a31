/*
 * Lets the user look up another player by name and see whether they exist, are online, and which
 * tables and tournaments they are on. Pressing Find or Enter sends a FindPlayer message with the
 * trimmed name and disables Find. The reply arrives later through CPGE.Current.OnCustomMessage and
 * is applied on the UI thread. Editing the name clears the shown result and re-enables Find. Links
 * in the result lists bring up the matching open table window, or ask the lobby to load the
 * tournament.
 */
using Newtonsoft.Json.Linq;
using PokerGameServer;
using PokerGameServer.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace PokerGame
{
  /// <summary>
  /// Interaction logic for WinFindPlayer.xaml
  /// </summary>
  public partial class WinFindPlayer : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// DataContext is the window itself, so the XAML bindings read OnTablesCollection,
    /// OnTournamentsCollection and Status from here; both result panels stay hidden until a reply
    /// arrives.
    /// </summary>
    public WinFindPlayer()
    {
      InitializeComponent();
      this.tbPlayerName.Focus();
      this.DataContext = this;
      Translate();
      spStatus.Visibility = Visibility.Collapsed;
      spCurrentlyOn.Visibility = Visibility.Collapsed;

      // Find results arrive through this event; the handler ignores every other message type and
      // any payload that is not a FindPlayerResult. It is detached when the window closes.
      CPGE.Current.OnCustomMessage += Client_OnCustomMessage;
    }

    /// <summary>
    /// Without this, the shared CPGE.Current would keep a reference to the closed window and keep
    /// calling its handler.
    /// </summary>
    private void Window_Closed(object sender, EventArgs e)
    {
      CPGE.Current.OnCustomMessage -= Client_OnCustomMessage;
    }

    private IList<PokerGameServer.TableSummary> onTablesCollection;
    /// <summary>
    /// The equality test compares references, so assigning the same list raises no notification,
    /// and items added to an existing list are not reported.
    /// </summary>
    public IList<PokerGameServer.TableSummary> OnTablesCollection
    {
      get { return this.onTablesCollection; }
      set
      {
        if (this.onTablesCollection == value) return;
        this.onTablesCollection = value;
        OnPropertyChanged("OnTablesCollection");
      }
    }

    private IList<PokerGameServer.TournamentSummary> onTournamentsCollection;
    public IList<PokerGameServer.TournamentSummary> OnTournamentsCollection
    {
      get { return this.onTournamentsCollection; }
      set
      {
        if (this.onTournamentsCollection == value) return;
        this.onTournamentsCollection = value;
        OnPropertyChanged("OnTournamentsCollection");
      }
    }

    string status;

    /// <summary>
    /// Setting the same text again raises no notification.
    /// </summary>
    public string Status
    {
      get { return status; }
      set
      {
        if (status == value) return;
        status = value;
        OnPropertyChanged("Status");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    private void Translate()
    {
      btnFind.Content = Dic.Get("GlobalFind");
      btnClose.Content = Dic.Get("GlobalClose");
      lblStatus.Content = $"{Dic.Get("GlobalStatus")}:";
      lblPlayerName.Content = $"{Dic.Get("LobbyPlayerName")}:";
      lblCurrentlyOnTables.Content = $"{Dic.Get("GlobalCurrentlyOnTables")}:";
      lblCurrentlyOnTournaments.Content = $"{Dic.Get("GlobalCurrentlyOnTournaments")}:";
    }

    /// <summary>
    /// The event may be raised off the UI thread, so the update is queued on the window's
    /// Dispatcher. The "currently on" panel is collapsed first and shown again only for an online
    /// player.
    /// </summary>
    private void Client_OnCustomMessage(CPGE sender, CustomMessageType type, object msg)
    {
      if (type == CustomMessageType.FindPlayerResult)
      {
        if (!(msg is FindPlayerResult result)) return;
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          this.OnTablesCollection = result.Tables;
          this.OnTournamentsCollection = result.Tournaments;
          spStatus.Visibility = Visibility.Visible;
          spCurrentlyOn.Visibility = Visibility.Collapsed;

          if (!result.Exist)
          {
            // Gold marks an unknown name; the ONLINE and OFFLINE texts below are fixed English
            // strings, not looked up in Dic.
            Status = Dic.Get("GlobalPlayerNotExist");
            tbStatus.Foreground = Brushes.Gold;
          }
          else if (result.Online)
          {
            Status = "ONLINE";
            tbStatus.Foreground = Brushes.GreenYellow;
            // With the null-conditional Count, a null list gives null > 0, which is false. For
            // example, an online player with an empty table list and a null tournament list keeps
            // the panel hidden.
            Util.SetVisible(spCurrentlyOn, (this.OnTablesCollection?.Count > 0 || this.OnTournamentsCollection?.Count > 0));
          }
          else
          {
            Status = "OFFLINE";
            tbStatus.Foreground = Brushes.Crimson;
          }
        }));
      }
    }

    /// <summary>
    /// Activates the first open WinTable whose table Id matches; if no such window is open, nothing
    /// happens.
    /// </summary>
    private void FocusTableWindow(int tableId)
    {
      foreach(var window in System.Windows.Application.Current.Windows)
      {
        if(window is WinTable winTable && winTable.Table.Id == tableId)
        {
          winTable.Activate();
          break;
        }
      }
    }

    private void lnkTable_Click(object sender, RoutedEventArgs e)
    {
      // Tag is bound to the item's Id; the cast throws if the sender is not a Hyperlink or the Tag
      // is not an int.
      var tableId = (int)(sender as Hyperlink).Tag;
      FocusTableWindow(tableId);
    }

    private void lnkTournament_Click(object sender, RoutedEventArgs e)
    {
      // The lobby brings up the tournament's window, opening it when none is open.
      TournamentSummary tournament = (TournamentSummary)((Hyperlink)sender).DataContext;
      (Application.Current.MainWindow as Common.IWinLobby)?.LoadTournament(tournament);
    }

    /// <summary>
    /// Any non-empty text enables Find, including spaces only; the name is trimmed only when it is
    /// sent. Clearing Status and hiding both panels keeps the previous player's result from showing
    /// against the new name.
    /// </summary>
    private void tbPlayerName_TextChanged(object sender, TextChangedEventArgs e)
    {
      this.btnFind.IsEnabled = !string.IsNullOrEmpty(tbPlayerName.Text);
      Status = string.Empty;
      spStatus.Visibility = Visibility.Collapsed;
      spCurrentlyOn.Visibility = Visibility.Collapsed;
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Find stays disabled after the reply arrives and is enabled again only by the next edit of
    /// the name, so each name is sent once.
    /// </summary>
    private void btnFind_Click(object sender, RoutedEventArgs e)
    {
      CPGE.Current.Send(new ClientMsg
      {
        Type = ClientMsgType.FindPlayer,
        Str1 = this.tbPlayerName.Text.Trim()
      });
      btnFind.IsEnabled = false;
    }

    /// <summary>
    /// Enter uses the same enabled check as the button, so it cannot send an empty name or repeat a
    /// request.
    /// </summary>
    private void tbPlayerName_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return && this.btnFind.IsEnabled)
      {
        this.btnFind_Click(sender, e);
      }
    }
  }
}
