/*
 * Lists counted quantities from zero; MaxCount equals the ten real entries, and Unknown is -1.
 */
namespace SyreVel.JnG
{
    public enum AchievementCountTypeEnum
    {
        Cash = 0,
        BonusCount,
        KillCountAirEnemy,
        KillCountGroundEnemy,
        KillCountBuilding,
        KillCountMan,
        FiredShots,
        KillCountBoss,
        Score,
        KillCountShip,

        MaxCount,
        Unknown = -1
    }
}
