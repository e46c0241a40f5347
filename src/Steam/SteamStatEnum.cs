/*
 * Stat identifiers numbered 0 to 12. MAX_STAT = 13 is one past the last and gives their count.
 */
namespace SyreVel.Steam
{
	public enum SteamStatEnum
	{
		STAT_EARLY_ACCESS = 0,
		STAT_VERSION = 1,

		STAT_DIFF = 2,
		STAT_LEVEL_WIN = 3,
		STAT_SCORE = 4,
		STAT_DAMAGE_CAUSED = 5,
		STAT_DAMAGE_ABSORBED = 6,
		STAT_KILL_BOSS = 7,
		STAT_KILL_ENEMY = 8,
		STAT_KILL_MAN = 9,
		STAT_CARGO_UNLOCK = 10,
		STAT_FIRED_SHOTS = 11,

		STAT_BONUS_COUNT = 12,
		MAX_STAT = 13
	}
}
