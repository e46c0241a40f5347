/*
 * Loads the campaign from campaign.txt, an ini file with a default campaign that lists stages and
 * their levels. Difficulty-specific campaign sections start as a copy of the default and override
 * parts of it. Level entries are looked up in GameJnG.LevelDataDictionary, filled beforehand from
 * level_set.txt, so stages hold references to those shared LevelData objects rather than copies.
 * Campaign then answers lookups by level id, file name or stage number. It also shows or hides
 * secret levels through the visibility flag in GameJnG.LevelStatsDictionary.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SyreVel.JnG {

public class LevelData {
  public string Id;
  public string TextId;

  public string FileName;
  public bool FileExists;
  public string LoadingAtlasId;
  public string WinToLevelId;
  
  public bool IsMandatory = true;
  /// <summary>
  /// A hidden level stays out of view until its LevelStats entry is marked visible; see IsVisible.
  /// </summary>
  public bool IsHidden;
  public bool IsFinalLevel;
  public int DebriefingMode = 1;

  public Vector2 PlanetMapPosition;
  public int PlanetNumber;
  public int PreviewNumber;
  public int PlanetInfoOffset;
  
  /// <summary>
  /// A value of -1 means unset: FactorManager uses a level value only when it is zero or more and
  /// otherwise falls back to the difficulty-based factor.
  /// </summary>
  public float DamageToHeroFactor = -1;
  public float HPFactor = -1;
  public float ScoreFactor = -1;

  public Dictionary<string, HashSet<int>> AvailableFindDictionary;

  /// <summary>
  /// A level that isn't hidden is always visible. A hidden one is visible only when it has a
  /// LevelStats entry whose IsVisible is set.
  /// </summary>
  public bool IsVisible {
    get {
      if (IsHidden) {
        LevelStats levelStats;
        if (!GameJnG.TryGetLevelStats(this, out levelStats) ||
            !levelStats.IsVisible) {
          return false;
        }
      }
      return true;
    }
  }
  
  
  public LevelData() {
    AvailableFindDictionary = new Dictionary<string, HashSet<int>>();
  }

  public override string ToString() {
    return Id;
  }
}

public class StageData {
  public int Number;
  public string Id;
  public string ShopLevelFileName;
  public float TestRangeHPFactor;
  public List<LevelData> LevelDataList;

  public StageData() {
    LevelDataList = new List<LevelData>();
  }

  /// <summary>
  /// The clone gets a new list, so clearing or refilling it leaves this stage alone, but the
  /// entries are the same LevelData instances.
  /// </summary>
  public StageData Clone() {
    StageData stage = new StageData();
    stage.Number = Number;
    stage.ShopLevelFileName = ShopLevelFileName;
    stage.TestRangeHPFactor = TestRangeHPFactor;
    if (LevelDataList != null) {
      stage.LevelDataList = new List<LevelData>();
      foreach (var l in LevelDataList) {
        stage.LevelDataList.Add(l);
      }
    }
    return stage;
  }

  public override string ToString() {
    return Id;
  }
}

public class Campaign {
  
  public List<StageData> StageDataList;

  public Campaign() {
    StageDataList = new List<StageData>();
  }

  public string GetShopLevelFileName(int stageNumber) {
    var stage = GetStageData(stageNumber);
    if (stage == null) {
      return null;
    }
    return stage.ShopLevelFileName;
  }
  
  /// <summary>
  /// Returns the levels of all stages in ascending stage number, each stage's levels in listed
  /// order, whatever order the stages were loaded in.
  /// </summary>
  public List<LevelData> GetOrderedLevelDataList() {
    List<LevelData> list = new List<LevelData>();
    foreach (var stageData in StageDataList.OrderBy(s => s.Number)) {
      list.AddRange(stageData.LevelDataList);
    }
    return list;
  }

  /// <summary>
  /// Searches stages in list order and returns the first level with a matching id, or null.
  /// </summary>
  public LevelData GetLevelData(string id) {
    foreach (var stage in StageDataList) {
      var levelData = stage.LevelDataList.FirstOrDefault(d => Utils.Equals(d.Id, id));
      if (levelData != null) {
        return levelData;
      }
    }
    return null;
  }
  
  public LevelData GetLevelDataByFileName(string fileName) {
    foreach (var stage in StageDataList) {
      var levelData = stage.LevelDataList.FirstOrDefault(d => Utils.Equals(d.FileName, fileName));
      if (levelData != null) {
        return levelData;
      }
    }
    return null;
  }

  /// <summary>
  /// Each stage is cloned, so Load on the copy can clear a stage's level list without touching the
  /// source campaign.
  /// </summary>
  public Campaign Clone() {
    Campaign campaign = new Campaign();
    if (StageDataList != null) {
      campaign.StageDataList = new List<StageData>();
      foreach (StageData stage in StageDataList) {
        campaign.StageDataList.Add(stage.Clone());
      }
    }
    return campaign;
  }

  /// <summary>
  /// Matches by id rather than by reference; returns 0 when the level is null or belongs to no
  /// stage.
  /// </summary>
  public int GetStageNumberByLevelData(LevelData levelData) {
    if (levelData != null) {
      for (int i = 0; i < StageDataList.Count; i++) {
        var stage = StageDataList[i];
        foreach (var l in stage.LevelDataList) {
          if (Utils.Equals(l.Id, levelData.Id)) {
            return stage.Number;
          }
        }
      }
    }
    return 0;
  }

  public StageData GetStageData(int stageNumber) {
    // Returns the first stage with that number, or null.
    return StageDataList.FirstOrDefault(s => s.Number == stageNumber);
  }

  public static Campaign LoadCampaign(int difficulty) {
    return LoadCampaign("campaign.txt", difficulty);
  }

  /// <summary>
  /// Creates a LevelStats entry for any hidden level that lacks one, so IsVisible can turn true for
  /// every hidden level.
  /// </summary>
  public void ShowAllSecretLevels() {
    foreach (StageData stageData in StageDataList) {
      foreach (LevelData levelData in stageData.LevelDataList) {
        if (levelData.IsHidden) {
          LevelStats levelStats;
          if (!GameJnG.LevelStatsDictionary.TryGetValue(levelData.Id, out levelStats)) {
            levelStats = new LevelStats(levelData.Id);
            GameJnG.LevelStatsDictionary[levelData.Id] = levelStats;
          }
          levelStats.IsVisible = true;
        }
      }
    }
  }

  /// <summary>
  /// Clears IsVisible on every stored stats entry, hidden or not; levels without an entry are
  /// already invisible.
  /// </summary>
  public static void HideAllSecretLevels() {
    if (GameJnG.LevelStatsDictionary != null) {
      foreach (LevelStats levelStats in GameJnG.LevelStatsDictionary.Values) {
        levelStats.IsVisible = false;
      }
    }
  }

  /// <summary>
  /// Fills GameJnG.LevelDataDictionary first, because Load resolves level ids through it. The scan
  /// looks for [campaign] main sections, and the default one must come before any difficulty
  /// section or null is returned. The section whose int value equals the difficulty is loaded on
  /// top of a clone of the default, and the scan stops there. With no match the default itself is
  /// returned. For example, difficulty 2 uses the default plus the overrides under a campaign
  /// section with value 2.
  /// </summary>
  private static Campaign LoadCampaign(string fileName, int difficulty) {
    GameJnG.LoadLevelData("level_set.txt");

    Campaign requestedCampaign = null;
    Campaign defaultCampaign = null;

    using (var iniFile = IniFile.OpenFromContent(fileName)) {
      while (iniFile.NextLine(true)) {
        if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("campaign")) {
          if (iniFile.ValueEquals("default")) {
            defaultCampaign = new Campaign();
            defaultCampaign.Load(iniFile);
          }
          else {
            if (defaultCampaign == null) {
              iniFile.LogErr("Undefined [campaign = default] - unable to load [campagn = {0}]", difficulty);
              return null;
            }

            if (iniFile.GetIntValue(0) == difficulty) {
              requestedCampaign = defaultCampaign.Clone();
              requestedCampaign.Load(iniFile);
              break;
            }
          }
        }
      }
    }

    return requestedCampaign ?? defaultCampaign;
  }

  /// <summary>
  /// Reads lines until the next [campaign] or [end] main section. A [stage = N] section reuses the
  /// stage with that number and empties its level list so the section's levels replace it;
  /// otherwise it adds a new stage. Inside a stage, level sub-sections append levels, and
  /// shop_level and test_range_hp_factor set stage values. The factor keys apply to the level most
  /// recently set.
  /// </summary>
  public bool Load(IniFile iniFile) {
    StageData stageData = null;
    LevelData levelData = null;
    while (iniFile.NextLine(true)) {
      if (iniFile.ValueType == IniFileValueType.MainSection && (iniFile.KeyEquals("campaign") || iniFile.KeyEquals("end"))) {   // End of campaign section
        break;
      }
      if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("stage")) {
        int number = iniFile.GetIntValue(0);
        stageData = StageDataList.FirstOrDefault(s => s.Number == number);
        if (stageData != null) {
          stageData.LevelDataList.Clear();
        }
        else {
          stageData = new StageData();
          stageData.Id = Utils.ToLowerLazy(iniFile.Value);
          stageData.Number = number;
          StageDataList.Add(stageData);
        }
        // Factor keys after a stage header but before any level belong to no level and are
        // ignored.
        levelData = null;
      }
      else {
        if (stageData != null) {
          if (iniFile.ValueType == IniFileValueType.SubSection && iniFile.KeyEquals("level")) {    // Level
            string id = Utils.ToLowerLazy(iniFile.Value);
            // Ids absent from the dictionary add nothing and leave levelData as it was.
            if (GameJnG.LevelDataDictionary.ContainsKey(id)) {   // It may not be in the dictionary if it doesn't exist
              levelData = GameJnG.LevelDataDictionary[id];
              stageData.LevelDataList.Add(levelData);
            }
            continue;
          }
          if (iniFile.KeyEquals("shop_level")) {
            stageData.ShopLevelFileName = iniFile.Value;
            continue;
          }
          if (iniFile.KeyEquals("test_range_hp_factor")) {
            stageData.TestRangeHPFactor = iniFile.GetFloatValue(0f);
            continue;
          }
        }
        // These write into the shared LevelData object from GameJnG.LevelDataDictionary, so the
        // value is seen wherever that level is used, including by other campaign instances.
        if (levelData != null) {
          if (iniFile.KeyEquals("hp_factor")) {
            levelData.HPFactor = iniFile.GetFloatValue(0f);
          }
          else if (iniFile.KeyEquals("damage_to_hero_factor")) {
            levelData.DamageToHeroFactor = iniFile.GetFloatValue(0f);
          }
          else if (iniFile.KeyEquals("score_factor")) {
            levelData.ScoreFactor = iniFile.GetFloatValue(0f);
          }
        }
      }
    }

    // Stages without shop_level fall back to level/shop/shop_0/level.txt. A missing shop file is
    // only logged, and Load still returns true.
    foreach (var stage in StageDataList) {
      if (stage.ShopLevelFileName == null) {
        stage.ShopLevelFileName = Path.Combine("level", "shop", "shop_0", "level.txt");
      }
      if (!GameContent.FileExits(stage.ShopLevelFileName)) {
        GameCore.LogErr("Shop level file '{0}' not found.", stage.ShopLevelFileName);
      }
    }

    return true;
  }

  /// <summary>
  /// Reads GameJnG.Campaign rather than this instance. Levels without stats are printed with the
  /// values of a fresh LevelStats.
  /// </summary>
  public void DebugPrint() {
    GameCore.Log("--- CAMPAIGN ---");
    foreach (StageData stage in GameJnG.Campaign.StageDataList) {
      GameCore.Log(string.Format("[stage = {0}]", stage.Number));
      foreach (LevelData level in stage.LevelDataList) {
        LevelStats levelStats;
        if (GameJnG.LevelStatsDictionary.Keys.Contains(level.Id)) {
          levelStats = GameJnG.LevelStatsDictionary[level.Id];
        } else {
          levelStats = new LevelStats(level.Id);
        }
        GameCore.Log(string.Format("  {0} ('{1}'), Finishes: {2} / {3}, Best: {4}", 
          level.Id, 
          level.FileName, 
          levelStats.FinishCountInCampaign, 
          levelStats.TotalFinishCount,
          levelStats.TopScore));
      }
    }
  }
}
}
