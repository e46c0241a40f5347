/*
 * Holds a console message's text and kind, the message kinds, and four show and hide states.
 */
namespace SyreVel.Debug
{
    internal struct ConsoleMessage
    {
        public string Text;
        public ConsoleMessageType Type;
    }

    public enum ConsoleMessageType
    {
        Normal,
        Error,
        System,
        Command,
        Cheat
    }

    internal enum ConsoleStateEnum
    {
        Hidden,
        Showing,
        Hiding,
        Visible
    }
}
