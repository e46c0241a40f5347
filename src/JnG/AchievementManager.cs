/*
 * Tracks per-level achievement progress. Two count arrays indexed by AchievementCountTypeEnum hold
 * what a level offers and what the player has reached. Alongside them it keeps damage totals,
 * finds, taken items, taken bounty villains, unhidden levels and medals. Gameplay code raises the
 * counts, and GetLevelCountPercent turns a pair of counts into a percentage. The two Clear methods
 * reset the achieved side and the available side separately. CheckpointInfo copies these public
 * fields out and later writes them back, sometimes by assigning new collections.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.JnG {
public class AchievementManager {
  
  public int[] LevelAvailableCountArray;
  public int[] LevelAchievedCountArray;
  public HashSet<HeroMedalEnum> LevelAchievedMedalSet;

  public float DamageCaused;
  public float HeroDamageAbsorbed;

  /// <summary>
  /// Keyed by a string id, each set holds the int numbers achieved for it, in the same shape as
  /// LevelData.AvailableFindDictionary.
  /// </summary>
  public Dictionary<string, HashSet<int>> LevelAchievedFindDictionary;
  public List<HeroItemData> LevelTakenItemDataList;
  public HashSet<string> LevelTakenBountyVillainSet;
  public List<string> LevelUnhideList;
  
  public AchievementManager() {
    // Both count arrays are indexed by (int)AchievementCountTypeEnum, so they are sized by MaxCount.
    int length = (int)AchievementCountTypeEnum.MaxCount;
    LevelAvailableCountArray = new int[length];
    LevelAchievedCountArray = new int[length];
    LevelUnhideList = new List<string>();
    LevelAchievedFindDictionary = new Dictionary<string, HashSet<int>>();
    LevelTakenItemDataList = new List<HeroItemData>();
    LevelTakenBountyVillainSet = new HashSet<string>();
    LevelAchievedMedalSet = new HashSet<HeroMedalEnum>();
  }

  public void RaiseLevelAchievedCount(AchievementCountTypeEnum type) {
    ChangeLevelAchievedCount(type, 1);
  }

  /// <summary>
  /// The delta may be negative, so this can lower a count as well as raise it; no bounds are
  /// checked.
  /// </summary>
  public void ChangeLevelAchievedCount(AchievementCountTypeEnum type, int delta) {
    LevelAchievedCountArray[(int)type] += delta;
  }

  public void RaiseLevelAvailableCount(AchievementCountTypeEnum type) {
    LevelAvailableCountArray[(int)type]++;
  }

  /// <summary>
  /// Cheaters get nothing unless Options.MasterOfTheUniverse is set. The medal goes into this
  /// level's set and into the lifetime TotalStats. Only when the lifetime count reaches exactly 1,
  /// the first time ever, is an item named from the medal's int value put into the cargo (medal 3
  /// gives "medal/medal_3"). Nothing is given if that item data is absent.
  /// </summary>
  public void AchieveMedal(HeroMedalEnum medal) {
    if (GameJnG.IsCheater && !Options.MasterOfTheUniverse) {
      GameCore.LogErr("Cheaters can't achieve any medals. Medal: {0}", medal);
      return;
    }

    LevelAchievedMedalSet.Add(medal);
    TotalStats.AddMedal(medal);

    if (TotalStats.GetMedalCount(medal) == 1) {
      HeroItemData heroItemData = GameCore.GetHeroItemData(string.Format("medal/medal_{0}", (int)medal));
      if (heroItemData != null) {
        HeroItem heroItem = new HeroItem(heroItemData);
        GameJnG.Cargo.SetItem(-1, heroItem);
      }
    }
  }

  /// <summary>
  /// Returns an integer percent of achieved over available, truncated: 2 of 3 gives 66, 3 of 4
  /// gives 75. A type with no available count reports 100, which also avoids dividing by zero. An
  /// achieved count above the available count yields more than 100.
  /// </summary>
  public int GetLevelCountPercent(AchievementCountTypeEnum type) {
    long count = LevelAvailableCountArray[(int)type];
    
    if (count <= 0) {
      return 100;
    } else {
      return (int)((float)LevelAchievedCountArray[(int)type] / (float)count * 100f);
    }
  }

  /// <summary>
  /// Resets only the achieved side and the per-level collections; available counts stay until
  /// ClearLevelAvailableValues runs.
  /// </summary>
  public void ClearLevelAchievedValues() {
    for (int a = LevelAchievedCountArray.Length - 1; a >= 0; a--) {
      LevelAchievedCountArray[a] = 0;
    }
    DamageCaused = 0;
    HeroDamageAbsorbed = 0;
    LevelUnhideList.Clear();
    LevelAchievedFindDictionary.Clear();
    LevelTakenItemDataList.Clear();
    LevelTakenBountyVillainSet.Clear();
    LevelAchievedMedalSet.Clear();
  }

  public void ClearLevelAvailableValues() {
    for (int a = LevelAvailableCountArray.Length - 1; a >= 0; a--) {
      LevelAvailableCountArray[a] = 0;
    }
  }

  /// <summary>
  /// A null object maps to Unknown.
  /// </summary>
  public static AchievementCountTypeEnum GetAchievementKillCountType(GameObject go) {
    if (go != null) {
      return GetAchievementKillCountType(go.TargetClass);
    }
    return AchievementCountTypeEnum.Unknown;
  }
  
  public void TakeVilalin(string id) {
    LevelTakenBountyVillainSet.Add(id);
  }

  /// <summary>
  /// Only the air, ground, boss, building and man classes map to a kill counter; any other class
  /// returns Unknown.
  /// </summary>
  public static AchievementCountTypeEnum GetAchievementKillCountType(TargetClass targetClass) {
    AchievementCountTypeEnum count = AchievementCountTypeEnum.Unknown;
    switch (targetClass) {
      case TargetClass.EnemyAir:
        count = AchievementCountTypeEnum.KillCountAirEnemy;
        break;
      case TargetClass.EnemyGround:
        count = AchievementCountTypeEnum.KillCountGroundEnemy;
        break;
      case TargetClass.Boss:
        count = AchievementCountTypeEnum.KillCountBoss;
        break;
      case TargetClass.Building:
        count = AchievementCountTypeEnum.KillCountBuilding;
        break;
      case TargetClass.Man:
        count = AchievementCountTypeEnum.KillCountMan;
        break;
    }
    return count;
  }
}
}
