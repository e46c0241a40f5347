/*
 * Pairs a text string with integer x and y coordinates.
 */
namespace SyreVel.Debug
{
    internal struct DebugPrint
    {
        public string text;
        public int x;
        public int y;
    }
}
