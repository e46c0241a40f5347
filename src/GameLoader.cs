/*
 * Reads the top-level game file line by line and acts on each recognised key. "data" entries load
 * further data files at once through DataLoader, the difficulty keys set FactorManager values, and
 * "item_set" lines fill a newly created dictionary. Unrecognised keys are ignored. Afterwards
 * FactorManager.CheckValues runs and the set count and elapsed time are logged. It returns false
 * only when the file cannot be opened.
 */
using SyreVel.JnG;
using System.Diagnostics;
using static SyreVel.GameCore;

namespace SyreVel
{
  public class GameLoader
  {
    public bool Load(string fileName)
    {
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      // The dictionary is replaced before the file is opened. A reload therefore discards earlier
      // sets, even if the open then fails.
      GameJnG.ItemSetDictionary = new System.Collections.Generic.Dictionary<string, string[]>();

      using (IniFile file = IniFile.OpenFromContent(fileName))
      {
        if (file == null)
          return false;

        while (file.NextLine(true))
        {
          // The file name is lowercased, and files load as they are met, in file order.
          if (file.KeyEquals("data"))
            DataLoader.LoadDataFile(file.Value.ToLowerLazy(), GameCore.GlobalContent, DataType.All, null);
          else if (file.KeyEquals("less_is_better_param"))
          {
            string[] values = file.GetStringArray();
            for (int i = 0; i < values.Length; i++)
              HeroItem.AddLessIsBetterParam(values[i]);
          }
          else if (file.KeyEquals("diff_hp_factor"))
          {
            // Expects two values, the default and then the Infinity value. If they cannot be read,
            // the earlier values are kept. The two keys below follow the same pattern.
            if (file.TryGetFloatArray(2, out float[] values))
            {
              FactorManager.HPFactorDefault = values[0];
              FactorManager.HPInfinity = values[1];
            }
          }
          else if (file.KeyEquals("diff_score_factor"))
          {
            if (file.TryGetFloatArray(2, out float[] values))
            {
              FactorManager.ScoreFactorDefault = values[0];
              FactorManager.ScoreInfinity = values[1];
            }
          }
          else if (file.KeyEquals("diff_damage_to_hero_factor"))
          {
            if (file.TryGetFloatArray(2, out float[] values))
            {
              FactorManager.DamageToHeroFactorDefault = values[0];
              FactorManager.DamageToHeroInfinity = values[1];
            }
          }
          else if (file.KeyEquals("game_mode_hp_factor"))
          {
            // Unlike the keys above, this takes however many floats the line holds.
            FactorManager.GameModeHPFactorArray = file.GetFloatArray();
          }
          else if (file.KeyEquals("music_mission_completed"))
          {
            GameJnG.MusicFilenameMissionCompleted = file.Value;
          }
          else if (file.KeyEquals("item_set"))
          {
            // Lines without an Id are ignored, and a repeated Id overwrites the earlier set.
            if (file.Id != null)
              GameJnG.ItemSetDictionary[file.Id] = file.GetStringArray();
          }
        }
      }

      // Runs once after every line has been read, so it sees the final values.
      FactorManager.CheckValues();

      GameCore.Log("Defined {0} item sets", GameJnG.ItemSetDictionary.Count);
     
      stopwatch.Stop();
      // Milliseconds divided by 1000f gives fractional seconds; for example, 1250 ms logs 1.25.
      GameCore.Log("Game loader time: {0} sec.", stopwatch.ElapsedMilliseconds / 1000f);

      return true;
    }
  }
}
