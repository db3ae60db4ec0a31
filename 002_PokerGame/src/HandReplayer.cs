/*
 * Requests a hand replay from the server and opens it in a table window when the data arrives.
 * View subscribes the static message handler on first use, records which window, if any, should
 * show the hand, and sends the request. The handler matches the reply by hand number and shows an
 * error box on failure. Otherwise it starts the replay on the UI thread in the given window, an
 * existing replay window or a new one.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using PokerGame.Common;
using PokerGameServer;
using PokerGameServer.Models;

namespace PokerGame
{
    public static class HandReplayer
    {
        /// <summary>
        /// Pending requests keyed by hand number; a null value means the replay window is picked or
        /// created when the reply arrives.
        /// </summary>
        private static readonly ConcurrentDictionary<long, IWinTable> HandNumberTableToPop = new ConcurrentDictionary<long, IWinTable>();
        private static bool _hookToReceivedData = false;

        public static Type winTableType { get; set; } = null;

        public static void View(long handNumber, IWinTable winTable = null)
        {
            if (!_hookToReceivedData)
            {
                CPGE.Current.OnCustomMessage += Current_OnCustomMessage;
                _hookToReceivedData = true;
            }

            // A repeated request for the same hand replaces the earlier target window.
            HandNumberTableToPop[handNumber] = winTable;

            CPGE.Current.Send(new ClientMsg
            {
                Type = ClientMsgType.HandReplay2,
                Value = handNumber
            });
        }

        private static void Current_OnCustomMessage(CPGE sender, CustomMessageType type, object msg)
        {
            if (type == CustomMessageType.HandReplayData)
            {
                var replayData = msg as HandReplayData;

                if (replayData != null && replayData.Error != HandReplayDataError.None)
                {
                    WPFMessageBox.Show(String.Format("{0} {1}{2}{3}", Dic.Get("ReplayerYouCantOpenHand"), replayData.HandNumber, Environment.NewLine, Dic.Get("ReplayerYouWereNotParticipatingInHand")));

                    return;
                }

                // TryRemove lets each reply open at most one window and ignores hands not
                // requested through View. On an error reply the entry stays in the map.
                if (HandNumberTableToPop.TryRemove(replayData.HandNumber, out IWinTable winTable))
                {
                    // Window work must run on the WPF dispatcher thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (winTable == null)
                            winTable = GetReplayerWindow();

                        winTable.StartReplay(replayData);
                        (winTable as Window).Show();
                    });
                }

            }
        }

        /// <summary>
        /// Reuses the first open window whose table is a replay. Otherwise it builds winTableType
        /// through its public parameterless constructor, falling back to WinTable when no type is
        /// set.
        /// </summary>
        private static IWinTable GetReplayerWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if ((window as IWinTable)?.Table.IsReplay == true)
                    return window as IWinTable;              

            }
            if (winTableType != null)
                return (IWinTable)winTableType.GetConstructor(Type.EmptyTypes)?.Invoke(null);
            else
                return new WinTable();
        }

        public static bool TryActivateReplayerWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is IWinTable && ((IWinTable)window).Table.IsReplay)
                {
                    window.Activate();
                    return true;
                }
            }

            return false;
        }
    }
}
