/*
 * Snapshots level progress at a checkpoint and restores it after a restart. Save copies
 * AchievementManager's counts and collections, the level score, each hero's HP, shield and mana,
 * and the first hero's HUD counters. Collections are copied on save and copied again on restore,
 * so play after either step never changes the stored snapshot. On restore,
 * AplyValuesBeforeBeginLevel hands back the HUD counters, ApplyPosition places the camera, and
 * ApplyValues writes everything else back.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SyreVel.JnG {

public class HeroCheckPointInfo {
  public float HP;
  public float Shield;
  public float Mana;

  /// <summary>
  /// Values are read once here; later changes to the hero don't reach this object.
  /// </summary>
  public HeroCheckPointInfo(Hero hero) {
    HP = hero.MyObject.CurrentHP;
    Shield = hero.Shield;
    Mana = hero.Mana;
  }
}

  

  public class CheckpointInfo {

  public bool IsSaved;
  public Vector2 Position;
  public int[] AchievedCountArray;
  public int[] AvailableCountArray;
  public float DamageCausing;
  public float HeroDamageAbsorbed;
  public Dictionary<string, HashSet<int>> AchievedFindDictionary;
  public List<string> LevelUnhideList;
  public List<HeroCheckPointInfo> HeroInfoList;
  public int LevelScore;
  public List<HUDCounter> HUDCounterList;
  public List<HeroItemData> TakenItemDataList;
  public HashSet<string> TakenBountyVillainSet;

  /// <summary>
  /// Clears the flag, the count arrays, the HUD counters and the damage totals. The other
  /// collections keep their last values until the next Save replaces them.
  /// </summary>
  public void Clear() {
    IsSaved = false;
    AchievedCountArray = null;
    AvailableCountArray = null;
    HUDCounterList = null;
    DamageCausing = 0;
    HeroDamageAbsorbed = 0;
  }

  /// <summary>
  /// The arrays are sized from the live arrays, so ApplyValues can copy back into those arrays in
  /// place. Reads GameJnG.HeroList[0], so at least one hero must exist.
  /// </summary>
  public void Save(Vector2 position) {
    Position = position;
    AchievedCountArray = new int[GameJnG.AchievementManager.LevelAchievedCountArray.Length];
    GameJnG.AchievementManager.LevelAchievedCountArray.CopyTo(AchievedCountArray, 0);
    AvailableCountArray = new int[GameJnG.AchievementManager.LevelAvailableCountArray.Length];
    GameJnG.AchievementManager.LevelAvailableCountArray.CopyTo(AvailableCountArray, 0);
    DamageCausing = GameJnG.AchievementManager.DamageCaused;
    HeroDamageAbsorbed = GameJnG.AchievementManager.HeroDamageAbsorbed;
    AchievedFindDictionary = new Dictionary<string, HashSet<int>>();
    foreach (KeyValuePair<string, HashSet<int>> pair in GameJnG.AchievementManager.LevelAchievedFindDictionary) {
      if (!AchievedFindDictionary.ContainsKey(pair.Key)) {
        AchievedFindDictionary[pair.Key] = new HashSet<int>(pair.Value);
      }
      else {
        foreach (int number in pair.Value) {
          AchievedFindDictionary[pair.Key].Add(number);
        }
      }
    }
    TakenItemDataList = new List<HeroItemData>(GameJnG.AchievementManager.LevelTakenItemDataList);
    TakenBountyVillainSet = new HashSet<string>(GameJnG.AchievementManager.LevelTakenBountyVillainSet);
    if (GameJnG.AchievementManager.LevelUnhideList != null) {
      LevelUnhideList = new List<string>(GameJnG.AchievementManager.LevelUnhideList);
    }
    else {
      LevelUnhideList = null;
    }

    LevelScore = GameJnG.LevelScore;

    HeroInfoList = new List<HeroCheckPointInfo>();
    foreach (var hero in GameJnG.HeroList) {
      HeroInfoList.Add(new HeroCheckPointInfo(hero));
    }

    // Each counter is cloned, so HUD changes after the checkpoint don't alter the saved ones; a
    // null list stays null.
    var hudCounterList = GameJnG.HeroList[0].Hud.GetCounterList();
    if (hudCounterList != null) {
      HUDCounterList = new List<HUDCounter>();
      foreach (HUDCounter counter in hudCounterList) {
        HUDCounter c = counter.Clone();
        HUDCounterList.Add(c);
      }
    }
    else {
      HUDCounterList = null;
    }

    IsSaved = true;
  }

  public void ApplyPosition(GameLevel level) {
    // Camera X sits 960 units left of the saved X, and Y is 0: a checkpoint at X 2000 puts the
    // camera at X 1040.
    level.Camera.Position = new Vector2(Position.X - 960, 0);
  }

  public void AplyValuesBeforeBeginLevel() {
    GameJnG.HeroList[0].Hud.SetCounterList(HUDCounterList);
  }

  /// <summary>
  /// Needs a prior Save, because after Clear the count arrays are null and the copies here would
  /// throw. The arrays are copied into AchievementManager's existing ones, while the collections
  /// get new instances, so the snapshot can serve another restart.
  /// </summary>
  public void ApplyValues() {
    AchievedCountArray.CopyTo(GameJnG.AchievementManager.LevelAchievedCountArray, 0);
    AvailableCountArray.CopyTo(GameJnG.AchievementManager.LevelAvailableCountArray, 0);
    GameJnG.AchievementManager.DamageCaused = DamageCausing;
    GameJnG.AchievementManager.HeroDamageAbsorbed = HeroDamageAbsorbed;
    GameJnG.AchievementManager.LevelAchievedFindDictionary = new Dictionary<string, HashSet<int>>();
    if (AchievedFindDictionary != null) {
      foreach (KeyValuePair<string, HashSet<int>> pair in AchievedFindDictionary) {
        if (!GameJnG.AchievementManager.LevelAchievedFindDictionary.ContainsKey(pair.Key)) {
          GameJnG.AchievementManager.LevelAchievedFindDictionary[pair.Key] = new HashSet<int>(pair.Value);
        }
        else {
          foreach (int number in pair.Value) {
            GameJnG.AchievementManager.LevelAchievedFindDictionary[pair.Key].Add(number);
          }
        }
      }
    }
    GameJnG.AchievementManager.LevelTakenItemDataList = new List<HeroItemData>(TakenItemDataList);
    GameJnG.AchievementManager.LevelTakenBountyVillainSet = new HashSet<string>(TakenBountyVillainSet);
    // A null saved list leaves the manager's current list in place.
    if (LevelUnhideList != null) {
      GameJnG.AchievementManager.LevelUnhideList = new List<string>(LevelUnhideList);
    }
    GameJnG.LevelScore = LevelScore;

    // Heroes and saved entries are paired by index; extra heroes or extra entries are skipped.
    for (int i = 0; i < GameJnG.HeroList.Count && i < HeroInfoList.Count; i++) {
      Hero hero = GameJnG.HeroList[i];
      HeroCheckPointInfo heroInfo = HeroInfoList[i];

      // HP comes back as at least 50: a hero saved with 20 HP restarts with 50, and one saved with
      // 80 keeps 80.
      hero.SetShipHP(System.Math.Max(heroInfo.HP, 50f));
      hero.SetMana(heroInfo.Mana);
      hero.SetShield(heroInfo.Shield);
    }
  }
}  
}
