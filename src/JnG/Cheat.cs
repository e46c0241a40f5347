/*
 * Holds three static on/off switches, each starting false and shared by every caller.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.JnG
{
    public struct Cheat
    {
        public static bool NoHeat = false;
        public static bool NoDamage = false;
        public static bool FullMana = false;
    }
}
