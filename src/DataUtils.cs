/*
 * Converts lowercase identifiers from data files into the game's enums and flag sets, maps between
 * physics classes and target classes, and builds the per-user paths for settings and save files.
 * Each string converter checks a fixed list of names in order, and for text that matches nothing
 * it returns a fallback value, which differs by enum. Only GetTargetClassByStringArray combines
 * several names into one flag set. The path helpers all go through GetAppDataDirectory, which
 * tries to create its folder on every call. GetSaveGameInfoList pairs the slot-number file naming
 * with SaveGame loading for slots one to five.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;
using static SyreVel.GameCore;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Collections.Generic;
using static SyreVel.GameData;

namespace SyreVel
{
  public static class DataUtils
  {
    /// <summary>
    /// Only Additive maps to additive blending; every other value falls back to alpha blending.
    /// </summary>
    public static BlendState BlendMode2State(BlendModeEnum mode)
    {
      if (mode == BlendModeEnum.Additive)
        return BlendState.Additive;

      return BlendState.AlphaBlend;
    }

    /// <summary>
    /// Null yields Local, the same result as "local", but a non-null string that matches no name
    /// yields Unknown. Callers can therefore tell a missing attribute from an unrecognised one.
    /// </summary>
    public static ColorMode GetColorModeByString(string str)
    {
      if (str == null)
        return ColorMode.Local;
      else if (Utils.Equals(str, "parent"))
        return ColorMode.ParentRGBA;
      else if (Utils.Equals(str, "parent_alpha"))
        return ColorMode.ParentAlpha;
      else if (Utils.Equals(str, "main_alpha"))
        return ColorMode.MainAlpha;
      else if (Utils.Equals(str, "parent_rgb"))
        return ColorMode.ParentRGB;
      else if (Utils.Equals(str, "parent_rgba2"))
        return ColorMode.ParentRGBA2;
      else if (Utils.Equals(str, "local"))
        return ColorMode.Local;
      else
        return ColorMode.Unknown;
    }

    /// <summary>
    /// Text matching none of the names returns Common rather than an error value, so an
    /// unrecognised type name quietly becomes a common item.
    /// </summary>
    public static ItemTypeEnum GetItemTypeByString(string str)
    {
      if (Utils.Equals(str, "cannon"))
        return ItemTypeEnum.Cannon;
      else if (Utils.Equals(str, "missile"))
        return ItemTypeEnum.Missile;
      else if (Utils.Equals(str, "blaster"))
        return ItemTypeEnum.Blaster;
      else if (Utils.Equals(str, "beam"))
        return ItemTypeEnum.Beam;
      else if (Utils.Equals(str, "bomb"))
        return ItemTypeEnum.Bomb;
      else if (Utils.Equals(str, "device"))
        return ItemTypeEnum.Device;
      else if (Utils.Equals(str, "mana_device"))
        return ItemTypeEnum.Mana_device;
      else if (Utils.Equals(str, "equipment"))
        return ItemTypeEnum.Equipment;
      else if (Utils.Equals(str, "gunbot"))
        return ItemTypeEnum.Gunbot;
      else if (Utils.Equals(str, "rammer"))
        return ItemTypeEnum.Rammer;
      else if (Utils.Equals(str, "satelite"))
        return ItemTypeEnum.Satelite;
      else if (Utils.Equals(str, "shield"))
        return ItemTypeEnum.Shield;
      else if (Utils.Equals(str, "armor"))
        return ItemTypeEnum.Armor;
      else if (Utils.Equals(str, "gem"))
        return ItemTypeEnum.Gem;
      else if (Utils.Equals(str, "medal"))
        return ItemTypeEnum.Medal;
      else if (Utils.Equals(str, "loadout"))
        return ItemTypeEnum.Loadout;

      //Default
      return ItemTypeEnum.Common;
    }

    /// <summary>
    /// "none" gives the explicit None value, which is different from the Unknown returned for
    /// anything unmatched.
    /// </summary>
    public static DamageTypeEnum GetDamageTypeByString(string str)
    {
      if (Utils.Equals(str, "none"))
        return DamageTypeEnum.None;
      else if (Utils.Equals(str, "acid"))
        return DamageTypeEnum.Acid;
      else if (Utils.Equals(str, "bullet"))
        return DamageTypeEnum.Bullet;
      else if (Utils.Equals(str, "cold"))
        return DamageTypeEnum.Cold;
      else if (Utils.Equals(str, "collision"))
        return DamageTypeEnum.Collision;
      else if (Utils.Equals(str, "electric"))
        return DamageTypeEnum.Electric;
      else if (Utils.Equals(str, "energy"))
        return DamageTypeEnum.Energy;
      else if (Utils.Equals(str, "explosion"))
        return DamageTypeEnum.Explosion;
      else if (Utils.Equals(str, "fire"))
        return DamageTypeEnum.Fire;

      return DamageTypeEnum.Unknown;
    }

    /// <summary>
    /// There is no separate unknown value here: unmatched text returns None, the same as an absent
    /// environment.
    /// </summary>
    public static EnvironmentEnum GetEnvironmentByString(string str)
    {
      if (Utils.Equals(str, "air"))
        return EnvironmentEnum.Air;
      else if (Utils.Equals(str, "water"))
        return EnvironmentEnum.Water;
      else if (Utils.Equals(str, "all"))
        return EnvironmentEnum.All;

      return EnvironmentEnum.None;
    }

    /// <summary>
    /// Names are tested in order and the first match wins. "none" gives None, while unmatched text
    /// gives Undefined, so the two stay distinguishable.
    /// </summary>
    public static PhysClass GetPhysClassByString(string str)
    {
      if (Utils.Equals(str, "none"))
        return PhysClass.None;
      else if (Utils.Equals(str, "enemy_air"))
        return PhysClass.EnemyAir;
      else if (Utils.Equals(str, "enemy_ground"))
        return PhysClass.EnemyGround;
      else if (Utils.Equals(str, "enemy_back"))
        return PhysClass.EnemyBack;
      else if (Utils.Equals(str, "ground"))
        return PhysClass.Ground;
      else if (Utils.Equals(str, "platform"))
        return PhysClass.Platform;
      else if (Utils.Equals(str, "element_hero"))
        return PhysClass.ElementHero;
      else if (Utils.Equals(str, "water"))
        return PhysClass.Water;
      else if (Utils.Equals(str, "shot_hero"))
        return PhysClass.ShotHero;
      else if (Utils.Equals(str, "bomb_hero"))
        return PhysClass.BombHero;
      else if (Utils.Equals(str, "ghost"))
        return PhysClass.Ghost;
      else if (Utils.Equals(str, "ball"))
        return PhysClass.Ball;
      else if (Utils.Equals(str, "shot_enemy"))
        return PhysClass.ShotEnemy;
      else if (Utils.Equals(str, "missile_enemy"))
        return PhysClass.MissileEnemy;
      else if (Utils.Equals(str, "ufo"))
        return PhysClass.Ufo;
      else if (Utils.Equals(str, "man"))
        return PhysClass.Man;
      else if (Utils.Equals(str, "hero"))
        return PhysClass.Hero;
      else if (Utils.Equals(str, "hero_sensor"))
        return PhysClass.HeroSensor;
      else if (Utils.Equals(str, "drone"))
        return PhysClass.Drone;
      else if (Utils.Equals(str, "jet_pack"))
        return PhysClass.JetPack;
      else if (Utils.Equals(str, "bonus"))
        return PhysClass.Bonus;
      else if (Utils.Equals(str, "building"))
        return PhysClass.Building;
      else if (Utils.Equals(str, "ruins"))
        return PhysClass.Ruins;
      else if (Utils.Equals(str, "misc_enemy"))
        return PhysClass.MiscEnemy;
      else if (Utils.Equals(str, "misc_hero"))
        return PhysClass.MiscHero;
      else if (Utils.Equals(str, "wreck"))
        return PhysClass.Wreck;
      else if (Utils.Equals(str, "xeno_sensor"))
        return PhysClass.XenoSensor;
      else if (Utils.Equals(str, "decoration"))
        return PhysClass.Decoration;
      else if (Utils.Equals(str, "decoration_large"))
        return PhysClass.DecorationLarge;
      else if (Utils.Equals(str, "particle"))
        return PhysClass.Particle;

      return PhysClass.Undefined;
    }

    /// <summary>
    /// Splits on commas only and does not trim the pieces, so "air, boss" passes " boss" with its
    /// leading space to the matcher. A null string throws here, unlike the array overload, which
    /// accepts null.
    /// </summary>
    public static TargetClass GetTargetClassByString(String str)
    {
      return GetTargetClassByStringArray(str.Split(','));
    }

    public static TargetClass GetTargetClassByStringArray(string[] classIdArray)
    {
      // Starts empty, so a null array or an array with no known names yields None.
      TargetClass res = TargetClass.None;

      if (classIdArray != null)
      {
        // Names are applied left to right and OR-ed into the result; unknown names are skipped.
        // "none" discards everything gathered before it, so "boss,none,man" ends as Man alone.
        foreach (string str in classIdArray)
        {
          if (Utils.Equals(str, "none"))
            res = TargetClass.None;
          else if (Utils.Equals(str, "enemy_air"))
            res = res | TargetClass.EnemyAir;
          else if (Utils.Equals(str, "enemy_ground"))
            res = res | TargetClass.EnemyGround;
          else if (Utils.Equals(str, "all_enemy"))
            res = res | TargetClass.AllEnemy;
          else if (Utils.Equals(str, "boss"))
            res = res | TargetClass.Boss;
          else if (Utils.Equals(str, "man"))
            res = res | TargetClass.Man;
          else if (Utils.Equals(str, "shot_enemy"))
            res = res | TargetClass.ShotEnemy;
          else if (Utils.Equals(str, "missile_enemy"))
            res = res | TargetClass.MissileEnemy;
          else if (Utils.Equals(str, "shot_hero"))
            res = res | TargetClass.ShotHero;
          else if (Utils.Equals(str, "missile_hero"))
            res = res | TargetClass.MissileHero;
          else if (Utils.Equals(str, "building"))
            res = res | TargetClass.Building;
          else if (Utils.Equals(str, "bonus"))
            res = res | TargetClass.Bonus;
          else if (Utils.Equals(str, "secret"))
            res = res | TargetClass.Secret;
          else if (Utils.Equals(str, "other"))
            res = res | TargetClass.Other;
          else if (Utils.Equals(str, "ground"))
            res = res | TargetClass.Ground;
          else if (Utils.Equals(str, "hero"))
            res = res | TargetClass.Hero;
          else if (Utils.Equals(str, "drone"))
            res = res | TargetClass.Drone;
        }
      }

      return res;
    }

    /// <summary>
    /// Returns a single target class, and the first matching test wins. A value carrying both the
    /// EnemyAir and Hero bits therefore reports EnemyAir. Some physics classes share a result:
    /// ShotHero and BombHero both give ShotHero, and Building and Platform both give Building.
    /// </summary>
    public static TargetClass GetTargetClassByPhysClass(PhysClass physClass)
    {
      if ((physClass & PhysClass.EnemyAir) != 0)
        return TargetClass.EnemyAir;

      if ((physClass & PhysClass.EnemyGround) != 0)
        return TargetClass.EnemyGround;

      if ((physClass & PhysClass.ShotEnemy) != 0)
        return TargetClass.ShotEnemy;

      if ((physClass & PhysClass.MissileEnemy) != 0)
        return TargetClass.MissileEnemy;

      if ((physClass & PhysClass.ShotHero) != 0 || (physClass & PhysClass.BombHero) != 0)
        return TargetClass.ShotHero;

      if ((physClass & PhysClass.Man) != 0)
        return TargetClass.Man;

      if ((physClass & PhysClass.Hero) != 0)
        return TargetClass.Hero;

      if ((physClass & PhysClass.Bonus) != 0)
        return TargetClass.Bonus;

      if ((physClass & PhysClass.Decoration) != 0)
        return TargetClass.Other;

      if ((physClass & PhysClass.Building) != 0 || (physClass & PhysClass.Platform) != 0)
        return TargetClass.Building;

      if ((physClass & PhysClass.Ground) != 0)
        return TargetClass.Ground;

      if ((physClass & PhysClass.Undefined) != 0)
        return TargetClass.Undefined;

      // A physics class carrying none of the tested bits ends here as None.
      return TargetClass.None;
    }

    /// <summary>
    /// Builds a union: each requested target flag adds its physics class. The mapping loses detail:
    /// MissileEnemy folds into ShotEnemy, MissileHero into ShotHero, and Boss into EnemyGround. The
    /// Bonus and Secret target flags are not tested.
    /// </summary>
    public static PhysClass GetPhysClassByTargetClass(TargetClass targetClass)
    {
      PhysClass res = PhysClass.None;

      if ((targetClass & TargetClass.EnemyAir) != 0)
        res = res | PhysClass.EnemyAir;

      if ((targetClass & TargetClass.EnemyGround) != 0)
        res = res | PhysClass.EnemyGround;

      if ((targetClass & TargetClass.ShotEnemy) != 0 || (targetClass & TargetClass.MissileEnemy) != 0)
        res = res | PhysClass.ShotEnemy;

      if ((targetClass & TargetClass.ShotHero) != 0 || (targetClass & TargetClass.MissileHero) != 0)
        res = res | PhysClass.ShotHero;

      if ((targetClass & TargetClass.Man) != 0)
        res = res | PhysClass.Man;

      if ((targetClass & TargetClass.Building) != 0)
        res = res | PhysClass.Building;

      // Boss has no physics class of its own here and is treated as a ground enemy.
      if ((targetClass & TargetClass.Boss) != 0)
        res = res | PhysClass.EnemyGround;

      if ((targetClass & TargetClass.Ground) != 0)
        res = res | PhysClass.Ground;

      if ((targetClass & TargetClass.Other) != 0)
        res = res | PhysClass.Decoration;

      if ((targetClass & TargetClass.Hero) != 0)
        res = res | PhysClass.Hero;

      if ((targetClass & TargetClass.Drone) != 0) 
        res = res | PhysClass.Drone;

      return res;
    }

    /// <summary>
    /// True when any of the air, ground or boss flags is set, even if non-enemy flags are set as
    /// well.
    /// </summary>
    public static bool IsEnemyTargetClass(TargetClass targetClass)
    {
      return (targetClass & TargetClass.EnemyAir) != 0 || (targetClass & TargetClass.EnemyGround) != 0 || (targetClass & TargetClass.Boss) != 0;
    }

    /// <summary>
    /// Only values starting with ".\" or "./" count as relative. Those two characters are dropped
    /// and the rest is joined to directory, so "./gfx/a.png" with "data" becomes "data/gfx/a.png"
    /// with the platform separator. Anything else, including "gfx/a.png" without the prefix, is
    /// returned unchanged. value must not be null.
    /// </summary>
    public static string GetPathFromValue(string value, string directory)
    {
      if (value.StartsWith(@".\") || value.StartsWith(@"./"))
      {
        try
        {
          // If Path.Combine throws, for example on a null directory, the error is logged and the
          // raw value is returned, so the caller still receives a string.
          return Path.Combine(directory, value.Substring(2));
        }
        catch (Exception ex)
        {
          GameCore.LogErr("Wrong filename format: {0}, {1}", value, ex);
          return value;
        }
      }

      //Absolute path
      return value;
    }

    /// <summary>
    /// Builds "jng2" under the user's Personal special folder. Directory.CreateDirectory does
    /// nothing when the folder already exists, so calling this on every lookup is cheap. If
    /// creation fails, the error is logged and the path is returned anyway.
    /// </summary>
    public static string GetAppDataDirectory()
    {
      string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "jng2");
      try
      {
        Directory.CreateDirectory(path);
      }
      catch (Exception ex)
      {
        GameCore.LogErr("Unable to create save game directory. Ex: {0}", ex);
      }
      return path;
    }

    /// <summary>
    /// Each call resolves the folder again and, through GetAppDataDirectory, tries again to create
    /// it.
    /// </summary>
    public static string GetGameIniPath()
    {
      return Path.Combine(GetAppDataDirectory(), "game.ini");
    }

    public static string GetEditorIniPath()
    {
      return Path.Combine(GetAppDataDirectory(), "editor.ini");
    }

    /// <summary>
    /// Uses the same pattern one level deeper: a "save" folder inside the app data folder, created
    /// if missing. The path is returned even when creation failed.
    /// </summary>
    public static string GetSaveDirectory()
    {
      string path = Path.Combine(GetAppDataDirectory(), "save");
      try
      {
        Directory.CreateDirectory(path);
      }
      catch (Exception ex)
      {
        GameCore.LogErr("Unable to create save game directory. Ex: {0}", ex);
      }
      return path;
    }

    public static string GetSaveGamePath(string fileName)
    {
      return Path.Combine(GetSaveDirectory(), fileName);
    }

    /// <summary>
    /// Turns a slot number into a full path; for example, 3 gives "&lt;save dir&gt;/save_3.jsg".
    /// </summary>
    public static string GetSaveGamePath(int number)
    { 
      return GetSaveGamePath(GetSaveGameFileName(number));
    }

    /// <summary>
    /// No zero padding is applied: 12 gives "save_12.jsg".
    /// </summary>
    public static string GetSaveGameFileName(int number)
    {
      return string.Format("save_{0}.jsg", number);
    }

    /// <summary>
    /// Always returns exactly five entries, for slots 1 to 5 in order. A slot whose info cannot be
    /// loaded gets an empty SaveGameInfo, so the list has no gaps and element i-1 is slot i.
    /// </summary>
    public static List<SaveGameInfo> GetSaveGameInfoList()
    {
      List<SaveGameInfo> list = new List<SaveGameInfo>();

      // When Steam is enabled but not initialised, the problem is only logged and every slot is
      // still queried.
      if (Options.UseSteam && !GameCore.SteamManager.IsInitialized)
        GameCore.LogErr("Unable to get save game info. Steam is not initialized.");

      for (int i = 1; i <= 5; i++)
      {
        var info = SaveGame.LoadSaveGameInfo(i);
        if (info == null)
          info = new SaveGameInfo();

        // The number is assigned after loading, so placeholder entries also carry their slot
        // number.
        info.Number = i;
        list.Add(info);
      }

      return list;
    }
  }
}
