/*
 * Choices for CSV fields that are missing and for reacting to parse errors.
 */
namespace PokerGameServer.IO
{
    public enum MissingFieldAction
    {
        ParseError = 0,
        ReplaceByEmpty = 1,
        ReplaceByNull = 2,
    }

    public enum ParseErrorAction
    {
        RaiseEvent = 0,
        AdvanceToNextLine = 1,
        ThrowException = 2,
    }
}
