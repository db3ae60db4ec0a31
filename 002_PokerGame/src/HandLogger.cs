/*
 * Collects per-hand table state for the local player into one TableDetails snapshot and writes it
 * as JSON to a text file beside the running assembly. LogHand is called with each server message.
 * It rebuilds the seat layout by table position and fills seat slots through GetMappedIndex. Once
 * a message carries the local player's own id, it serializes the snapshot and resets it to empty
 * values. Static helpers delete one log file or the whole log folder behind the EnableHandLogging
 * switch and report failures in a message box, while LogError sends error text to the server
 * instead of to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json;
using PokerGameServer;
using Formatting = PokerGameServer.Formatting;

namespace PokerGame
{
    public class HandLogger
    {
        /// <summary>
        /// Checked by DeleteLog and DeleteLogFolder before they touch the disk.
        /// </summary>
        public static bool EnableHandLogging = false;

        const string DIR_NAME = "HandFiles";

        /// <summary>
        /// Length of every per-seat list in the snapshot, and of the position-indexed player array
        /// in LogHand.
        /// </summary>
        const int MAX_SEATS = 10;

        /// <summary>
        /// Snapshot accumulated across LogHand calls and replaced by SetEmptyValues after each
        /// write.
        /// </summary>
        TableDetails _td;

        /// <summary>
        /// Set by LogHand and reused by DeleteLog, so DeleteLog targets the file of the most
        /// recently logged table and player.
        /// </summary>
        string _fileName;

        public HandLogger()
        {
            SetEmptyValues();
        }

        /// <summary>
        /// Builds a fresh snapshot with MAX_SEATS slots per list: every seat is empty and not in
        /// game, with a zero bet and stack and an empty name. The seven blank card strings are
        /// placeholders, because LogHand clears Cards before adding real ones.
        /// </summary>
        void SetEmptyValues()
        {
            _td = new TableDetails();
            _td.Bets = new List<decimal>(MAX_SEATS);
            _td.EmptySeats = new List<bool>(MAX_SEATS);
            _td.InGame = new List<bool>(MAX_SEATS);
            _td.Stacks = new List<decimal>(MAX_SEATS);
            _td.Names = new List<string>(MAX_SEATS);
            _td.Cards = new List<string>(7) { "", "", "", "", "", "", "" };
            for (int i = 0; i < MAX_SEATS; i++)
            {
                _td.Bets.Add(0);
                _td.EmptySeats.Add(true);
                _td.InGame.Add(false);
                _td.Stacks.Add(0);
                _td.Names.Add(String.Empty);
            }
        }

        /// <summary>
        /// Returns without effect when there are no hand participants or the local player is not
        /// seated. Per-seat values are written only for seats that pass the filter below, so a slot
        /// set earlier in the hand keeps its values until the snapshot is reset.
        /// </summary>
        internal void LogHand(Table table, ServerMsg msg, CPGE cpge, IList<Player> playersPlayingHand)
        {
            if (playersPlayingHand == null || playersPlayingHand.Count == 0)
                return;

            var playerImIn = table.Info.Players.FirstOrDefault(player => player?.Id == cpge.MyId);

            if (playerImIn != null)
            {

                //first resort pos
                Player[] seatsResort = new Player[MAX_SEATS];

                // Indexes players by table position rather than list order; GetPositionFromRank
                // must return 0 to 9, or the array write throws.
                for (int i = 0; i < table.Info.Players.Count; i++)
                    if (table.Info.Players[i] != null)
                        seatsResort[table.GetPositionFromRank(table.Info.Players[i].Rank)] = table.Info.Players[i];

                // One file per table and local player, so a later hand at the same table
                // overwrites the earlier file.
                _fileName = Util.CleanString($"{table.SummaryRing.Id}") + "_" + playerImIn.Name;
                _td.HandID = table.Info.HandNumber;
                // FindIndex gives -1 when no player is dealer, and GetMappedIndex passes -1
                // through, so DealerID becomes -1 in that case.
                _td.DealerID = GetMappedIndex(seatsResort.ToList().FindIndex((player) => player?.IsDealer == true), table.IsRaceTrack);

                _td.Pot = Formatting.RawNumberToDecimalForCurrency(table.Total, table.CurrencyPlay);
                // After this, Cards holds the local player's hole cards followed by the public
                // cards, with no padding to seven.
                _td.Cards.Clear();
                if (playerImIn.Cards != null)
                    _td.Cards.AddRange(GetCardStrings(playerImIn.Cards));

                if (table.Info.PublicCards != null)
                    _td.Cards.AddRange(GetCardStrings(table.Info.PublicCards));

                for (int i = 0; i < seatsResort.Length; i++)
                {
                    // Disabled seats are skipped, leaving their slots at whatever values they
                    // already hold.
                    if (!table.IsSeatDisable(i))
                    {
                        var player = seatsResort[i];
                        int replayersIndex = GetMappedIndex(i, table.IsRaceTrack);

                        // A seat counts only if it holds a player who has cards, is not sitting
                        // out and is in playersPlayingHand.
                        if (player != null && player.Cards != null && player.Status != PlayerStatus.Sitout && playersPlayingHand.Contains(player) && replayersIndex != -1)
                        {
                            _td.InGame[replayersIndex] = true;
                            _td.Bets[replayersIndex] = Formatting.RawNumberToDecimalForCurrency(player.MoneyBid, table.CurrencyPlay);
                            _td.Stacks[replayersIndex] = Formatting.RawNumberToDecimalForCurrency(player.Money, table.CurrencyPlay);
                            _td.EmptySeats[replayersIndex] = false;
                            _td.Names[replayersIndex] = player.Name;
                        }
                    }
                }

                //We arrived to the end
                if (msg.IdPlayer == cpge.MyId)
                {
                    // Serialize must run before the reset, because SetEmptyValues replaces the
                    // snapshot object being written.
                    Serialize();
                    SetEmptyValues();
                }
            }


        }

        private List<string> GetCardStrings(List<Card> cards)
        {
            List<string> list = new List<string>();
            foreach (var card in cards)
            {
                list.Add(GetCardName(card.Number, card.Suit));

            }
            return list;
        }

        /// <summary>
        /// Compresses a table position into a slot index. A position found in the layout's list
        /// returns its list index, and any other position passes through unchanged. Example on a
        /// racetrack table: position 4 sits at index 2 of {1,2,4,6,7,9} and maps to 2, while
        /// position 3 is not listed and stays 3.
        /// </summary>
        private int GetMappedIndex(int index, bool isRacetrack)
        {
            List<int> mapping;
            if (isRacetrack)
                mapping = new List<int>(MAX_SEATS) { 1, 2, 4, 6, 7, 9 };
            else
                mapping = new List<int>(MAX_SEATS) { 0, 1, 3, 5, 7, 8 };

            int mappedIndex = mapping.FindIndex((i) => i == index);
            return mappedIndex == -1 ? index : mappedIndex;
        }

        private void Serialize()
        {
            string json = JsonConvert.SerializeObject(_td);
            // CreateDirectory does nothing when the folder already exists; WriteAllText replaces
            // any earlier file of the same name.
            Directory.CreateDirectory(DIR_PATH);
            File.WriteAllText($"{DIR_PATH}\\{_fileName}.txt", json);
        }

        /// <summary>
        /// Folder of the running assembly, taken from its CodeBase URI with escaped characters such
        /// as %20 decoded.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        /// <summary>
        /// Static initializer, so AssemblyDirectory is evaluated once and the path stays fixed for
        /// the rest of the process.
        /// </summary>
        static string DIR_PATH = $"{AssemblyDirectory}\\{DIR_NAME}";

        internal void DeleteLog()
        {
            try
            {
                if (EnableHandLogging && File.Exists($"{DIR_PATH}\\{_fileName}.txt"))
                {
                    File.Delete($"{DIR_PATH}\\{_fileName}.txt");
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user rather than rethrown.
                WPFMessageBox.Show($"Cannot delete file {DIR_PATH}\\{_fileName}.txt {Environment.NewLine}{Environment.NewLine}More details: {Environment.NewLine}{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        public static void DeleteLogFolder()
        {
            //first delete files
            try
            {
                if (EnableHandLogging)
                {
                    DeleteDirectory(DIR_PATH);
                }
            }
            catch (Exception ex)
            {
                WPFMessageBox.Show($"Cannot delete folder {DIR_NAME} {Environment.NewLine}{Environment.NewLine}More details: {Environment.NewLine}{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends the description, then a newline and a JSON dump of the content, to the server
        /// through the given connection, or through CPGE.Current when none is given; nothing is
        /// written locally.
        /// </summary>
        public static void LogError(string errorDescription, object errorContent, CPGE cpge = null)
        {
            var s = errorDescription + Environment.NewLine + JsonConvert.SerializeObject(errorContent);
            (cpge ?? CPGE.Current).Send(new ClientMsg
            {
                Type = ClientMsgType.LogError,
                Str1 = s
            });
        }

        /// <summary>
        /// Ranks 11 to 14 become J, Q, K and A, and other ranks print as digits; the lowercased
        /// first letter of the suit name follows. Rank 10 therefore gives "10" plus that letter.
        /// </summary>
        static string GetCardName(int nb, CardSuit cardSuit)
        {
            string name;

            switch (nb)
            {
                case 11:
                    name = "J";
                    break;
                case 12:
                    name = "Q";
                    break;
                case 13:
                    name = "K";
                    break;
                case 14:
                    name = "A";
                    break;
                default:
                    name = nb.ToString();
                    break;
            }

            return name + cardSuit.ToString().Substring(0, 1).ToLower();
        }


        /// <summary>
        /// Deletes depth-first. File attributes are reset to Normal first because File.Delete
        /// throws on read-only files, and subfolders are emptied recursively. The final
        /// non-recursive Directory.Delete succeeds only once the folder is empty. A missing folder
        /// returns without effect.
        /// </summary>
        static void DeleteDirectory(string targetPath)
        {

            if (!Directory.Exists(targetPath))
                return;

            string[] files = Directory.GetFiles(targetPath);
            string[] dirs = Directory.GetDirectories(targetPath);

            foreach (string file in files)
            {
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
