/*
 * Holds progress counters for one level and the find indices the player has collected there, keyed
 * by find id. GetValidFindCount checks those indices against the level's current campaign data, so
 * only indices that still exist there are counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SyreVel.JnG
{
    public class LevelStats
    {
        private string _levelId;

        public int FinishCountInCampaign;
        public int TotalFinishCount;
        public int TopScore;
        public int HighestFinishDifficulty;
        public bool IsVisible;

        public Dictionary<string, HashSet<int>> FindDictionary;

        public LevelStats(string levelId)
        {
            this._levelId = levelId;
        }

        /// <summary>
        /// For example, recorded {1, 2, 5} against available {1, 5, 7} gives 2. Returns 0 when
        /// nothing is recorded, when either dictionary lacks the id, or when the campaign has no
        /// data for this level.
        /// </summary>
        public int GetValidFindCount(string findId)
        {
            int count = 0;

            LevelData levelData = GameJnG.Campaign.GetLevelData(_levelId);

            if (FindDictionary != null && FindDictionary.ContainsKey(findId) &&
                levelData != null && levelData.AvailableFindDictionary.ContainsKey(findId))
            {
                foreach (int index in FindDictionary[findId])
                {
                    if (levelData.AvailableFindDictionary[findId].Contains(index))
                        count++;
                }
            }
            return count;
        }
    }
}
