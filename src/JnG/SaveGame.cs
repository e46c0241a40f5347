/*
 * Turns the game's global state (GameJnG, TotalStats, heroes, ships, cargo and shop) into a
 * line-based text save of key=value lines under [section] and <item> headers, and reads it back.
 * Saving builds the whole text in a MemoryStream first, then copies that buffer to a file on disk
 * and, when Steam is running, to Steam Cloud. Loading picks the cloud or the disk copy and walks
 * the lines once, keeping the current hero, ship, slot and item plus shop/cargo/loadout mode
 * flags, so the order in which the writer emits sections is part of the format. LoadSaveGameInfo
 * reads only a summary into a SaveGameInfo without touching the global state, and
 * CreateDefaultValues and SaveDefaultSavegame set up a new profile. Every written line must pass
 * through WriteLine so that encryption is applied the same way to every line.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SyreVel.JnG
{
    /// <summary>
    /// All members are static and read or write the static game state in GameJnG, TotalStats,
    /// Options and Campaign, so saving and loading act on whatever session is current.
    /// </summary>
    public static class SaveGame
    {
        /// <summary>
        /// Always use this to write files! Else bugs because mixed encrypted and decrypted lines.
        /// </summary>
        internal static void WriteLine(string text, StreamWriter file)
        {
            // Only non-blank text reaches the writer, so a null or whitespace-only string never
            // becomes an encrypted line.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Each line is encrypted on its own, so a reader can decrypt the file one line at
                // a time.
                if (Options.EncryptFiles)
                {
                    file.WriteLine(StringCipher.Encrypt(text));
                }
                else
                {
                    file.WriteLine(text);
                }
                return;
            }

            // Blank separator lines are written only in plain files; an encrypted file has no
            // empty lines at all.
            if (!Options.EncryptFiles)
            {
                file.WriteLine();
            }
        }

        /// <param name="index">If index >= 0 it is cargo item.</param>
        private static void SaveItem(HeroItem item, int index, StreamWriter file)
        {
            // A null item writes nothing, so callers can pass empty slots or cargo entries
            // directly.
            if (item == null)
                return;

            // With index 3 and item id X this writes "<item.3=X>"; Load reads the number after the
            // dot with GetIdIntValue and puts the item into that cargo slot.
            if (index >= 0)
            {
                WriteLine(string.Format("<item.{0}={1}>", index, item.Data.Id), file);
            }
            else
            {
                WriteLine(string.Format("<item={0}>", item.Data.Id), file);
            }

            // Save level of item without loadout
            if (item.Level > 0)
            {
                // A level of zero or below is left out, and Load then keeps the level the new
                // HeroItem starts with.
                WriteLine(string.Format(" lvl={0}", item.Level), file);
            }

            if (item.Loadout != null)
            {
                // lout_number has to come before the lout entries because Load ignores every lout
                // line until the item has a Loadout object.
                WriteLine(string.Format(" lout_number={0}", item.Loadout.Number), file);
                foreach (KeyValuePair<HeroSlotEnum, LoadoutEntry> kv in item.Loadout.LoadoutDictionary)
                {
                    // Each entry is written as "lout.Slot=itemId, level", which Load splits into
                    // exactly two values, the item id and the level.
                    WriteLine(string.Format(" lout.{0}={1}, {2}", kv.Key, kv.Value.ItemData.Id, kv.Value.ItemLevel), file);
                }
            }
        }

        private static void SaveHero(Hero hero, StreamWriter file)
        {
            // Need this because of the GetFirstLine method
            WriteLine("", file);
            // Load accepts only player numbers 0 and 1 here and abandons the whole load for any
            // other value.
            WriteLine(string.Format("[hero={0}]", hero.PlayerNumber), file);
            WriteLine(string.Format("\tname={0}", hero.PlayerName), file);
            WriteLine(string.Format("\tface={0}", hero.FaceNumber), file);
            WriteLine(string.Format("\tdeath_count={0}", hero.StatDeathCount), file);
        }

        private static void SaveShip(HeroShip ship, StreamWriter file)
        {
            // Need this because of the GetFirstLine method
            WriteLine("", file);
            // The part map writes its own lines when present; Load reads them back as part_map, m
            // and ox keys while this hero's ship is current.
            ship.PartMap?.SaveToFile(file);
            foreach (HeroSlot slot in ship.Slots.Values)
            {
                // Each slot starts a new [slot] section, which Load matches only while a hero ship
                // is current, so slots must follow their hero header.
                WriteLine("", file);
                WriteLine(string.Format("[slot={0}]", slot.SlotType), file);
                // The rotation is stored in degrees, and Load converts it back with
                // Utils.DegToRad.
                WriteLine(string.Format("\tangle={0}", Utils.RadToDeg(slot.Rotation)), file);
                // The offset is cast to int, which drops the fraction toward zero, so X = 12.7 is
                // saved as 12 and -3.9 as -3.
                WriteLine(string.Format("\toffset={0}, {1}", (int)slot.Offset.X, (int)slot.Offset.Y), file);
                // The item is written after angle and offset because Load clears the current slot
                // once it reads an item line, and later angle or offset lines would then be
                // ignored.
                if (slot.Item != null)
                {
                    SaveItem(slot.Item, -1, file);
                }
            }
        }

        ///<summary> Save game file to hard drive and to steam cloud (if steam is on).</summary>
        public static void SaveDefaultSavegame(Hero[] heroArray, int number)
        {
            // Writes a fresh profile for the given heroes without touching GameJnG's cargo, shop
            // or stats; any exception is logged and not rethrown.
            try
            {
                // The writer and the stream are disposed only after both copies are written, so
                // the buffer stays readable until then.
                using (MemoryStream ms = new MemoryStream())
                using (StreamWriter file = new StreamWriter(ms))
                {
                    if (Options.EncryptFiles)
                    {
                        // Save js magic word used to recognize enc savegame
                        file.WriteLine("JnGeNc");
                    }

                    // Rank and score are fixed at 0 for a new profile, while game mode and
                    // difficulty come from the current GameJnG settings.
                    WriteLine(string.Format("ver={0}", GameJnG.SaveGameVersion), file);
                    WriteLine(string.Format("rank=0"), file);
                    WriteLine(string.Format("game_mode={0}", (int)GameJnG.GameMode), file);
                    WriteLine(string.Format("difficulty={0}", GameJnG.Difficulty), file);
                    WriteLine(string.Format("score=0"), file);
                    // Cash is the starting amount for the current game mode, 5000 in Standard and
                    // 1000 otherwise.
                    WriteLine(string.Format("cash={0}", GetDefaultCash(GameJnG.GameMode)), file);

                    // Each hero gets its hero section followed by its ship and slot sections, in
                    // the same layout SaveToMemoryStream produces.
                    foreach (Hero hero in heroArray)
                    {
                        SaveHero(hero, file);
                        SaveShip(hero.MyShip, file);
                    }

                    // Cargo
                    WriteLine("", file);
                    WriteLine("[cargo=0]", file);
                    // The new profile gets the "other/welcome" item in cargo slot 0; if that item
                    // data is missing, the cargo section stays empty and only an error is logged.
                    HeroItemData itemData = GameCore.GetHeroItemData("other/welcome");
                    if (itemData != null)
                    {
                        SaveItem(new HeroItem(itemData), 0, file);
                    }
                    else
                    {
                        GameCore.LogErr("Default hero cargo item not found");
                    }

                    // Shop
                    WriteLine("", file);
                    // The shop header is written with no items, so a loaded new profile starts
                    // with an empty shop offer.
                    WriteLine("[shop=0]", file);

                    // StreamWriter buffers its output, so without this Flush the MemoryStream
                    // could be short or empty when it is copied out.
                    file.Flush();
                    // Here the cloud copy is written before the disk copy, the reverse of Save;
                    // both take the same full buffer.
                    if (Options.UseSteam && GameCore.SteamManager.IsInitialized)
                    {
                        SaveToCloud(ms, DataUtils.GetSaveGameFileName(number));
                    }
                    SaveToFile(ms, DataUtils.GetSaveGamePath(number));
                }
            }
            catch (Exception ex)
            {
                // Callers get no signal of failure; the only trace is the log entry.
                GameCore.LogErr("Unable to save game. Ex: {0}", ex);
            }
        }

        ///<summary> Save game file to hard drive and to steam cloud (if steam is on).</summary>
        public static void Save(int number)
        {
            // SaveToMemoryStream always returns the stream, even after a logged exception, so a
            // partial buffer can still be written out here.
            MemoryStream ms = SaveToMemoryStream();
            // WriteTo and ToArray both use the whole buffer regardless of the stream's Position,
            // so the same stream can feed the disk and the cloud one after the other.
            SaveToFile(ms, DataUtils.GetSaveGamePath(number));

            if (Options.UseSteam && GameCore.SteamManager.IsInitialized)
            {
                SaveToCloud(ms, DataUtils.GetSaveGameFileName(number));
            }

            // Closing the stream frees the buffer once both copies exist; the writer made inside
            // SaveToMemoryStream is never disposed.
            ms.Close();
        }

        /// <summary> Save prepared memory stream to hard drive.</summary>
        private static bool SaveToFile(MemoryStream ms, string fileName)
        {
            try
            {
                // FileMode.Create replaces an existing save of the same number instead of
                // appending to it.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    ms.WriteTo(fileStream);
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                GameCore.LogErr("Unable to save game to file {0}. Ex: {1}", fileName, ex);
            }

            // The result is true even after a logged failure, so it cannot be used to detect a
            // failed disk write.
            return true;
        }

        /// <summary> Save prepared memory stream to steam cloud.</summary>
        private static bool SaveToCloud(MemoryStream ms, string fileName)
        {
            try
            {
                // The length is cast to int for the Steam call; the bool returned is Steam's own
                // result, and false is returned after an exception.
                return SteamRemoteStorage.FileWrite(fileName, ms.ToArray(), (int)ms.Length);
            }
            catch (Exception ex)
            {
                GameCore.LogErr("Unable to save game '{0}' to steam cloud. Ex: {1}", fileName, ex);
            }

            return false;
        }

        /// <summary>
        /// Builds the full save text for the current session in a new MemoryStream and returns it
        /// to the caller, who owns it and must close it.
        /// </summary>
        private static MemoryStream SaveToMemoryStream()
        {
            MemoryStream ms = new MemoryStream();

            try
            {
                // The writer is not wrapped in using because disposing a StreamWriter also closes
                // the MemoryStream that this method returns.
                StreamWriter file = new StreamWriter(ms);
                if (file == null)
                {
                    GameCore.LogErr(string.Format("Unable write savegame to memory"));
                    return null;
                }

                // The marker goes through file.WriteLine directly, not through WriteLine, so it
                // stays in plain text even when every later line is encrypted.
                if (Options.EncryptFiles)
                {
                    // Save js magic word used to recognize enc savegame
                    file.WriteLine("JnGeNc");
                }

                // Profile keys come before any [hero] section because Load reads them only while
                // no ship with a part map is current.
                WriteLine(string.Format("ver={0}", GameJnG.SaveGameVersion), file);

                // mia and cheater are written only when true; on load, a missing key leaves the
                // reset values, Mia false and cheater false.
                if (GameJnG.Mia)
                {
                    WriteLine("mia=1", file);
                }

                if (GameJnG.IsCheater)
                {
                    WriteLine("cheater=1", file);
                }

                WriteLine(string.Format("stage={0}", GameJnG.StageNumber), file);
                WriteLine(string.Format("game_mode={0}", (int)GameJnG.GameMode), file);
                WriteLine(string.Format("difficulty={0}", GameJnG.Difficulty), file);
                WriteLine(string.Format("score={0}", TotalStats.Score), file);
                WriteLine(string.Format("play_time={0}", GameJnG.PlayTime), file);
                WriteLine(string.Format("cash={0}", GameJnG.Cash), file);

                // Save achievements
                int achievementCount = 0;
                // Achieved ids are joined with commas and no spaces, so two achieved ids A and B
                // give "ach=A,B".
                string achievementText = "";
                foreach (GameAchievement ga in TotalStats.GameAchievementDictionary.Values)
                {
                    if (ga.IsAchieved)
                    {
                        if (achievementCount > 0)
                        {
                            achievementText += ",";
                        }

                        achievementText += ga.IdStr;
                        ++achievementCount;
                    }
                }

                // With no achieved achievement the ach line is left out entirely.
                if (achievementCount > 0)
                {
                    WriteLine(string.Format("ach={0}", achievementText), file);
                }


                // SAVE MEDALS
                string medalText = "";
                // Every medal value is written in array order, so {3, 0, 1} gives "medals=3,0,1";
                // Load passes the current MedalArray length to TryGetIntArray.
                if (TotalStats.MedalArray != null)
                {
                    for (int i = 0; i < TotalStats.MedalArray.Length; ++i)
                    {
                        // First write
                        if (i == 0)
                        {
                            medalText += TotalStats.MedalArray[i];
                        }
                        // Other writes with comma
                        else
                        {
                            medalText += string.Format(",{0}", TotalStats.MedalArray[i]);
                        }
                    }
                    WriteLine(string.Format("medals={0}", medalText), file);
                }

                // Level data is skipped entirely when the dictionary is null; Load always starts
                // with a new, empty dictionary.
                if (GameJnG.LevelStatsDictionary != null)
                {
                    // SAVE STATS
                    string visibleSignText = "";
                    foreach (KeyValuePair<string, LevelStats> kv in GameJnG.LevelStatsDictionary)
                    {
                        LevelStats levelStats = kv.Value;
                        // The four numbers are in the order Load reads them back: campaign
                        // finishes, total finishes, top score, highest finish difficulty, for
                        // example "stats.L1=2,5,1200,3".
                        WriteLine(string.Format("stats.{0}={1},{2},{3},{4}", kv.Key, levelStats.FinishCountInCampaign, levelStats.TotalFinishCount, levelStats.TopScore, levelStats.HighestFinishDifficulty), file);
                        // Names of visible levels are collected here and written later as one
                        // comma-separated visible line.
                        if (levelStats.IsVisible)
                        {
                            if (visibleSignText.Length > 0)
                            {
                                visibleSignText += ",";
                            }

                            visibleSignText += kv.Key;
                        }
                    }

                    // SAVE FIND
                    if (GameJnG.LevelStatsDictionary != null && GameJnG.LevelStatsDictionary.Count > 0)
                    {
                        WriteLine("", file);
                        foreach (var kv in GameJnG.LevelStatsDictionary)
                        {
                            var stats = kv.Value;
                            if (stats.FindDictionary != null && stats.FindDictionary.Count > 0)
                            {
                                foreach (var kvFind in stats.FindDictionary)
                                {
                                    string line = "";
                                    if (kvFind.Value != null && kvFind.Value.Count > 0)
                                    {
                                        int i = 0;
                                        // Ids are sorted ascending so the line does not depend on
                                        // HashSet order, so {5, 2} becomes "2,5".
                                        foreach (var textId in kvFind.Value.OrderBy(n => n))
                                        {
                                            if (i > 0)
                                            {
                                                line += ",";
                                            }
                                            line += textId;
                                            ++i;
                                        }
                                        // For find name coin on level L1 with ids {5, 2} this
                                        // writes "find_coin.L1=2,5"; Load strips the "find_"
                                        // prefix and uses the part after the dot as the level key.
                                        WriteLine(string.Format("find_{0}.{1}={2}", kvFind.Key, kv.Key, line), file);
                                    }
                                }
                            }
                        }
                    }

                    // visible is written after the stats lines because a later stats line for the
                    // same level replaces its LevelStats and would lose IsVisible set earlier.
                    if (visibleSignText.Length > 0)
                    {
                        WriteLine("", file);
                        WriteLine(string.Format("visible={0}", visibleSignText), file);
                    }
                }

                //SAVE STATISTICS
                WriteLine("", file);
                WriteLine(string.Format("stat_air_kills={0}", TotalStats.KillCountAirEnemy), file);
                WriteLine(string.Format("stat_ground_kills={0}", TotalStats.KillCountGroundEnemy), file);
                WriteLine(string.Format("stat_boss_kills={0}", TotalStats.KillCountBoss), file);
                WriteLine(string.Format("stat_man_kills={0}", TotalStats.KillCountMan), file);
                WriteLine(string.Format("stat_level_finishes={0}", TotalStats.LevelWinCount), file);
                // Damage values go through Utils formatting helpers and are read back with
                // GetDoubleValue and GetFloatValue.
                WriteLine(string.Format("stat_dmg_causing={0}", Utils.FormatDouble2(TotalStats.DamageCaused)), file);
                WriteLine(string.Format("stat_dmg_absorbed={0}", Utils.FormatFloat2(TotalStats.HeroDamageAbsorbed)), file);
                WriteLine(string.Format("stat_shots_fired={0}", TotalStats.FiredShots), file);
                WriteLine(string.Format("stat_cargo_unlock={0}", TotalStats.CargoUnlockCount), file);
                WriteLine(string.Format("stat_bonuses={0}", TotalStats.BonusTakenCount), file);

                // Load caps this value at 100 when reading it back.
                WriteLine(string.Format("atarix_autohack={0}", GameJnG.AtarixAutoHackChance), file);

                // SAVE BOUNTIES
                if (GameJnG.BountyVillainSet.Count > 0)
                {
                    string line = "villain=";
                    int i = 0;
                    foreach (string villain in GameJnG.BountyVillainSet)
                    {
                        if (i > 0)
                        {
                            line += ",";
                        }
                        line += villain;
                        ++i;
                    }
                    WriteLine("", file);
                    WriteLine(line, file);
                }

                // Each hero's section, ship and optional loadout are written together because Load
                // ties the lines that follow a header to that header.
                foreach (Hero hero in GameJnG.HeroList)
                {
                    SaveHero(hero, file);
                    SaveShip(hero.MyShip, file);

                    if (hero.CurrentLoadoutItem != null)
                    {
                        // The loadout header follows the hero's own sections; Load keeps the
                        // current hero when it enters loadout mode, so the item goes to this hero.
                        WriteLine(string.Format("[loadout={0}]", hero.PlayerNumber), file);
                        SaveItem(hero.CurrentLoadoutItem, -1, file);
                    }
                }

                // Cargo
                WriteLine("", file);
                WriteLine("[cargo=0]", file);
                // Cargo items keep their dictionary key as slot index, so gaps between cargo slots
                // survive a save and load.
                foreach (KeyValuePair<int, HeroItem> cargoKV in GameJnG.Cargo.Items)
                {
                    HeroItem heroItem = cargoKV.Value;
                    int index = cargoKV.Key;
                    SaveItem(heroItem, index, file);
                }

                // Shop
                WriteLine("", file);
                WriteLine("[shop=0]", file);
                // Shop items are written without an index; Load appends them to ShopOffer in file
                // order.
                foreach (HeroItem shopItem in GameJnG.ShopOffer.ItemList)
                {
                    SaveItem(shopItem, -1, file);
                }
                file.Flush();
            }
            catch (Exception ex)
            {
                // An exception is logged and the partly filled stream is still returned.
                GameCore.LogErr("Unable to save game. Ex: {0}", ex);
            }

            return ms;
        }

        /// <summary>
        /// Resets the session state that a load or a new game fills in again; difficulty,
        /// achievements and TotalStats are not touched here.
        /// </summary>
        private static void Clear()
        {
            GameJnG.Cargo.Clear();
            foreach (Hero hero in GameJnG.HeroList)
            {
                // Each hero's small ship is destroyed while the hero is still in the list, before
                // the list is emptied.
                hero.DestroySmallShip();
            }

            GameJnG.HeroList.Clear();
            GameJnG.ShopOffer.Clear();
            GameJnG.Cash = 0;
            GameJnG.PlayTime = 0;
            GameJnG.StageNumber = 0;
            GameJnG.AtarixAutoHackChance = 0;
            GameJnG.Mia = false;
            // After Clear the game mode is always Standard, and any later mode-dependent default
            // uses that value.
            GameJnG.GameMode = GameModeEnum.Standard;

            // The null-conditional call lets Clear run when no level stats dictionary exists yet.
            GameJnG.LevelStatsDictionary?.Clear();

            GameJnG.BountyVillainSet.Clear();
        }

        /// <summary>
        /// Reads only score, mia, game mode, difficulty and the heroes' names, faces, ships and
        /// part maps into a new SaveGameInfo for display; returns null when the save is missing or
        /// cannot be opened.
        /// </summary>
        public static SaveGameInfo LoadSaveGameInfo(int number)
        {
            SaveGameInfo gameInfo = new SaveGameInfo();
            IniFile iniFile = new IniFile();

            HeroShip heroShip = null;
            Hero hero = null;

            // The file name is built here as "save_{n}.jsg", so slot 3 reads "save_3.jsg", the
            // same name for the cloud and for the save directory.
            string fileName = string.Format("save_{0}.jsg", number);

            // When Steam is running only the cloud copy is consulted; a file that exists only on
            // disk then gives null.
            if (Options.UseSteam && GameCore.SteamManager.IsInitialized)
            {
                string cloudFileName = fileName;
                if (!SteamRemoteStorage.FileExists(cloudFileName))
                {
                    return null;
                }

                int fileLength = SteamRemoteStorage.GetFileSize(cloudFileName);
                byte[] fileBytes = new byte[fileLength];
                SteamRemoteStorage.FileRead(cloudFileName, fileBytes, fileLength);

                MemoryStream ms = new MemoryStream(fileBytes);
                if (!iniFile.OpenFromStream(ms))
                {
                    return null;
                }
            }
            else
            {
                string filePath = Path.Combine(DataUtils.GetSaveDirectory(), fileName);
                if (!File.Exists(filePath) || !iniFile.OpenFromFile(filePath))
                {
                    return null;
                }
            }

            // No exception handling surrounds this loop, so a parse error reaches the caller.
            while (iniFile.NextLine())
            {
                if (iniFile.KeyEquals("score"))
                {
                    gameInfo.Score = iniFile.GetIntValue();
                    continue;
                }

                if (iniFile.KeyEquals("mia"))
                {
                    gameInfo.Mia = iniFile.GetBoolValue();
                    continue;
                }

                // An undefined game mode number falls back to Standard instead of failing.
                if (iniFile.KeyEquals("game_mode"))
                {
                    int v = iniFile.GetIntValue();
                    if (Enum.IsDefined(typeof(GameModeEnum), v))
                    {
                        gameInfo.GameMode = (GameModeEnum)v;
                    }
                    else
                    {
                        gameInfo.GameMode = GameModeEnum.Standard;
                    }

                    continue;
                }

                if (iniFile.KeyEquals("difficulty"))
                {
                    int v = iniFile.GetIntValue();
                    // A difficulty below 1 forces Casual mode and difficulty 1; since the writer
                    // puts difficulty after game_mode, this overrides the mode read just before.
                    if (v < 1)
                    {
                        gameInfo.GameMode = GameModeEnum.Casual;
                        gameInfo.Difficulty = 1;
                    }
                    else
                    {
                        gameInfo.Difficulty = v;
                    }

                    continue;
                }

                // Load ships
                if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("hero"))
                {
                    // Player number 0 fills Hero, and any other number fills Hero2, so a third
                    // hero section would replace Hero2.
                    if (iniFile.GetIntValue() == 0)
                    {
                        gameInfo.Hero = new Hero();
                        hero = gameInfo.Hero;
                    }
                    else
                    {
                        gameInfo.Hero2 = new Hero();
                        hero = gameInfo.Hero2;
                    }

                    // The ship is built from the hero section's value, for example "0" for
                    // [hero=0], and becomes the current ship for part map lines.
                    heroShip = new HeroShip(iniFile.Value);
                    hero.SetShip(heroShip);
                    continue;
                }

                // Name, face and ship keys apply to the hero most recently opened by a [hero]
                // section.
                if (hero != null)
                {
                    if (iniFile.KeyEquals("name"))
                    {
                        hero.PlayerName = iniFile.Value;
                        continue;
                    }

                    if (iniFile.KeyEquals("face"))
                    {
                        hero.FaceNumber = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("ship"))
                    {
                        hero.ShipId = iniFile.Value;
                        continue;
                    }
                }

                // PART MAP
                if (heroShip != null)
                {
                    if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("part_map"))
                    {
                        // The part map skin id is stored when its section header is read; the m
                        // and ox lines that follow fill in the same part map.
                        heroShip.PartMap.SkinId = iniFile.Value;
                        continue;
                    }

                    if (heroShip.PartMap != null)
                    {
                        if (iniFile.KeyEquals("m"))
                        {
                            heroShip.PartMap.AddItem(iniFile.Id, iniFile.Value);
                            continue;
                        }

                        if (iniFile.KeyEquals("ox"))
                        {
                            // Offsets are stored as percentages and divided by 100, so ox 25
                            // becomes 0.25.
                            heroShip.PartMap.PartOffsetXPercentages[iniFile.Id] = iniFile.GetFloatValue() / 100;
                            continue;
                        }
                    }
                }
            }
            iniFile.Close();

            // At most two heroes exist in the summary, and any of them still without a ship gets a
            // default one.
            for (int i = 0; i < 2; ++i)
            {
                hero = (i == 0 ? gameInfo.Hero : gameInfo.Hero2);
                if (hero != null && hero.MyShip == null)
                {
                    GameCore.LogErr("Undefined ship for [hero = {0}] - create default ship", hero.PlayerNumber);
                    hero.CreateDefaultShip();
                }
            }

            return gameInfo;
        }

        /// <summary>
        /// Load from file or from Steam Cloud.
        /// </summary>
        public static bool Load(int saveGameNumber, bool bFromCloud)
        {
            // retVal stays false unless the inner Load succeeds.
            bool retVal = false;

            // The cloud copy is used only when the caller asks for it and Steam is both enabled
            // and initialized; otherwise the disk copy is read.
            if (Options.UseSteam && bFromCloud && GameCore.SteamManager.IsInitialized)
            {
                try
                {
                    string fileName = DataUtils.GetSaveGameFileName(saveGameNumber);
                    if (SteamRemoteStorage.FileExists(fileName))
                    {
                        int fileLength = SteamRemoteStorage.GetFileSize(fileName);
                        byte[] fileBytes = new byte[fileLength];
                        SteamRemoteStorage.FileRead(fileName, fileBytes, fileLength);
                        // A missing cloud file leaves retVal false without logging.
                        retVal = Load(new MemoryStream(fileBytes));
                    }
                }
                catch (Exception ex)
                {
                    GameCore.LogErr("Unable to load save game number {0} from Steam. Ex: '{1}'", saveGameNumber, ex.ToString());
                }

            }
            else
            {
                try
                {
                    string path = DataUtils.GetSaveGamePath(saveGameNumber);
                    // A missing or locked file makes OpenRead throw, which is logged here and
                    // gives false.
                    retVal = Load(File.OpenRead(path));
                }
                catch (Exception ex)
                {
                    GameCore.LogErr("Unable to load save game number {0}. Ex: '{1}'", saveGameNumber, ex.ToString());
                }
            }

            // Remeber profile number in the Options to load it after hero selection screen
            Options.SaveGameNumber = saveGameNumber;

            if (retVal)
            {
                GameJnG.SaveGameNumber = Options.SaveGameNumber;
            }
            else
            {
                GameJnG.SaveGameNumber = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Replaces the current session with the contents of the stream, using a single pass over
        /// the lines with current hero, ship, slot and item plus one mode flag out of shop, loadout
        /// and cargo.
        /// </summary>
        private static bool Load(Stream stream)
        {
            IniFile iniFile = new IniFile();

            Hero hero = null;
            HeroSlot heroSlot = null;
            HeroShip heroShip = null;
            HeroItem heroItem = null;

            bool shopMode = false;
            bool loadoutMode = false;
            bool cargoMode = false;

            // A lout value must hold exactly two parts: item id and level.
            const int LOADOUT_LEN = 2;

            // These resets happen before the stream is opened, so an unreadable stream still
            // leaves empty level stats, no cheater flag, version 0, hidden secret levels and
            // cleared stats.
            GameJnG.LevelStatsDictionary = new Dictionary<string, LevelStats>();

            GameJnG.SetCheater(false);

            GameJnG.SaveGameVersion = 0;

            Campaign.HideAllSecretLevels();
            TotalStats.Clear();

            // Clear runs only after the stream opens, so on this failure cargo, heroes and shop
            // keep the previous session's data.
            if (!iniFile.OpenFromStream(stream))
            {
                return false;
            }

            // Clear variables from prev game session.
            Clear();

            // Each branch that handles a line ends with continue, so the order of the checks below
            // decides which meaning a key gets when it could match more than one.
            while (iniFile.NextLine())
            {
                // Load ships
                if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("hero"))
                {
                    int playerNumber = iniFile.GetIntValue();
                    // Only players 0 and 1 are accepted; any other number aborts the load and
                    // returns false after Clear has already emptied the session.
                    if (playerNumber >= 0 && playerNumber <= 1)
                    {
                        hero = GameJnG.CreateHero(playerNumber);
                    }
                    else
                    {
                        hero = null;
                        iniFile.LogErr("Wrong player number {0}", playerNumber);
                        return false;
                    }

                    // The ship is named from the player number, so [hero=1] creates "ship_1".
                    heroShip = new HeroShip(String.Format("ship_{0}", playerNumber));
                    hero.SetShip(heroShip);

                    heroSlot = null;

                    // A new hero section ends any earlier shop, cargo or loadout mode, so item
                    // lines that follow belong to this hero's slots.
                    shopMode = false;
                    loadoutMode = false;
                    cargoMode = false;

                    heroItem = null;
                    continue;
                }

                // Is it shop?
                if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("shop"))
                {
                    // In shop and cargo mode the current hero and ship are dropped, which lets
                    // profile keys be read again and sends item lines to the shop or the cargo.
                    hero = null;
                    heroSlot = null;
                    heroShip = null;

                    shopMode = true;
                    loadoutMode = false;
                    cargoMode = false;

                    heroItem = null;
                    continue;
                }

                // Is it cargo?
                if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("cargo"))
                {
                    hero = null;
                    heroSlot = null;
                    heroShip = null;

                    shopMode = false;
                    loadoutMode = false;
                    cargoMode = true;

                    heroItem = null;
                    continue;
                }

                // Is it loadout?
                if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("loadout"))
                {
                    // Unlike shop and cargo, loadout keeps the current hero, since its item
                    // becomes that hero's CurrentLoadoutItem.
                    heroSlot = null;
                    heroShip = null;

                    shopMode = false;
                    loadoutMode = true;
                    cargoMode = false;

                    heroItem = null;
                    continue;
                }

                // HERO SLOT
                if (heroShip != null && iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("slot"))
                {
                    HeroSlotEnum slotType;
                    // The slot name must match a HeroSlotEnum member; otherwise the line is only
                    // logged.
                    if (!Enum.TryParse(iniFile.Value, out slotType))
                    {
                        iniFile.LogErr("Wrong slot type '{0}'", iniFile.Value);
                    }
                    else
                    {
                        heroSlot = heroShip.GetSlot(slotType);
                    }

                    shopMode = false;
                    heroItem = null;
                    continue;
                }

                // PART MAP
                if (heroShip != null && iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("part_map"))
                {
                    heroShip.PartMap.SkinId = iniFile.Value;
                    continue;
                }

                // Profile keys are read only when no ship is current or the current ship has no
                // part map, so they must sit before the first [hero] or after a [shop] or [cargo]
                // header.
                if (heroShip != null && heroShip.PartMap != null)
                {
                    if (iniFile.KeyEquals("m"))
                    {
                        heroShip.PartMap.AddItem(iniFile.Id, iniFile.Value);
                        continue;
                    }

                    if (iniFile.KeyEquals("ox"))
                    {
                        heroShip.PartMap.PartOffsetXPercentages[iniFile.Id] = iniFile.GetFloatValue() / 100;
                        continue;
                    }
                }
                else
                {

                    // PROFILE
                    //
                    if (iniFile.KeyEquals("stage"))
                    {
                        GameJnG.StageNumber = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("ver"))
                    {
                        GameJnG.SaveGameVersion = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("mia"))
                    {
                        GameJnG.Mia = iniFile.GetBoolValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("score"))
                    {
                        TotalStats.Score = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("cash"))
                    {
                        GameJnG.Cash = iniFile.GetIntValue();
                        continue;
                    }

                    // BOUNTIES
                    if (iniFile.KeyEquals("villain") && iniFile.TryGetStringArray(1, 9999, out string[] a))
                    {
                        foreach (string s in a)
                        {
                            GameJnG.BountyVillainSet.Add(s);
                        }
                        continue;
                    }

                    if (iniFile.KeyEquals("play_time"))
                    {
                        GameJnG.PlayTime = iniFile.GetFloatValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("cheater"))
                    {
                        GameJnG.SetCheater(iniFile.GetBoolValue());
                        continue;
                    }

                    if (iniFile.KeyEquals("game_mode"))
                    {
                        GameJnG.SetGameModeByNumber(iniFile.GetIntValue());
                        continue;
                    }

                    if (iniFile.KeyEquals("difficulty"))
                    {
                        int v = iniFile.GetIntValue();
                        if (v < 1)
                        {
                            GameJnG.GameMode = GameModeEnum.Casual;
                            GameJnG.SetDifficulty(1);
                        }
                        else
                        {
                            GameJnG.SetDifficulty(v);
                        }

                        continue;
                    }

                    if (iniFile.KeyEquals("atarix_autohack"))
                    {
                        // Values above 100 are capped, so 150 is read as 100; smaller values,
                        // including negative ones, are kept.
                        GameJnG.AtarixAutoHackChance = Math.Min(iniFile.GetIntValue(), 100);
                        continue;
                    }

                    // Saved achievements are applied only when Steam is not initialized; with
                    // Steam running the ach line is skipped.
                    if (GameCore.SteamManager.IsInitialized == false && iniFile.KeyEquals("ach") && iniFile.TryGetStringArray(0, 999, out a))
                    {
                        foreach (string s in a)
                        {
                            GameAchievementEnum gaEnum = GameJnG.GetAchievementIdByString(s);
                            if (gaEnum != GameAchievementEnum.UNKNOWN)
                            {
                                if (TotalStats.GameAchievementDictionary.TryGetValue(gaEnum, out GameAchievement ga))
                                {
                                    ga.IsAchieved = true;
                                }
                            }
                        }
                        continue;
                    }

                    //     ----------
                    // MEDALS
                    //
                    if (iniFile.KeyEquals("medals") && iniFile.TryGetIntArray(TotalStats.MedalArray.Length, out int[] medalArray))
                    {
                        // The parsed values overwrite MedalArray in place from index 0.
                        medalArray.CopyTo(TotalStats.MedalArray, 0);
                        continue;
                    }

                    // STATS
                    if (iniFile.KeyEquals("stats") && iniFile.TryGetIntArray(4, out int[] statsArray))
                    {
                        // Each stats line creates a new LevelStats and replaces any entry with the
                        // same key, dropping visibility or find data set earlier for that level.
                        string textId = iniFile.Id;
                        LevelStats levelStats = new LevelStats(iniFile.Id);
                        levelStats.FinishCountInCampaign = statsArray[0];
                        levelStats.TotalFinishCount = statsArray[1];
                        levelStats.TopScore = statsArray[2];
                        levelStats.HighestFinishDifficulty = statsArray[3];

                        GameJnG.LevelStatsDictionary[textId] = levelStats;
                        continue;
                    }

                    // VISIBLE
                    //
                    if (iniFile.KeyEquals("visible"))
                    {
                        // A visible level without a stats line gets an empty LevelStats so that
                        // its visibility is still recorded.
                        foreach (string nameId in iniFile.GetStringArray())
                        {
                            if (!GameJnG.LevelStatsDictionary.TryGetValue(nameId, out LevelStats levelStats))
                            {
                                levelStats = new LevelStats(nameId);
                                GameJnG.LevelStatsDictionary[nameId] = levelStats;
                            }

                            levelStats.IsVisible = true;
                        }
                        continue;
                    }

                    // FIND
                    //
                    if (iniFile.Key.StartsWith("find_") && iniFile.TryGetIntArray(1, 999, out int[] findArray))
                    {
                        // Substring(5) removes the "find_" prefix, so "find_coin" gives the find
                        // name "coin".
                        string findNameId = iniFile.Key.Substring(5);
                        string levelNameId = iniFile.Id;
                        if (!GameJnG.LevelStatsDictionary.TryGetValue(levelNameId, out LevelStats levelStats))
                        {
                            levelStats = new LevelStats(levelNameId);
                            GameJnG.LevelStatsDictionary[levelNameId] = levelStats;
                        }

                        if (levelStats.FindDictionary == null)
                        {
                            levelStats.FindDictionary = new Dictionary<string, HashSet<int>>();
                        }
                        // Dictionary.Add throws on a repeated find name for the same level; the
                        // public Load catches this, logs it and reports failure.
                        levelStats.FindDictionary.Add(findNameId, new HashSet<int>(findArray));

                        continue;
                    }

                    // STATISTICS
                    if (iniFile.KeyEquals("stat_air_kills"))
                    {
                        TotalStats.KillCountAirEnemy = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_ground_kills"))
                    {
                        TotalStats.KillCountGroundEnemy = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_boss_kills"))
                    {
                        TotalStats.KillCountBoss = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_man_kills"))
                    {
                        TotalStats.KillCountMan = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_bonuses"))
                    {
                        TotalStats.BonusTakenCount = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_level_finishes"))
                    {
                        TotalStats.LevelWinCount = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_cargo_unlock"))
                    {
                        TotalStats.CargoUnlockCount = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_shots_fired"))
                    {
                        TotalStats.FiredShots = iniFile.GetIntValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_dmg_causing"))
                    {
                        TotalStats.DamageCaused = iniFile.GetDoubleValue();
                        continue;
                    }
                    if (iniFile.KeyEquals("stat_dmg_absorbed"))
                    {
                        TotalStats.HeroDamageAbsorbed = iniFile.GetFloatValue();
                        continue;
                    }
                }

                // HERO SLOT
                if (heroSlot != null)
                {
                    // Slot keys apply until the slot's item line, which clears the current slot.
                    if (iniFile.KeyEquals("angle"))
                    {
                        heroSlot.Rotation = Utils.DegToRad(iniFile.GetIntValue());
                        continue;
                    }

                    if (iniFile.KeyEquals("offset"))
                    {
                        // Both offset parts are read as one Vector2 from the comma-separated
                        // value.
                        heroSlot.Offset = iniFile.GetVector2();
                        continue;
                    }
                }
                // PLAYER
                else if (hero != null)
                {
                    // Player keys are reached only when no slot is current, so name, face and
                    // death_count must come before the hero's slot sections.
                    if (iniFile.KeyEquals("name"))
                    {
                        hero.PlayerName = iniFile.Value;
                        continue;
                    }

                    if (iniFile.KeyEquals("face"))
                    {
                        hero.FaceNumber = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("death_count"))
                    {
                        hero.StatDeathCount = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("ship"))
                    {
                        hero.ShipId = iniFile.Value;
                        continue;
                    }
                }

                // ITEM
                if (iniFile.ValueType == IniFileValueType.SubSection && iniFile.KeyEquals("item"))
                {
                    // An unknown item id is logged and skipped, and the current item becomes null
                    // only when a new section begins, so lvl and lout lines that follow still go
                    // to the previous item.
                    HeroItemData itemData = GameCore.GetHeroItemData(iniFile.Value);
                    if (itemData != null)
                    {
                        heroItem = new HeroItem(itemData);
                        if (cargoMode)
                        {
                            // The number after the dot in "<item.N=id>" is the cargo slot, so
                            // "<item.3=X>" fills slot 3.
                            GameJnG.Cargo.SetItem(iniFile.GetIdIntValue(), heroItem);
                        }
                        else if (shopMode)
                        {
                            GameJnG.ShopOffer.AddItem(heroItem);
                        }
                        else if (loadoutMode)
                        {
                            hero.CurrentLoadoutItem = heroItem;
                        }
                        else if (heroSlot != null)
                        {
                            // Outside shop, cargo and loadout mode the item goes into the current
                            // slot.
                            heroSlot.SetItem(heroItem);
                        }
                        else
                        {
                            iniFile.LogErr("Item without place");
                        }
                    }
                    else
                    {
                        iniFile.LogErr("Undefined item '{0}'", iniFile.Value);
                    }

                    // Clearing the slot ensures that angle or offset lines after an item cannot
                    // change the slot that already holds it.
                    heroSlot = null;

                    continue;
                }

                // LOADOUT
                if (heroItem != null)
                {
                    // lvl, lout_number and lout lines apply to the item read most recently until
                    // another section header replaces it.
                    if (iniFile.KeyEquals("lvl"))
                    {
                        heroItem.Level = iniFile.GetIntValue();
                        continue;
                    }

                    if (iniFile.KeyEquals("lout_number"))
                    {
                        // lout_number creates the Loadout object that the lout entries below
                        // require.
                        heroItem.Loadout = new Loadout(iniFile.GetIntValue());
                        continue;
                    }

                    // A lout line is accepted only with two values and an existing Loadout; each
                    // failing part is logged separately and the line is dropped.
                    if (iniFile.KeyEquals("lout") && iniFile.TryGetStringArray(LOADOUT_LEN, out string[] loadoutArray) && heroItem.Loadout != null)
                    {
                        HeroItemData itemData = GameCore.GetHeroItemData(loadoutArray[0]);
                        if (itemData != null)
                        {
                            LoadoutEntry loadoutEntry = new LoadoutEntry();
                            if (Enum.TryParse(iniFile.Id, out loadoutEntry.Slot))
                            {
                                if (int.TryParse(loadoutArray[1], out loadoutEntry.ItemLevel))
                                {
                                    loadoutEntry.ItemData = itemData;
                                    // Dictionary.Add throws on a second entry for the same slot;
                                    // the public Load catches this as a failed load.
                                    heroItem.Loadout.LoadoutDictionary.Add(loadoutEntry.Slot, loadoutEntry);
                                }
                                else
                                {
                                    iniFile.LogErr("Wrong loadout level '{0}'.", loadoutArray[1]);
                                }
                            }
                            else
                            {
                                iniFile.LogErr("Wrong loadout slot '{0}'.", iniFile.Id);
                            }
                        }
                        else
                        {
                            iniFile.LogErr("Undefined loadout item '{0}'.", loadoutArray[0]);
                        }

                    }
                }
            }
            iniFile.Close();

            // Heroes left without a ship get a default one; the loop runs from the last hero down
            // to the first.
            for (int i = GameJnG.HeroList.Count - 1; i >= 0; --i)
            {
                hero = GameJnG.HeroList[i];
                if (hero.MyShip == null)
                {
                    GameCore.Log("Undefined ship for [hero = {0}] - create default ship", hero.PlayerNumber);
                    hero.CreateDefaultShip();
                }
            }

            // Item parameters are recalculated only after every item is in place, so lines read in
            // any order give the same result.
            GameJnG.RecalculateItemParams(null);

            GameJnG.IsFirstLevelTry = GameJnG.GetIsFirstLevelTry();
            if (GameJnG.ShopMenu != null)
            {
                GameJnG.ShopMenu.ScreenMission.SelectUnfinishedStageLevel(GameJnG.StageNumber);
            }

            TotalStats.Recalculate();
            // Line-level errors are only logged, so the load still counts as successful.
            return true;
        }

        /// <summary>
        /// Delete given profile from the hard drive and from the Steam Cloud if Steam is on.
        /// </summary>
        /// <param name="profileNumber">Number of game profile to delete.</param>
        public static void Delete(int profileNumber)
        {
            // Removes the cloud copy when Steam is running, then the disk copy; a missing file is
            // skipped in both places.
            string fileName;

            if (Options.UseSteam && GameCore.SteamManager.IsInitialized)
            {
                fileName = DataUtils.GetSaveGameFileName(profileNumber);

                if (SteamRemoteStorage.FileExists(fileName))
                {
                    SteamRemoteStorage.FileDelete(fileName);
                }
            }

            fileName = DataUtils.GetSaveGamePath(profileNumber);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public static readonly int SAVE_GAME_VERSION = 2;

        public static int GetDefaultCash(GameModeEnum gameMode)
        {
            // Standard mode starts with 5000 cash, every other mode with 1000.
            return (gameMode == GameModeEnum.Standard) ? 5000 : 1000;
        }

        /// <summary>
        /// Sets up a new single-hero session in memory; nothing is written to disk here.
        /// </summary>
        public static void CreateDefaultValues()
        {
            // Clear variables from prev game session.
            Clear();

            // Clear has just reset GameMode to Standard, so this call always gives 5000.
            GameJnG.Cash = GetDefaultCash(GameJnG.GameMode);
            GameJnG.SetDifficulty(1);
            Campaign.HideAllSecretLevels();

            // The new session has only player 0, with a default ship and the localized default
            // name.
            Hero hero = GameJnG.CreateHero(0);

            hero.CreateDefaultShip();
            hero.PlayerName = TextBundle.GetText("default_player_name_1");

            // As in SaveDefaultSavegame, the welcome item goes to cargo slot 0 and is skipped
            // without logging when its data is missing.
            HeroItemData itemData = GameCore.GetHeroItemData("other/welcome");
            if (itemData != null) GameJnG.Cargo.SetItem(0, new HeroItem(itemData));
        }
    }
}
