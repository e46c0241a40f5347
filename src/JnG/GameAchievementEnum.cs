/*
 * Numbers achievements from zero in declaration order, with UNKNOWN at -1 outside that range.
 * MAX_ACH comes last, so its value, 40, equals the count of real entries before it. Inserting a
 * member anywhere shifts the value of every member after it, which changes any stored numeric
 * achievement value.
 */
namespace SyreVel.JnG
{
    public enum GameAchievementEnum
    {
        UNKNOWN = -1,

        ACH_BOSS_ROXTEDY = 0,
        ACH_BOSS_MEGATANK,
        ACH_BOSS_KRAKEN,
        ACH_BOSS_TITAN,
        ACH_BOSS_GIGANT,
        ACH_BOSS_BEER,
        ACH_BOSS_QUEEN,

        ACH_XMAS_PRESENT,
        ACH_XMAS_SLEDGER,

        ACH_WIN_RACE,

        ACH_SECRET_LEVEL_MOON2,
        ACH_SECRET_LEVEL_RACE,
        ACH_SECRET_LEVEL_XMAS,

        ACH_LEVEL_WIN_1,
        ACH_SCORE_1,
        ACH_SCORE_2,
        ACH_DRONE_COUNT,
        ACH_DAMAGE_CAUSED_1,
        ACH_DAMAGE_ABSORBED_LEVEL,
        ACH_DAMAGE_ABSORBED_TOTAL,
        ACH_DPS_1,
        ACH_FIRED_SHOTS_1,
        ACH_BONUS_COUNT_1,

        ACH_KILL_MAN_1,
        ACH_KILL_ENEMY_1,
        ACH_KILL_BOSS_1,

        ACH_SECRET_ALL,
        ACH_HITCHIKER_ALL,
        ACH_FIRST_ITEM_SET,
        ACH_HEAT_MAX,

        ACH_TETRIX_SCORE,
        ACH_CARGO_UNLOCK_1,
        ACH_CARNAGE_TV_MAX,
        ACH_DRUNKEN_MASTER,

        ACH_WIN_CAMPAIGN,
        ACH_WIN_CAMPAIGN_HC,
        
        ACH_DIFF_MAX,
        ACH_NO_KILL_WIN,
        ACH_WIN_NO_DAMAGE_ABSORBED,
        ACH_ALL_MEDALS,

        MAX_ACH
    }
}
