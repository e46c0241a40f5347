/*
 * ModeCount, 3, counts only the three modes declared before it.
 */
namespace SyreVel.JnG
{
    public enum GameModeEnum
    {
        Casual = 0,
        Standard,
        HardCore,

        ModeCount,
        Arcade,
        BasicCampaign,
        Tetrix
    }
}
