/*
 * Keeps process-wide lifetime statistics: kill, damage and score counters, find counts,
 * achievements and medal tallies. Recalculate derives the find counts from per-level stats,
 * compares them with the finds available across the campaign, and unlocks the related
 * achievements. Clear resets the counters and medals. The static constructor fills the achievement
 * table and 30 medal slots before first use.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // TotalStats
    //-----------------------------------------------------------------------------
    public static class TotalStats
    {
        // Constants
        public const int MaxVillainCount = 10;

        // Find count
        public static int FindSecretCount { get; private set; }
        public static int FindHitchhikerCount { get; private set; }
        public static int MaxFindSecretCount { get; private set; }
        public static int MaxFindHitchhikerCount { get; private set; }

        // Game stats
        public static int Score;
        public static int KillCountAirEnemy;
        public static int KillCountGroundEnemy;
        public static int KillCountBoss;
        public static int KillCountMan;
        public static double DamageCaused;
        public static float HeroDamageAbsorbed;
        public static int FiredShots;
        public static int LevelWinCount;
        public static int CargoUnlockCount;
        public static int BonusTakenCount;

        // Game achievements
        public static Dictionary<GameAchievementEnum, GameAchievement> GameAchievementDictionary;

        // Game medals
        public static int[] MedalArray;

        // Constructor
        static TotalStats()
        {
            TotalStats.ClearGameAchievements();
            TotalStats.MedalArray = new int[30];
        }

        // Methods
        public static void Recalculate()
        {
            // Found counts come from the saved level stats; the maxima come from every campaign
            // level's available finds.
            TotalStats.FindSecretCount = 0;
            TotalStats.FindHitchhikerCount = 0;
            if (GameJnG.LevelStatsDictionary != null)
            {
                foreach (KeyValuePair<string, LevelStats> keyValuePair in GameJnG.LevelStatsDictionary)
                {
                    LevelStats levelStats = keyValuePair.Value;
                    TotalStats.FindSecretCount += levelStats.GetValidFindCount("secret");
                    TotalStats.FindHitchhikerCount += levelStats.GetValidFindCount("hitchhiker");
                }
            }
            TotalStats.MaxFindSecretCount = 0;
            TotalStats.MaxFindHitchhikerCount = 0;
            foreach (LevelData levelData in GameJnG.Campaign.GetOrderedLevelDataList())
            {
                if (levelData.AvailableFindDictionary != null)
                {
                    if (levelData.AvailableFindDictionary.ContainsKey("secret"))
                    {
                        TotalStats.MaxFindSecretCount += levelData.AvailableFindDictionary["secret"].Count;
                    }
                    if (levelData.AvailableFindDictionary.ContainsKey("hitchhiker"))
                    {
                        TotalStats.MaxFindHitchhikerCount += levelData.AvailableFindDictionary["hitchhiker"].Count;
                    }
                }
            }
            // If the campaign defines no finds of a kind, both counts are 0 and the unlock fires
            // anyway.
            if (TotalStats.FindSecretCount >= TotalStats.MaxFindSecretCount)
            {
                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_SECRET_ALL);
                GameJnG.AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_SECRET_ALL);
            }
            if (TotalStats.FindHitchhikerCount >= TotalStats.MaxFindHitchhikerCount)
            {
                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_HITCHIKER_ALL);
            }
        }

        public static void Clear()
        {
            TotalStats.KillCountAirEnemy = 0;
            TotalStats.KillCountGroundEnemy = 0;
            TotalStats.KillCountBoss = 0;
            TotalStats.KillCountMan = 0;
            TotalStats.CargoUnlockCount = 0;
            TotalStats.BonusTakenCount = 0;
            TotalStats.DamageCaused = 0.0;
            TotalStats.HeroDamageAbsorbed = 0f;
            TotalStats.FiredShots = 0;
            TotalStats.Score = 0;
            TotalStats.LevelWinCount = 0;
            // Achievements are rebuilt only when the Steam manager is not initialized. Find counts
            // are left for Recalculate to set.
            if (!GameCore.SteamManager.IsInitialized)
            {
                TotalStats.ClearGameAchievements();
            }
            // Medals are replaced by a fresh 30-slot array.
            TotalStats.MedalArray = new int[30];
        }

        public static void AddMedal(HeroMedalEnum medal)
        {
            // Medal enum values index the array directly, so each must be below 30.
            TotalStats.MedalArray[(int)medal]++;
        }

        /// <summary>
        /// Returns true only if every one of the 30 slots has been awarded at least once.
        /// </summary>
        public static bool HasAllMedals()
        {
            int[] medalArray = TotalStats.MedalArray;
            for (int i = 0; i < medalArray.Length; i++)
            {
                if (medalArray[i] <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public static int GetMedalCount(HeroMedalEnum medal)
        {
            return TotalStats.MedalArray[(int)medal];
        }

        public static void ClearGameAchievements()
        {
            TotalStats.GameAchievementDictionary = new Dictionary<GameAchievementEnum, GameAchievement>();
            // Adds one entry for each integer value from ACH_BOSS_ROXTEDY up to 39, stepping the
            // enum as a number.
            GameAchievementEnum gameAchievementEnum = GameAchievementEnum.ACH_BOSS_ROXTEDY;
            while ((int)gameAchievementEnum < 40)
            {
                TotalStats.GameAchievementDictionary.Add(gameAchievementEnum, new GameAchievement(gameAchievementEnum));
                gameAchievementEnum++;
            }
        }
    }
}
