/*
 * Marks a ServerMsg as handled by storing a fixed value in Value3; IsHandled tests for it.
 */
using PokerGameServer;

namespace PokerGame
{
    public static class ServerMsgExt
    {
        public static void Handled(this ServerMsg msg)
        {
            msg.Value3 = 777;
        }

        public static bool IsHandled(this ServerMsg msg)
        {
            return msg.Value3 == 777;
        }
    }
}
