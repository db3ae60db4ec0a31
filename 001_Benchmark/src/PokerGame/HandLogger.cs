/*
 * Captures a snapshot of one poker table per hand and writes it as JSON to a text file in a
 * HandFiles folder beside the running assembly. A HandLogger keeps one TableDetails buffer. The
 * constructor fills it with ten empty seats, and LogHand overwrites the dealer, pot, cards and the
 * seats of players still in the hand. When the triggering message came from the local player,
 * LogHand serializes the buffer and resets it. Seat positions pass through GetMappedIndex before
 * they are stored, and DeleteLog and DeleteLogFolder remove the file or the whole folder,
 * reporting errors in a message box.
 */
using Newtonsoft.Json;
using PokerGameServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace PokerGame
{
    public class HandLogger
    {
        /// <summary>
        /// Static switch shared by all instances; in this class only DeleteLog and DeleteLogFolder
        /// consult it.
        /// </summary>
        public static bool EnableHandLogging = false;

        private const string DIR_NAME = "HandFiles";

        /// <summary>
        /// Computed once when the class is first used: HandFiles under the directory holding the
        /// executing assembly, joined with a backslash.
        /// </summary>
        private static string DIR_PATH = string.Format(@"{0}\{1}", AssemblyDirectory, DIR_NAME);

        private const int MAX_SEATS = 10;

        /// <summary>
        /// Buffer reused across LogHand calls; seat values written into it persist until
        /// SetEmptyValues runs after a serialize.
        /// </summary>
        private TableDetails _td;

        /// <summary>
        /// Set by LogHand and reused by DeleteLog, so DeleteLog targets the file of the last logged
        /// table and player.
        /// </summary>
        private string _fileName;

        public HandLogger()
        {
            SetEmptyValues();
        }

        /// <summary>
        /// Rebuilds the buffer with MAX_SEATS entries in each seat list, every seat empty, not in
        /// game, with zero bet and stack, so LogHand can assign by index without growing the lists.
        /// </summary>
        private void SetEmptyValues()
        {
            _td = new TableDetails();
            _td.Bets = new List<decimal>(MAX_SEATS);
            _td.EmptySeats = new List<bool>(MAX_SEATS);
            _td.InGame = new List<bool>(MAX_SEATS);
            _td.Stacks = new List<decimal>(MAX_SEATS);
            _td.Names = new List<string>(MAX_SEATS);
            _td.Cards = new List<string>(7) { "", "", "", "", "", "", "" }; // 2 for our cards, 5 for potential public cards
            for (int i = 0; i < MAX_SEATS; i++)
            {
                _td.Bets.Add(decimal.Zero);
                _td.EmptySeats.Add(true);
                _td.InGame.Add(false);
                _td.Stacks.Add(decimal.Zero);
                _td.Names.Add("");
            }
        }

        /// <summary>
        /// Refreshes the buffer from the table for the current hand and writes it to disk when msg
        /// came from the local player (cpge.MyId). Returns without touching the buffer if no
        /// players are in the hand or the local player is not seated at the table.
        /// </summary>
        internal void LogHand(Table table, ServerMsg msg, CPGE cpge, IList<Player> playersPlayingHand)
        {
            if (playersPlayingHand == null || playersPlayingHand.Count == 0)
                return;

            //Find player IdPlayer
            var currentPlayer = table.Info.Players.FirstOrDefault(player => player?.Id == cpge.MyId);

            if (currentPlayer == null)
                return;

            // Seats are ordered by table position rather than list order: each non-null player
            // goes to the index GetPositionFromRank gives for its Rank, and unused positions stay
            // null.
            Player[] players = new Player[MAX_SEATS];

            for (int i = 0; i < table.Info.Players.Count; i++)
            {
                if (table.Info.Players[i] != null)
                {
                    players[table.GetPositionFromRank((int)table.Info.Players[i].Rank)] = table.Info.Players[i];
                }
            }

            // One file per table and local player name, so each serialize for the same pair
            // overwrites the previous hand.
            _fileName = $"{Util.CleanString($"{table.SummaryRing.Id}")}_{currentPlayer.Name}";

            _td.HandID = table.Info.HandNumber;

            // FindIndex yields -1 when no player is dealer; GetMappedIndex passes -1 through
            // unchanged, so DealerID is then -1.
            var unmappedDealerID = players.ToList().FindIndex(player => player?.IsDealer ?? false);
            _td.DealerID = GetMappedIndex(unmappedDealerID, table.IsRaceTrack);

            _td.Pot = PokerGameServer.Formatting.RawNumberToDecimalForCurrency(table.Total, table.CurrencyPlay);

            // The seven placeholders are dropped: the list ends up with the local player's cards
            // first, then the public cards, with only as many entries as exist.
            _td.Cards.Clear();
            if (currentPlayer.Cards != null)
                _td.Cards.AddRange(GetCardStrings(currentPlayer.Cards));

            if (table.Info.PublicCards != null)
                _td.Cards.AddRange(GetCardStrings(table.Info.PublicCards));

            // Only players who have cards, have not folded and appear in playersPlayingHand are
            // written; every other seat keeps what the buffer already held.
            for (int i = 0; i < players.Length; i++)
            {
                if (table.IsSeatDisable(i))
                    continue;

                Player player = players[i];
                var index = GetMappedIndex(i, table.IsRaceTrack);

                if (player != null && player.Cards != null && player.Status != PlayerStatus.Folded && playersPlayingHand.Contains(player) && index != -1)
                {
                    _td.InGame[index] = true;
                    _td.Bets[index] = PokerGameServer.Formatting.RawNumberToDecimalForCurrency(player.MoneyBid, table.CurrencyPlay);
                    _td.Stacks[index] = PokerGameServer.Formatting.RawNumberToDecimalForCurrency(player.Money, table.CurrencyPlay);
                    _td.EmptySeats[index] = false;
                    _td.Names[index] = player.Name;
                }
            }

            // Because writing and resetting happen only on the local player's message, seat data
            // from earlier calls in the same hand stays in the snapshot that gets written.
            if (msg.IdPlayer == cpge.MyId)
            {
                Serialize();
                SetEmptyValues();
            }
        }

        /// <summary>
        /// Converts each card in list order, so the result has the same count and order as the
        /// input.
        /// </summary>
        private List<string> GetCardStrings(List<Card> cards)
        {
            var cardStrings = new List<string>();

            foreach (var c in cards)
            {
                string card = GetCardName(c.Number, c.Suit);
                cardStrings.Add(card);
            }

            return cardStrings;
        }

        /// <summary>
        /// Maps a seat index to the index used in the hand file.
        /// Racetrack and oval tables use different seat orders.
        /// A seat outside the order keeps its own index.
        /// </summary>
        private int GetMappedIndex(int index, bool isRacetrack)
        {
            List<int> order;

            if (isRacetrack)
                order = new List<int>(MAX_SEATS) { 1, 2, 4, 6, 7, 9 };
            else
                order = new List<int>(MAX_SEATS) { 0, 1, 3, 5, 7, 8 };

            // For a racetrack table seat 4 is at position 2 of {1,2,4,6,7,9} and maps to 2; on an
            // oval table seat 5 maps to 3, while seat 2 is absent from the order and stays 2.
            var mappedIndex = order.FindIndex(i => i == index);

            if (mappedIndex == -1)
                return index;

            return mappedIndex;
        }

        /// <summary>
        /// Overwrites any earlier file of the same name; CreateDirectory does nothing when the
        /// folder already exists.
        /// </summary>
        private void Serialize()
        {
            var json = JsonConvert.SerializeObject(_td);

            Directory.CreateDirectory(DIR_PATH);

            File.WriteAllText($@"{DIR_PATH}\{_fileName}.txt", json);
        }

        private static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI; taking its path and unescaping it turns sequences such
                // as %20 back into spaces before the directory name is taken.
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                var assemblyPath = Uri.UnescapeDataString(uriBuilder.Path);
                return Path.GetDirectoryName(assemblyPath);
            }
        }

        internal void DeleteLog()
        {
            try
            {
                // The existence check skips Delete for a file that was never written; any IO error
                // is shown in a message box instead of propagating.
                if (EnableHandLogging && File.Exists($@"{DIR_PATH}\{_fileName}.txt"))
                    File.Delete($@"{DIR_PATH}\{_fileName}.txt");
            }
            catch (Exception e)
            {
                WPFMessageBox.Show($"Cannot delete file {DIR_PATH}\\{_fileName}.txt {Environment.NewLine}{Environment.NewLine}More details: {Environment.NewLine}{e.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void DeleteLogFolder()
        {
            try
            {
                if (EnableHandLogging)
                    DeleteDirectory(DIR_PATH);
            }
            catch (Exception e)
            {
                WPFMessageBox.Show($"Cannot delete folder {DIR_NAME} {Environment.NewLine}{Environment.NewLine}More details: {Environment.NewLine}{e.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Ranks 11 to 14 become J, Q, K and A, any other number is written as digits, then the
        /// first letter of the suit's enum name is appended in lower case; for example 14 with a
        /// suit named Spades gives As.
        /// </summary>
        private static string GetCardName(int nb, CardSuit suit)
        {
            string cardNumber;

            switch (nb)
            {
                case 11:
                    cardNumber = "J";
                    break;
                case 12:
                    cardNumber = "Q";
                    break;
                case 13:
                    cardNumber = "K";
                    break;
                case 14:
                    cardNumber = "A";
                    break;
                default:
                    cardNumber = nb.ToString();
                    break;
            }

            return cardNumber + suit.ToString().Substring(0, 1).ToLower();
        }

        /// <summary>
        /// Deletes bottom-up: this folder's files first, then each subfolder recursively, so the
        /// final non-recursive Directory.Delete finds the folder empty.
        /// </summary>
        private static void DeleteDirectory(string targetPath)
        {
            if (!Directory.Exists(targetPath))
                return;

            string[] files = Directory.GetFiles(targetPath);
            string[] dirs = Directory.GetDirectories(targetPath);

            foreach (string file in files)
            {
                // Resetting attributes to Normal lets read-only files be deleted.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(targetPath, false);
        }
    }
}
