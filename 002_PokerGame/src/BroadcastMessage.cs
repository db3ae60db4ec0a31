using System;
using System.Collections.Generic;
using PokerGameServer;

namespace PokerGame
{
    /// <summary>
    /// The broadcast messages waiting to be read (server MessageInfo and the client's own notices
    /// such as the disconnection), shown one at a time by ucBroadcastMessage. Safe to use from any
    /// thread; MessageChanged is raised on the calling thread.
    /// </summary>
    public static class BroadcastMessage
    {
        public class Item
        {
            public string Message { get; set; }
            /// <summary>
            /// The tournament the message invites to, 0 for none.
            /// </summary>
            public int IdTournamentTemplate { get; set; }
            /// <summary>
            /// The message's Value: the lowest is shown first (the disconnection notice uses -1).
            /// </summary>
            internal long Priority;
        }

        private static readonly List<Item> Messages = new List<Item>();

        public static event Action MessageChanged;

        public static void AddMessage(ServerMsg msg)
        {
            lock (Messages)
            {
                Messages.Add(new Item { Message = msg.Text, IdTournamentTemplate = msg.IdTournament, Priority = msg.Value });
            }
            MessageChanged?.Invoke();
        }

        /// <summary>
        /// Removes every message with this text.
        /// </summary>
        public static void RemoveMessage(string text)
        {
            lock (Messages)
            {
                Messages.RemoveAll(m => m.Message == text);
            }
            MessageChanged?.Invoke();
        }

        /// <summary>
        /// The message with the lowest priority value, the oldest among equals; null when none is
        /// left.
        /// </summary>
        public static Item GetTopMessage()
        {
            lock (Messages)
            {
                Item top = null;
                foreach (var m in Messages)
                {
                    if (top == null || m.Priority < top.Priority)
                        top = m;
                }
                return top;
            }
        }

        public static void RemoveTopMessage()
        {
            lock (Messages)
            {
                Messages.Remove(GetTopMessage());
            }
            MessageChanged?.Invoke();
        }
    }
}
