/*
 * Kinds of on-screen message, numbered from None 0 to Collapse 5.
 */
namespace PokerGame.uc
{
    public enum MessageType
    {
        None = 0,
        Information = 1,
        ImBack = 2,
        ServerShuttingDown = 3,
        ServerMessage = 4,
        Collapse = 5,
    }
}
