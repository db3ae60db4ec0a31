/*
 * Contracts for the lobby window, which opens tables, tournaments and the cashier, and for the
 * table window, which exposes its Table and starts hand replays.
 */
using PokerGameServer;
using PokerGameServer.Models;
using System.Windows;

namespace PokerGame.Common
{
    public interface IWinLobby
    {
        void LoadTable(TableSummary tableSelected, Tournament tournamentInfo = null,  int idTable = 0, bool autoJoin = false);
        void LoadTournament(TournamentSummary tournamentSelected, bool reconnect = false);

        void ShowCashier(Currency currency, bool deposit, bool modal);
    }

    public interface IWinTable
    {
        Table Table { get; set; }

        void StartReplay(HandReplayData data);
    }
}
