/*
 * Works out the global HP, damage, damage-to-hero and score multipliers for the current level.
 * Base values come from difficulty as a default plus difficulty times a per-step value, unless the
 * level sets its own value. ActualizeFactors picks which LevelData to use and applies the
 * game-mode HP factor. It stores the results in read-only properties that gameplay code reads,
 * such as the damage over time in FxEffect.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.JnG {

public static class FactorManager {
  public static float HPFactorDefault;
  public static float ScoreFactorDefault;
  public static float DamageToHeroFactorDefault;
  public static float[] GameModeHPFactorArray;

  public static float HPInfinity = 1;
  public static float ScoreInfinity = 1;
  public static float DamageToHeroInfinity = 1;

  public static float HPFactor { get; private set; }
  public static float DamageFactor { get; private set; }
  public static float DamageToHeroFactor { get; private set; }
  public static float ScoreFactor { get; private set; }

  /// <summary>
  /// Must run before GetGameModeHPFactor, which indexes this array; a missing setting becomes a
  /// single factor of 1.
  /// </summary>
  internal static void CheckValues() {
    if (GameModeHPFactorArray == null) {
      GameCore.LogErr("game_mode_hp_factor not defined in '{0}'.", "game.txt");
      GameModeHPFactorArray = new float[] { 1 };
    }
  }

  /// <summary>
  /// Negative difficulty gives 1. Otherwise, with HPFactorDefault 1 and HPInfinity 0.25, difficulty
  /// 2 gives 1 + 2 × 0.25 = 1.5. The score and damage-to-hero versions below use the same formula.
  /// </summary>
  public static float GetDifficultyHPFactor(int difficulty) {
    if (difficulty < 0) {
      return 1;
    }
    return HPFactorDefault + difficulty * HPInfinity;
  }

  public static float GetGameModeHPFactor(GameModeEnum gameMode) {
    // Modes beyond the end of the array get 1.
    if (GameModeHPFactorArray.Length > (int)gameMode) {
      return (float)GameModeHPFactorArray[(int)gameMode];
    }
    return 1;
  }

  public static float GetDifficultyScoreFactor(int difficulty) {
    if (difficulty < 0) {
      return 1;
    }
    return ScoreFactorDefault + difficulty * ScoreInfinity;
  }

  public static float GetDifficultyDamageToHeroFactor(int difficulty) {
    if (difficulty < 0) {
      return 1;
    }
    return DamageToHeroFactorDefault + difficulty * DamageToHeroInfinity;
  }

  /// <summary>
  /// The test range value wins, then a level value of zero or more, then the difficulty value. More
  /// than one hero multiplies the result by 1.5, and it is never below zero: a level value of 2 in
  /// a two-hero game gives 3.
  /// </summary>
  private static float GetHPFactor(LevelData levelData) {
    float factor = 0;
    if (GameJnG.IsTestRangeEnabled) {
      // This test range value takes precedence over the level and difficulty factors below.
      factor = Math.Max(0, GameJnG.Campaign.GetStageData(GameJnG.StageNumber).TestRangeHPFactor);
    }
    else if (levelData != null && levelData.HPFactor >= 0) {
      factor = levelData.HPFactor;
    }
    else {
      factor = GetDifficultyHPFactor(GameJnG.Difficulty);
    }

    if (GameJnG.HeroList.Count > 1) {
      factor *= 1.5f;
    }
    
    return Math.Max(0, factor);
  }

  /// <summary>
  /// Damage scales with enemy HP but without the game-mode factor that ActualizeFactors adds to HP.
  /// </summary>
  private static float GetDamageFactor(LevelData levelData) {
    return GetHPFactor(levelData);
  }

  /// <summary>
  /// Returns zero when the level ignores taken values; two or more heroes raise the score by 20
  /// percent.
  /// </summary>
  private static float GetScoreFactor(LevelData levelData) {
    if (GameCore.GameLevel.IgnoreTakenValues) {
      return 0;
    }
    float factor;
    if (levelData != null && levelData.ScoreFactor >= 0) {
      factor = levelData.ScoreFactor;
    }
    else {
      factor = Math.Max(0, GetDifficultyScoreFactor(GameJnG.Difficulty));
    }

    if (GameJnG.HeroList.Count > 1) {
      factor *= 1.2f;
    }
    
    return factor;
  }

  private static float GetDamageToHeroFactor(LevelData levelData) {
    if (levelData != null && levelData.DamageToHeroFactor >= 0) {
      return levelData.DamageToHeroFactor * 1f;
    }
    return Math.Max(0, GetDifficultyDamageToHeroFactor(GameJnG.Difficulty));
  }
  
  /// <summary>
  /// Options.UseDefaultFactors sets all four to 1. Otherwise HP, damage and damage-to-hero come
  /// from the current stage's first level in two cases: no level is given, or the level's stage
  /// number is below the current one. That includes 0 for a level in no stage. A stage-1 level
  /// played at stage 3 therefore uses stage 3's first level, and that stage must have at least one
  /// level. Score always uses the level given.
  /// </summary>
  public static void ActualizeFactors(LevelData levelData) {
    if (Options.UseDefaultFactors) {
      HPFactor = 1;
      DamageFactor = 1;
      DamageToHeroFactor = 1;
      ScoreFactor = 1;
      return;
    }
    int levelStageNumber = GameJnG.Campaign.GetStageNumberByLevelData(levelData);
    var stageData = GameJnG.Campaign.GetStageData(GameJnG.StageNumber);
    LevelData levelDataToUse;
    if (stageData != null && 
      (levelData == null || 
      (levelStageNumber >= 0 && levelStageNumber < GameJnG.StageNumber))) {
      levelDataToUse = stageData.LevelDataList[0];
    }
    else {
      levelDataToUse = levelData;
    }

    HPFactor = GetHPFactor(levelDataToUse) * GetGameModeHPFactor(GameJnG.GameMode);
    DamageFactor = GetDamageFactor(levelDataToUse);
    DamageToHeroFactor = GetDamageToHeroFactor(levelDataToUse);
    ScoreFactor = GetScoreFactor(levelData);
  }
}
}
