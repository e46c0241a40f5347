/*
 * Names the autopilot modes and tracks horizontal and vertical progress in two separate state
 * enums, so each axis has its own state; every enum starts with None as its default zero value.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.JnG
{
    public enum HeroAutopilotMode
    {
        None,
        LevelIncomming,       // --> Level
        LevelFlyOut,          // --> Dock / Shop
        ShopMenuPreview,      // --> Level ~~ ShopMenuProfile
        ShopMenuProfile,      // --> Profile ~~ ShopMenuPreview
        MainMenu,             // --> Dock
        BlackHole,            // -->
    }

    public enum HeroAutopilotStateXEnum
    {
        None,
        MoveRight,
        MoveLeft,
        Wait,
        OnPosition,
        FlyOutOfGame,
        OutOfGame,
    }

    public enum HeroAutopilotStateYEnum
    {
        None,
        MoveUp,
        MoveDown,
        Wait,
        ToSafeLine,
    }
}
