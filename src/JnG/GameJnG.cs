/*
 * Holds one profile's game-wide state in static fields and drives the flow around each level. Init
 * builds the menus and mission screens from a GameCore, and LoadLevelData fills the level
 * definitions from an ini file. During play, CheckMissionState watches whether the heroes survive
 * and SetFinishLevel queues a win or a failure. UpdateFinishLevel counts that down to
 * DoFinishLevel, which on a win banks the level's loot, score and stats through
 * ConfirmTakenLevelValues and ConfirmMedals and then advances the stage. Difficulty, stage, cash
 * and per-level stats are shared by these methods, so profile resets and difficulty raises rebuild
 * the campaign, shop offer and hero inventories in a fixed order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using SyreVel.Menu;

/// <summary>
/// This class works as a store of variables and subsystems shared by entire game. 
/// Time after time we tried to put all variables of the game into this class, 
/// so our goal is to have constant name of actual player hero etc. 
/// </summary>

namespace SyreVel.JnG
{
    /// <summary>
    /// Static, so every member is global and the static constructor runs before the first access to
    /// any of them.
    /// </summary>
    public static class GameJnG
    {
        // JnG data

        public static Dictionary<string, LevelStats> LevelStatsDictionary;
        /// <summary>
        /// Replaced as a whole by each LoadLevelData call and keyed by the lower-cased value of
        /// each level section.
        /// </summary>
        public static Dictionary<string, LevelData> LevelDataDictionary;
        /// <summary>
        /// Names of bounty villains whose item has already been granted; ConfirmTakenLevelValues
        /// checks it so each villain item enters the cargo at most once per profile.
        /// </summary>
        public static HashSet<string> BountyVillainSet;

        /// <summary>
        /// One flag per player, indexed 0 and 1; CheckControlerUnplugged compares each new reading
        /// with the stored flag so it can react only when a gamepad goes from connected to
        /// disconnected.
        /// </summary>
        public static bool[] IsControllerConnected;
        /// <summary>
        /// Highest save slot number that CheckNoSaveGame scans; slots are numbered from 1.
        /// </summary>
        public const int MAX_HERO_PROFILE_NUMBER = 5;
        public const int MAX_LEVEL_OF_DETAILS = 3;
        /// <summary>
        /// Moves from Normal to Failed, or to CompletedToDebriefing, through DoFinishLevel;
        /// CancelFinishLevel puts it back to Normal.
        /// </summary>
        public static MissionStateEnum MissionState;
        /// <summary>
        /// Set by a failure in HardCore mode. While true, finishes are not counted in level stats,
        /// a failed mission shows the completed screen instead of the failed one, and the HardCore
        /// campaign achievement is withheld.
        /// </summary>
        public static bool Mia = false;
        public static GameModeEnum GameMode;
        public static AchievementManager AchievementManager;
        /// <summary>
        /// Written only through SetDifficulty, which also reloads the campaign for the new value.
        /// </summary>
        public static int Difficulty { get; private set; }
        /// <summary>
        /// When true, UnlockAchievement refuses to unlock anything unless
        /// Options.MasterOfTheUniverse is set.
        /// </summary>
        public static bool IsCheater { get; private set; }
        public static int SaveGameVersion;
        public static int StageNumber;
        public static int Cash;
        public static int GlobalManKills;
        /// <summary>
        /// Starts at 10 and is set to 0 by RestartHeroProfiles.
        /// </summary>
        public static int AtarixAutoHackChance = 10;
        /// <summary>
        /// Top score the current level had before this run; ConfirmTakenLevelValues reads it before
        /// overwriting TopScore so the cash reward can be limited to the improvement.
        /// </summary>
        public static int OldLevelTopScore;
        /// <summary>
        /// Score earned in the current level; cleared by ClearLevelAchievedValues at level start.
        /// </summary>
        public static int LevelScore;
        public static int ZogonInsuranceCount;
        /// <summary>
        /// Checked by ConfirmMedals, where a value of 0 grants the no-death medal.
        /// </summary>
        public static int HeroDeathCountInLevel;
        public static bool WasEarlyAccessBuy;
        public static Dictionary<string, string[]> ItemSetDictionary;
        public static float PlayTime;
        public static bool IsDrunkenEffectEnabled;
        public static bool IsBountyHunterEnabled;
        public static bool IsTimeCompressorEnabled;

        // JnG objects

        public static ShopOffer ShopOffer;
        /// <summary>
        /// Replaced by SetDifficulty with a campaign loaded for the new difficulty, so references
        /// held elsewhere can point at the old instance.
        /// </summary>
        public static Campaign Campaign;
        
        public static MainMenu MainMenu;
        public static ShopMenu ShopMenu;
        public static SplashScreen SplashScreen;
        public static PopupMenuOptions PopupMenuOptions;
        public static PopupMenuInLevel PopupMenuInLevel;
        public static PopupMenuFinishCampaign PopupMenuFinishCampaign;
        
        /// <summary>
        /// Index 0 is treated as the first player: camera scrolling, failure handling and the
        /// fallback target all read HeroList[0].
        /// </summary>
        public static List<Hero> HeroList = new List<Hero>();
        public static List<string> HeroCamouflageIdList = new List<string>();
        public static Dictionary<string, HeroPartChoice> HeroPartChoices = new Dictionary<string, HeroPartChoice>();
        public static HeroCargo Cargo;
        public static LocationText LocationText;
        /// <summary>
        /// Created at declaration rather than in the static constructor or Init.
        /// </summary>
        public static CheckpointInfo CheckpointInfo = new CheckpointInfo();

        // HUD data
        public static LoadingScreen LoadingScreen;
        public static MissionFailedScreen MissionFailedScreen;
        public static MissionCompletedScreen MissionCompletedScreen;
        /// <summary>
        /// Newest meter is kept at index 0; AddBossMeter places each new one relative to that first
        /// entry.
        /// </summary>
        public static List<BossMeter> BossMeterList;
        public static CarnageTV CarnageTV;
        public static ScoreHUD ScoreHUD;

        // HUD METHODS
        public static string MusicFilenameMissionCompleted;

        /// <summary>
        /// When set, a wipe-out respawns the heroes in place instead of failing the mission.
        /// </summary>
        public static bool IsTestRangeEnabled;
        /// <summary>
        /// Recomputed by DoFinishLevel after every finish from GetIsFirstLevelTry.
        /// </summary>
        public static bool IsFirstLevelTry;
        public static int SaveGameNumber;

        /// <summary>
        /// True while any of the failed, completed or loading screens is not hidden;
        /// CheckMissionState uses it so it does not start a second failure while one of these
        /// screens is up. Needs Init to have created the three screens.
        /// </summary>
        public static bool IsAnyMissionScreenVisible
        {
            get
            {
                return (MissionFailedScreen.State != MissionScreenStateEnum.Hidden ||
                        MissionCompletedScreen.State != MissionScreenStateEnum.Hidden ||
                        LoadingScreen.State != MissionScreenStateEnum.Hidden);
            }
        }

        /// <summary>
        /// Same pattern for the three popup menus; all three must have been created by Init before
        /// this is read.
        /// </summary>
        public static bool IsAnyPopupMenuVisible
        {
            get
            {
                return (PopupMenuOptions.State != ShopMenuState.Hidden ||
                        PopupMenuInLevel.State != ShopMenuState.Hidden ||
                        PopupMenuFinishCampaign.State != ShopMenuState.Hidden);
            }
        }

        /// <summary>
        /// Falls back to 1 when the list is null, so callers never see 0 from a missing list; an
        /// empty list still gives 0.
        /// </summary>
        public static int PlayerCount
        {
            get
            {
                if (HeroList == null)
                    return 1;
                else
                    return HeroList.Count;
            }
        }

        /// <summary>
        /// A destroyed hero still counts as alive while its jet pack is active. Example:
        /// IsDestroyed true and IsJetPackActive true returns true; IsDestroyed true and no jet pack
        /// moves on to the next hero. An empty list returns false.
        /// </summary>
        public static bool IsAnyHeroAlive
        {
            get
            {
                foreach (Hero hero in HeroList)
                {
                    if (hero.IsDestroyed == false || (hero.IsDestroyed && hero.IsJetPackActive))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The second controller is only consulted when two heroes exist, so a mouse setting left
        /// on player 2 does not count in single-player.
        /// </summary>
        public static bool IsMouseControlEnabled
        {
            get {
                return (Options.PlayerController[0] == GameInput.PlayerControllerEnum.Mouse) ||
                    (PlayerCount > 1 && (Options.PlayerController[1] == GameInput.PlayerControllerEnum.Mouse));
            }
        }


        /// <summary>
        /// Numbers that are not defined in GameModeEnum fall back to Standard instead of producing
        /// an undefined enum value.
        /// </summary>
        public static void SetGameModeByNumber(int mode)
        {
            if (Enum.IsDefined(typeof(GameModeEnum), mode)) {
                GameMode = (GameModeEnum)mode;
            } else {
                GameMode = GameModeEnum.Standard;
            }
        }

        /// <summary>
        /// Finish queued by SetFinishLevel; None means nothing is pending and is also the gate that
        /// keeps SetFinishLevel from queuing a second finish.
        /// </summary>
        private static FinishLevelModeEnum _finishLevelMode;
        private static float _finisLevelTimer;

        /// <summary>
        /// Multiplier in the camera speed formula of ScrollCameraToHero; it scales how fast the
        /// camera closes the gap to its target.
        /// </summary>
        private static float _cameraSpeedFactor;

        /// <summary>
        /// Creates the objects that do not need a GameCore, so fields such as Cargo, Campaign and
        /// BossMeterList are usable before Init runs. LevelDataDictionary is left for
        /// LoadLevelData.
        /// </summary>
        static GameJnG() 
        {
            AchievementManager = new AchievementManager();
            ShopOffer = new ShopOffer();
            Cargo = new HeroCargo();
            Campaign = new Campaign();

            _cameraSpeedFactor = 3.2f;

            IsControllerConnected = new bool[2];

            BossMeterList = new List<BossMeter>();

            BountyVillainSet = new HashSet<string>();

            LevelStatsDictionary = new Dictionary<string, LevelStats>();
        }

        /// <summary>
        /// Needs a GameCore for the screens and menus. ShopMenu is built and initialised before the
        /// four menus that take it as a constructor argument, and SetTexts runs last because it
        /// touches objects created earlier in this method. Returns true on every path shown.
        /// </summary>
        public static bool Init(GameCore gameCore)
        {
            DataLoader.LoadHeroPartChoiceFile("ui/hero_part_choice.txt");

            LocationText = new LocationText();

            WarningText.Init();
            Remcon.Init();

            ShopMenu = new ShopMenu(gameCore);
            ShopMenu.Init();

            SplashScreen = new SplashScreen(gameCore);
            SplashScreen.Init();

            BossMeter.Init();

            LoadingScreen = new LoadingScreen(gameCore);
            MissionFailedScreen = new MissionFailedScreen(gameCore);
            MissionCompletedScreen = new MissionCompletedScreen(gameCore);

            MainMenu = new MainMenu(ShopMenu);
            PopupMenuOptions = new PopupMenuOptions(ShopMenu);
            PopupMenuInLevel = new PopupMenuInLevel(ShopMenu);
            PopupMenuFinishCampaign = new PopupMenuFinishCampaign(ShopMenu);

            ScoreHUD = new ScoreHUD();

            SetTexts();

            GameCore.Log("JnG game class initialized.");

            return true;
        }

        /// <summary>
        /// Pushes localized text into the menus, HUD and heroes; called at the end of Init and can
        /// be called again to refresh texts. CarnageTV is not created in Init, so it is the one
        /// target reached through a null-conditional call.
        /// </summary>
        public static void SetTexts()
        {
            ShopMenu.SetTexts();
            MainMenu.SetTexts();
            MissionCompletedScreen.SetTexts();
            HUD.SetTexts();
            Hero.SetTexts();
            ScoreHUD.SetTexts();
            CarnageTV?.SetTexts();
            PopupMenuOptions.SetTexts();
        }

        /// <summary>
        /// Slot and cargo loadout numbers are not saved to save game file.
        /// Each play through loadout numbers need to be recalculated. All items assigned to cargo and slots
        /// are numbered by one incrementally while first free one number is used on next play actual profile number and return it.
        /// </summary>
        /// <returns></returns>
        public static int GetFreeLoadoutNumber()
        {
            // Gathers every item that currently has a loadout (cargo, each hero's current loadout
            // item and the shop offer), sorts them by number and walks up from 1 until it hits a
            // gap. Example: numbers 1, 2, 4 give 2, then 3, then 4 > 3 stops and returns 3.
            // Duplicates keep the same candidate (1, 1, 2 gives 3), and with no loadouts at all
            // the result is 1.
            int number = 1;

            List<HeroItem> list = Cargo.Items.Values.Where(o => o.Loadout != null).ToList();
            foreach (var hero in HeroList) {
                if (hero.CurrentLoadoutItem != null && hero.CurrentLoadoutItem.Loadout != null) {
                    list.Add(hero.CurrentLoadoutItem);
                }
            }
            list.AddRange(ShopOffer.ItemList.Where(o => o.Loadout != null));

            list = list.OrderBy(o => o.Loadout.Number).ToList();

            foreach (HeroItem item in list) {
                if (item.Loadout.Number > number) {
                    break;
                }
                number = item.Loadout.Number + 1;
            }
            return number;
        }


        /// <summary>
        /// Passing false clears the flag again; RestartHeroProfiles also clears it.
        /// </summary>
        public static void SetCheater(bool isCheater = true)
        {
            IsCheater = isCheater;
        }

        /// <summary>
        /// Accepts only numbers the current Campaign defines; an unknown number is logged and
        /// StageNumber keeps its old value. ShopMenu can be null before Init, hence the
        /// null-conditional refresh.
        /// </summary>
        public static void SetStage(int stageNumber)
        {
            if(Campaign.GetStageData(stageNumber) != null) {
                StageNumber = stageNumber;
                ShopMenu?.ActualizeCampaign();
            } else {
                GameCore.LogErr("Unable set to undefined stage {0}", stageNumber);
            }
        }

        /// <summary>
        /// Loads a new Campaign for the value, so stage data and level lists change with it. The
        /// caller must set a valid stage afterwards, as RaiseDifficulty and RestartHeroProfiles do.
        /// </summary>
        public static void SetDifficulty(int difficulty)
        {
            Difficulty = difficulty;
            Campaign = SyreVel.JnG.Campaign.LoadCampaign(Difficulty);
            
            ShopMenu?.ActualizeCampaign();
        }

        /// <summary>
        /// Starts the next pass through the campaign at a higher difficulty. FinishCountInCampaign
        /// and TopScore are zeroed for every level, while TotalFinishCount and
        /// HighestFinishDifficulty are kept. The shop offer and mission screen are rebuilt for
        /// stage 0 before the totals are recalculated.
        /// </summary>
        public static void RaiseDifficulty()
        {
            SetDifficulty(Difficulty + 1);
            
            Campaign.HideAllSecretLevels();

            // reset all level finishes
            foreach (LevelStats levelStats in LevelStatsDictionary.Values) {
                levelStats.FinishCountInCampaign = 0;
                levelStats.TopScore = 0;
            }

            SetStage(0);
            ShopOffer.Build(StageNumber);
            ShopMenu.ScreenMission.SelectUnfinishedStageLevel(StageNumber);

            TotalStats.Recalculate();
        }

        /// <summary>
        /// Moves the stage forward only. It finds the first stage whose level list holds this
        /// level's data; if that stage is below the current one, nothing changes. Example: at stage
        /// 2, a level from stage 1 leaves StageNumber at 2, while a level from stage 3 sets it to
        /// 3. Levels without LevelData are ignored.
        /// </summary>
        public static void RaiseStageByLevel(GameLevel level)
        {
            if (level.LevelData != null)
                for (int s = 0; s < Campaign.StageDataList.Count; s++) {
                    StageData stageData = Campaign.StageDataList[s];
                    if (stageData.LevelDataList.Contains(level.LevelData)) {
                        if (stageData.Number < GameJnG.StageNumber) {
                            break;
                        }
                        GameJnG.SetStage(stageData.Number);
                        return;
                    }
                }
        }

        /// <summary>
        /// Resets the active profile to a fresh start. Difficulty is set before the stage so
        /// SetStage(0) is checked against the newly loaded campaign. The cargo is cleared before
        /// the shop offer is rebuilt. Each hero's slots are emptied before default items are
        /// created, so no old item stays mounted. GlobalManKills is not reset here.
        /// </summary>
        public static void RestartHeroProfiles()
        {
            // clears all totals of current profile
            TotalStats.Clear();

            GameJnG.SetDifficulty(1);
            Campaign.LoadCampaign(Difficulty);
            GameJnG.SetStage(0);
           
            Mia = false;
            IsCheater = false;

            SaveGameVersion = SaveGame.SAVE_GAME_VERSION;
            
            Cash = SaveGame.GetDefaultCash(GameMode);
            
            // Set to 0 here, while the field's declared start value is 10.
            AtarixAutoHackChance = 0;

            PlayTime = 0;

            if(LevelStatsDictionary != null)
                LevelStatsDictionary.Clear();

            BountyVillainSet.Clear();

            Cargo.Clear();
            ShopOffer.Build(StageNumber);
            ShopMenu.ScreenMission.SelectUnfinishedStageLevel(StageNumber);

            // inventory must be recreated
            foreach (var hero in HeroList) {

                // clear all slot from items
                foreach (var slot in hero.MyShip.Slots.Values) {
                    // Slots are emptied one by one through SetItem(null) rather than by replacing
                    // the collection, so each slot goes through its own item change.
                    slot.SetItem(null);
                }

                hero.StatDeathCount = 0;
                // Default items go into the slots emptied just above.
                hero.CreateDefaultSlotItems();
            }
        }

        /// <summary>
        /// Returns null for a null level, a level without LevelData or Id, a null dictionary, or a
        /// level never recorded. The lookup key is level.Id, while TryGetLevelStats and
        /// ConfirmTakenLevelValues key by LevelData.Id.
        /// </summary>
        public static LevelStats GetLevelStatsForLevel(GameLevel level)
        {
            if(level != null && level.LevelData != null && level.Id != null) {
                if (LevelStatsDictionary != null) {
                    if (LevelStatsDictionary.ContainsKey(level.Id)) {
                        return LevelStatsDictionary[level.Id];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A pending debriefing only opens the completed screen. Otherwise it decides whether every
        /// hero is down: a hero with an active jet pack counts as down only once the jet pack
        /// object is killed, and one without a jet pack counts as down when destroyed. A wipe-out
        /// starts a failure unless one is already set or a mission screen is showing.
        /// </summary>
        public static void CheckMissionState()
        {
            if (MissionState == MissionStateEnum.CompletedToDebriefing) {
                if (MissionCompletedScreen.State == MissionScreenStateEnum.Hidden) {
                    MissionCompletedScreen.Show();
                }
            } else {
                bool allHeroesDeath = true;
                foreach (Hero hero in HeroList) {
                    if (hero.IsJetPackActive) {
                        if (hero.JetPackObject.IsKilled) {
                            continue;
                        }
                        allHeroesDeath = false;
                        break;
                    } else if (hero.IsDestroyed == false) {
                        allHeroesDeath = false;
                        break;
                    }
                }

                if (allHeroesDeath && MissionState != MissionStateEnum.Failed && IsAnyMissionScreenVisible == false) {
                    // In the test range the heroes respawn in their current level and the mission
                    // is never failed.
                    if(IsTestRangeEnabled) {

                        foreach (Hero hero in HeroList) {
                            
                            hero.SpawnInLevel(hero.MyObject.MyLevel);
                        }

                    } else {
                        // Queues a failure with a 0.7 second delay; SetFinishLevel ignores it if
                        // another finish is already pending.
                        SetFinishLevel(HeroList[0].MyObject.MyLevel, FinishLevelModeEnum.Failed, 0.7f);
                    }
                }
                // Once the state is Failed, the screen opens only while the failed screen is
                // hidden. With Mia set the completed screen is shown instead, since a HardCore
                // failure has already banked the level's values in DoFinishLevel.
                if (MissionState == MissionStateEnum.Failed) {
                    if (MissionFailedScreen.State == MissionScreenStateEnum.Hidden) {
                        if (Mia) {
                            MissionCompletedScreen.Show();
                        } else {
                            MissionFailedScreen.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the per-level counters before RaiseStageByLevel so the new level starts from
        /// zero. The hero preview level used by the shop menu does not reset the location text.
        /// </summary>
        public static void LevelBegin(GameLevel level)
        {
            ClearLevelAchievedValues();
            RaiseStageByLevel(level);
            if(level != ShopMenu.HeroPreviewLevel) {
                LocationText.Reset(level);
            }
        }

        /// <summary>
        /// Appends to HeroList, so the first hero created becomes HeroList[0], the one the camera
        /// and failure handling treat as primary.
        /// </summary>
        public static Hero CreateHero(int playerNumber)
        {
            Hero hero = new Hero(playerNumber);
            HeroList.Add(hero);
            return hero;
        }

        /// <summary>
        /// Returns null for an unknown id; a null id makes Dictionary.TryGetValue throw.
        /// </summary>
        public static HeroPartChoice GetHeroPartChoiceById(string id)
        {
            if (HeroPartChoices.TryGetValue(id, out var heroPartChoice)) {
                return heroPartChoice;
            }
            return null;
        }

        /// <summary>
        /// Returns the first item of that choice whose NumId matches, or null when the choice id or
        /// the number is unknown.
        /// </summary>
        public static HeroPartChoiceItem GetHeroPartChoiceByNumId(string choiceId, int numId)
        {
            if (HeroPartChoices.ContainsKey(choiceId)) {
                foreach (HeroPartChoiceItem item in HeroPartChoices[choiceId].ItemList) {
                    if (item.NumId == numId) {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stacks meters upward. A new meter starts 40 above the current first one, but never lower
        /// than -50. Example: with the first meter still at -50 the new one starts at -90; if the
        /// first has already moved down to 50, then 50 - 40 = 10 and Math.Min keeps -50.
        /// </summary>
        public static void AddBossMeter(GameObject go, string name)
        {
            float y;
            if (BossMeterList.Count > 0)
                y = Math.Min(-50, BossMeterList[0].Position.Y - 40);
            else
                y = -50;

            BossMeter m = new BossMeter(go, name);
            // Centres the meter horizontally on the 1920-wide screen that the camera clamps in
            // ScrollCameraToHero also assume.
            m.Position = new Vector2(960 - BossMeter.Size.X / 2, y);
            // Target is 100 below the start; with the first meter at -50 this gives a target of
            // 50.
            m.TargetPositionY = m.Position.Y + 100;

            // Inserted at index 0 so the next AddBossMeter measures from this newest meter.
            BossMeterList.Insert(0, m);
        }

        /// <summary>
        /// Copies part ids from the map into the matching hero part choices. Map keys without a
        /// choice are skipped. A part id that SetIndexesByPartId rejects is logged, and that choice
        /// keeps its previous indexes.
        /// </summary>
        public static void SetupHeroPartChoicesByPartMap(PartMap partMap)
        {
            foreach (var pair in partMap.MapIds) {
                HeroPartChoice choice;
                choice = GetHeroPartChoiceById(pair.Key);
                if (choice != null) {
                    if (Utils.Equals(choice.Id, pair.Key)) {
                        if (!choice.SetIndexesByPartId(pair.Value)) {
                            GameCore.LogErr("Unable to set choice {0} / {1}", pair.Key, pair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two passes: first every choice applies its current index, then ids are written
        /// back. Only keys already present in the map are updated; choices without a map entry add
        /// nothing to it.
        /// </summary>
        public static void ApplyHeroPartChoicesToPartMap(PartMap partMap)
        {
            // apply choices

            foreach (HeroPartChoice choice in HeroPartChoices.Values) {
                choice.ApplyCurrentChoiceIndex();
            }

            // save it to map ids


            foreach (HeroPartChoice choice in HeroPartChoices.Values) {
                if (partMap.MapIds.ContainsKey(choice.Id)) {
                    partMap.MapIds[choice.Id] = choice.GetCurrentId();
                }
            }
        }

        /// <summary>
        /// Scrolls the camera vertically toward the heroes and keeps it inside the level. The
        /// target Y places the followed object 540 pixels below the camera top, half of the 1080
        /// screen height. Nothing happens while the first hero has no object.
        /// </summary>
        public static void ScrollCameraToHero(float elapsedTime)
        {
            Camera c = GameCore.CurrentLevel.Camera;

            if (HeroList[0].MyObject == null) return;

            float targetY;

            int tolerance = 0;

            float speed;
            // With two players and hero 0 alive, the target is the average of both targets if hero
            // 1's object is alive, otherwise hero 0's alone. If hero 0 is dead, hero 1's object is
            // followed, or hero 0's when hero 1 has none.
            if (PlayerCount > 1) {
                GameObject go1 = HeroList[1].GetControlledObject();
                if (HeroList[0].GetControlledObject().IsAlive) {

                    targetY = HeroList[0].GetControlledObject().Position.Y - 540;

                    if (go1 != null && go1.IsAlive) {
                        targetY += go1.Position.Y - 540;
                        targetY /= 2;
                    }
                }
                else {
                    targetY = (go1 ?? HeroList[0].GetControlledObject()).Position.Y - 540;
                }
            }
            else {
                targetY = HeroList[0].GetControlledObject().Position.Y - 540;
            }
            // Signed speed proportional to the distance still to go. Example: camera Y 1000 and
            // target 730 give 270 / 540 = 0.5, so speed is 0.5 * MaxSpeed * 3.2; above the target
            // the value is negative.
            speed = (c.Position.Y - targetY) / 540 * HeroList[0].MaxSpeed * _cameraSpeedFactor;

            // Both branches subtract the signed speed, so a positive speed moves the camera up and
            // a negative one moves it down. The clamp after each step stops it from overshooting
            // the target. With tolerance 0 any difference triggers a move.
            if (c.Position.Y > targetY + tolerance) {
                c.Position.Y -= speed * elapsedTime;
                if (c.Position.Y < targetY) {
                    c.Position.Y = targetY;
                }
            } else if (c.Position.Y < targetY - tolerance) {
                c.Position.Y -= speed * elapsedTime;
                if (c.Position.Y > targetY) {
                    c.Position.Y = targetY;
                }
            }

            // camera x
            if (c.Position.X < 0) {
                // The horizontal limit keeps the 1920-wide view inside the level, one pixel short
                // of the right edge.
                c.Position.X = 0;
            } else if (c.Position.X >= GameCore.CurrentLevel.Size.X - 1920) {
                c.Position.X = GameCore.CurrentLevel.Size.X - 1920 - 1;
            }

            // camera Y
            if (c.Position.Y < 0) {
                // The vertical clamp runs after scrolling, so near the top or bottom of the level
                // the hero is no longer centred.
                c.Position.Y = 0;
            } else if (c.Position.Y > GameCore.CurrentLevel.Size.Y - 1080) {
                c.Position.Y = GameCore.CurrentLevel.Size.Y - 1080;
            }
        }

        /// <summary>
        /// The remote control is drawn for every hero with an object even during cutscenes. Mouse
        /// gun, hero HUD, boss meters and score are drawn only when CutsceneMode is 0. Nothing
        /// hero-related is drawn while GameCore.UpdateHeroes is false.
        /// </summary>
        public static void DrawHUD()
        {
            if (GameCore.UpdateHeroes) {
                foreach (var hero in HeroList) {
                    if (hero.MyObject != null) {
                        hero.Remcon.Draw();
                        if (GameCore.GameLevel.CutsceneMode == 0) {
                            hero.MouseGun?.Draw();
                            hero.Hud.Draw();
                        }
                    }
                }
            }
            // Show boss meters and score
            if (GameCore.GameLevel.CutsceneMode == 0) {
                foreach (var boss in BossMeterList) {
                    boss.Draw();
                }
                ScoreHUD.Draw();
            }
        }

        public static void DrawLocationText()
        {
            LocationText.Draw();
        }

        /// <summary>
        /// Refunds item.Price before the level is reset to 0, so the cash uses the price as it is
        /// before the reset. The item is then detached from the cargo or its hero slot and returned
        /// to the shop offer, which is re-ordered. Items in any other place are only added to the
        /// offer.
        /// </summary>
        public static void SellItem(HeroItem item)
        {
            GameJnG.Cash += item.Price;
            item.Level = 0;
            item.RecalculateBehaviorParams();
            switch (item.Place) {
                case ItemPlaceEnum.InCargo:
                    GameJnG.Cargo.RemoveItem(item);
                    break;
                case ItemPlaceEnum.InHeroSlot:
                    item.MySlot.SetItem(null);
                    break;
            }
            // Cleared before the item goes back to the shop so the offer does not keep the flag
            // from its previous place.
            item.IsBlockedBySameItem = false;
            GameJnG.ShopOffer.AddItem(item);
            GameJnG.ShopOffer.Order();
        }

        /// <summary>
        /// Collects cargo items, shop offer items and every filled hero slot into one new list; the
        /// collections themselves are not changed.
        /// </summary>
        public static List<HeroItem> GetAllItemList()
        {
            List<HeroItem> heroItemList = new List<HeroItem>();

            heroItemList.AddRange(Cargo.Items.Values);

            foreach (HeroItem item in ShopOffer.ItemList)
                heroItemList.Add(item);

            foreach (Hero hero in HeroList) {
                foreach (var slot in hero.MyShip.Slots.Values) {
                    if (slot.Item != null) {
                        heroItemList.Add(slot.Item);
                    }
                }
            }
            return heroItemList;
        }

        /// <summary>
        /// Check cargo if it has improvement with parameter item id parameter.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static bool IsItemIdInCargo(string itemId)
        {
            return Cargo.Items.Values.FirstOrDefault(item => Utils.Equals(item.Data.Id, itemId)) != null;
        }


        /// <summary>
        /// Rebuilds the parameters of every known item from its data at the current item level.
        /// Items in a hero slot get values passed through their ship's GetModifyiedParamValue; the
        /// rest get the raw values. Behaviour parameters are recalculated for all items when hero
        /// is null; otherwise only for items of that hero's ship or items not on a ship.
        /// </summary>
        public static void RecalculateItemParams(Hero hero)
        {
            foreach (HeroItem item in GetAllItemList()) {
                // Params are cleared first so AddParam starts from an empty set each time.
                item.Params.Clear();

                HeroShip heroShip = null;
                if (item.Place == ItemPlaceEnum.InHeroSlot) {
                    heroShip = item.MyShip;
                }

                if (heroShip != null) {
                    foreach (var data in item.Data.Params) {
                        item.AddParam(data.Key, heroShip.GetModifyiedParamValue(data.Key, data.Value.GetValue(item.Level), item));
                    }
                } else {
                    foreach (var data in item.Data.Params) {
                        item.AddParam(data.Key, data.Value.GetValue(item.Level));
                    }
                }

                if (hero == null || item.MyShip == null || item.MyShip.MyHero == hero) {
                    item.RecalculateBehaviorParams();
                }
            }
        }

        /// <summary>
        /// Same lookup as GetLevelStatsForLevel but keyed by LevelData.Id and reporting success
        /// through the bool; levelStats is null whenever false is returned.
        /// </summary>
        public static bool TryGetLevelStats(LevelData levelData, out LevelStats levelStats)
        {
            if (levelData != null && LevelStatsDictionary != null && LevelStatsDictionary.ContainsKey(levelData.Id)) {
                levelStats = LevelStatsDictionary[levelData.Id];
                return true;
            } else {
                levelStats = null;
                return false;
            }
        }

        /// <summary>
        /// Drops a pending finish and returns MissionState to Normal; the timer value is left as it
        /// is and is overwritten by the next SetFinishLevel.
        /// </summary>
        public static void CancelFinishLevel()
        {
            MissionState = MissionStateEnum.Normal;
            _finishLevelMode = FinishLevelModeEnum.None;
        }

        /// <summary>
        /// Ignored while another finish is pending or the mission is already completed. Win modes
        /// show the completed warning and put heroes on an autopilot (fly-out, or black hole for
        /// WinAndBlackHole, which shows no warning). Failed only shows the red warning. A delay of
        /// 0 or less finishes at once; otherwise UpdateFinishLevel finishes later.
        /// </summary>
        public static void SetFinishLevel(GameLevel level, FinishLevelModeEnum mode, float fadeDelay)
        {
            if (_finishLevelMode == FinishLevelModeEnum.None) {
                if(MissionState != MissionStateEnum.CompletedToDebriefing && MissionState != MissionStateEnum.CompletedToShop) {

                    switch (mode) {
                        case FinishLevelModeEnum.WinAndFlyOut:
                            level.AddWarningText(TextBundle.GetText("hud_warning_mission_completed"), new Color(255, 255, 0), true);
                            foreach (Hero hero in HeroList) {
                                hero.StarAutopilotLevelFlyOut();
                            }
                            break;
                        case FinishLevelModeEnum.WinAndBlackHole:
                            foreach (Hero hero in HeroList) {
                                hero.StarAutopilotBlackHole();
                            }

                            break;
                        case FinishLevelModeEnum.WinToShop:
                            level.AddWarningText(TextBundle.GetText("hud_warning_mission_completed"), new Color(255, 255, 0), true);

                            foreach (Hero hero in HeroList) {
                                hero.StarAutopilotLevelFlyOut();
                            }
                            break;
                        case FinishLevelModeEnum.Failed:
                            level.AddWarningText(TextBundle.GetText("hud_warning_mission_failed"), new Color(255, 0, 0), true);
                            break;
                        
                    }
                    
                    if (fadeDelay <= 0) {
                        DoFinishLevel(mode);
                    } else {

                        // Storing a mode other than None is what makes later calls to
                        // SetFinishLevel return early until the finish has run or been cancelled.
                        _finisLevelTimer = fadeDelay;
                        _finishLevelMode = mode;
                    }
                }
            }
        }

        /// <summary>
        /// Walks stages from last to first and returns the stage after the highest one whose
        /// visible mandatory levels are all finished. A visible level with no stats counts as
        /// unfinished. Example with three stages: only stage 0 done returns stage 1; stage 2 done
        /// returns stage 2; none done returns stage 0.
        /// </summary>
        public static StageData GetLastUnFinishedStage()
        {
            StageData lastUnFinishedStage = Campaign.StageDataList[0];

            // Holds the stage just above the one being checked; it starts at the last stage so a
            // fully finished last stage returns itself.
            StageData curStageData = Campaign.StageDataList[Campaign.StageDataList.Count - 1];
            
            // From biggest to lowest
            for (int i = Campaign.StageDataList.Count - 1; i >= 0; i--) {

                StageData sData = Campaign.StageDataList[i];
                bool isStageAllFinished = true;

                foreach (LevelData item in sData.LevelDataList) {
                    if(item.IsVisible) {
                        if (LevelStatsDictionary != null && LevelStatsDictionary.ContainsKey(item.Id)) {
                            LevelStats levelStats = LevelStatsDictionary[item.Id];
                            // Visible optional levels never block a stage, but any visible level
                            // missing from the stats does.
                            if (item.IsMandatory && levelStats.FinishCountInCampaign == 0) {
                                isStageAllFinished = false;
                                break;
                            }
                        } else {
                            isStageAllFinished = false;
                            break;
                        }
                    }
                }

                if (isStageAllFinished) {
                    lastUnFinishedStage = curStageData;
                    break;
                }

                // Remembered so that when a lower stage turns out finished, the stage above it is
                // returned.
                curStageData = sData;
            }
             
            return lastUnFinishedStage;
        }
        

        /// <summary>
        /// Carries out a queued finish. Wins bank the level's values, move to the stage chosen by
        /// GetLastUnFinishedStage, rebuild the shop and either open the debriefing or go to the
        /// shop. Any other mode marks the mission failed.
        /// </summary>
        private static void DoFinishLevel(FinishLevelModeEnum mode)
        {
            switch (mode) {
                case FinishLevelModeEnum.WinAndFlyOut:
                case FinishLevelModeEnum.WinToShop:
                case FinishLevelModeEnum.WinAndBlackHole:

                    // The check stops a second run from counting the same win twice once the
                    // debriefing state is set.
                    if (MissionState != MissionStateEnum.CompletedToDebriefing) {

                        // When the level ignores taken values, only its finish counters change: no
                        // loot, cash, score, stats or medals are applied.
                        if(!GameCore.GameLevel.IgnoreTakenValues) {
                            ConfirmTakenLevelValues();
                        } else {
                            if(GameCore.GameLevel.LevelData != null) {
                                if (LevelStatsDictionary == null)
                                    LevelStatsDictionary = new Dictionary<string, LevelStats>();

                                LevelStats levelStats;
                                if (LevelStatsDictionary.Keys.Contains(GameCore.GameLevel.LevelData.Id)) {
                                    levelStats = LevelStatsDictionary[GameCore.GameLevel.LevelData.Id];
                                } else {
                                    levelStats = new LevelStats(GameCore.GameLevel.LevelData.Id);
                                    LevelStatsDictionary.Add(GameCore.GameLevel.LevelData.Id, levelStats);
                                }

                                if (!Mia) {
                                    levelStats.FinishCountInCampaign++;
                                    levelStats.TotalFinishCount++;
                                }
                            }
                        }

                        
                        // Setting the stage from the finished-level scan can move StageNumber up
                        // by several stages in one step.
                        StageData firstUnfinishedStage = GetLastUnFinishedStage();
                        SetStage(firstUnfinishedStage.Number);

                        ShopOffer.Build(StageNumber, 999999);
                        ShopMenu.ScreenMission.SelectUnfinishedStageLevel(StageNumber);
                        // Fly-out and black-hole wins wait for CheckMissionState to open the
                        // completed screen; WinToShop skips the debriefing.
                        if (mode == FinishLevelModeEnum.WinAndFlyOut || mode == FinishLevelModeEnum.WinAndBlackHole) {
                            MissionState = MissionStateEnum.CompletedToDebriefing;
                        } else {
                            // go to shop
                            LoadingScreen.Show(null, true);
                        }
                    }
                    break;

                // Reached by Failed and any other mode that is not a win.
                default:
                    if (MissionState != MissionStateEnum.Failed) {
                        MissionState = MissionStateEnum.Failed;

                        // In HardCore a failure sets Mia, then banks the level's loot, bounty
                        // villains and stats. Because Mia is set first, ConfirmTakenLevelValues
                        // does not count the level as finished.
                        if(GameMode == GameModeEnum.HardCore) {
                            Mia = true;
                            
                            // new levels reloades... 
                            ConfirmTakenLevelValues();
                        }
                    }
                    break;
            }


            // Computed after stats were updated, so a first win changes the result for the next
            // attempt.
            IsFirstLevelTry = GetIsFirstLevelTry();
        }

                
        /// <summary>
        /// Open mission screens are updated first. A queued finish only counts down while both of
        /// them are hidden, and its mode is cleared after DoFinishLevel so the same finish does not
        /// run again.
        /// </summary>
        public static void UpdateFinishLevel(float elapsedTime)
        {
            if (MissionFailedScreen.State != MissionScreenStateEnum.Hidden) {
                MissionFailedScreen.Update(elapsedTime);
            } else if (MissionCompletedScreen.State != MissionScreenStateEnum.Hidden) {
                MissionCompletedScreen.Update(elapsedTime);

            } else if (_finishLevelMode != FinishLevelModeEnum.None) {
                // DoFinishLevel runs once Utils.ChangeValueToTarget returns true for the timer
                // moving toward 0.
                if (Utils.ChangeValueToTarget(ref _finisLevelTimer, 0, elapsedTime)) {
                    DoFinishLevel(_finishLevelMode);
                    _finishLevelMode = FinishLevelModeEnum.None;
                }
            }
        }

        /// <summary>
        /// Values from AchievementManager class must be copied in order to game variables.
        /// </summary>
        private static void ConfirmMedals()
        {

            // win 100 levels
            if (TotalStats.LevelWinCount >= 100) {
                // Career medals are guarded by GetMedalCount == 0 and granted once, while level
                // medals such as the boss-kill one below are granted on every qualifying win.
                if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_LEVEL_WIN_1) == 0) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_LEVEL_WIN_1);
                }
            }

            // boss kill level
            if (AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountBoss] > 0) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_BOSS_ANY);
            }

            // kill 100 bosses
            if (TotalStats.KillCountBoss >= 100) {
                if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_BOSS_1) == 0) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_BOSS_1);
                }
            }

            if (TotalStats.DamageCaused >= 1000 * 1000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_DAMAGE_CAUSED_1) == 0) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_DAMAGE_CAUSED_1);
            }
            if (TotalStats.DamageCaused >= 1000 * 1000 * 10 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_DAMAGE_CAUSED_2) == 0) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_DAMAGE_CAUSED_2);
            }
            
            if(TotalStats.Score >= 1000 * 1000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_SCORE_1) == 0) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_SCORE_1);
            }
            if (TotalStats.Score >= 1000 * 1000 * 10 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_SCORE_2) == 0) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_SCORE_2);
            }
                      
            // kill levels

            if (TotalStats.KillCountGroundEnemy + TotalStats.KillCountAirEnemy >= 1000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_ENEMY_1) == 0)
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_ENEMY_1);

            if (TotalStats.KillCountGroundEnemy + TotalStats.KillCountAirEnemy >= 5000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_ENEMY_2) == 0)
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_ENEMY_2);

            if (TotalStats.KillCountGroundEnemy + TotalStats.KillCountAirEnemy >= 10000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_ENEMY_3) == 0)
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_ENEMY_3);
            

            if (AchievementManager.LevelAvailableCountArray[2] > 0) {			// if there are any AIR enemies in level - generally if there are flyers
                // Tiers cascade. At 90% or more the top tier is granted and the lower two are
                // added if never earned. At 75% or more tier 2 is granted, plus tier 1 if never
                // earned. At 50% or more only tier 1 is granted. Example: 80% gives tier 2 and, on
                // the first time, tier 1.
                if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.KillCountAirEnemy) >= 90) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_3);
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_2) == 0)
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_2);
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_1) == 0)
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_1);
                }
                else if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.KillCountAirEnemy) >= 75) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_2);
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_1) == 0)
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_1);
                }
                else if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.KillCountAirEnemy) >= 50) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_AIR_ENEMY_LEVEL_1);
                }
            }

            if (AchievementManager.LevelAvailableCountArray[3] > 0) {		// if there are any ground enemies (infantry, tanks)
                if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.KillCountGroundEnemy) >= 90) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_3);
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_2) == 0)
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_2);
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_1) == 0)
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_1);
                }
                else if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.KillCountGroundEnemy) >= 75) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_2);
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_1) == 0)
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_1);
                }
                else if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.KillCountGroundEnemy) >= 50) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_GROUND_ENEMY_LEVEL_1);
                }
            }

            // Per-level threshold of 100 kills counted in the current level, unlike the career
            // totals checked after it.
            if (AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountMan] >= 100) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_MAN_LEVEL);
            }

            if (TotalStats.KillCountMan >= 1000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_MAN_1) == 0)
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_MAN_1);

            if (TotalStats.KillCountMan >= 10000 && TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_KILL_MAN_2) == 0)
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_KILL_MAN_2);

            // secret

            int secretFindCount = 0;
            // Uses the "secret" set that LoadLevelData builds from a find_secret key; levels
            // without it skip both secret medals.
            if (GameCore.GameLevel.LevelData != null && GameCore.GameLevel.LevelData.AvailableFindDictionary.ContainsKey("secret"))
                secretFindCount = GameCore.GameLevel.LevelData.AvailableFindDictionary["secret"].Count;
            if (secretFindCount > 0) {
                int achievedCount = 0;
                if (AchievementManager.LevelAchievedFindDictionary != null && AchievementManager.LevelAchievedFindDictionary.ContainsKey("secret"))
                    achievedCount = AchievementManager.LevelAchievedFindDictionary["secret"].Count;
                // Finding as many secrets as the level lists grants the all-secrets medal; finding
                // fewer but at least one grants the any-secret medal.
                if (achievedCount >= secretFindCount) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_SECRET_ALL_LEVEL);
                } else if (achievedCount > 0) {
                    AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_SECRET_ANY);
                }
            }

            if (AchievementManager.HeroDamageAbsorbed >= 500)
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_DAMAGE_ABSORBED_LEVEL);

            // Both conditions are needed, so a level with no bonuses cannot grant this medal.
            if (AchievementManager.GetLevelCountPercent(AchievementCountTypeEnum.BonusCount) >= 75
                && AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.BonusCount] > 0) {
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_BONUS_LEVEL_1);
            }

            if (HeroDeathCountInLevel == 0) {
                // was no death in level
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_NO_DEATH_WIN);
            }

            // medal win_campaign
            if (GameCore.GameLevel.LevelData != null && GameCore.GameLevel.LevelData.IsFinalLevel) {
                // Difficulty 1 earns only the first campaign medal; 2 to 9 also earn the plus
                // medal; 10 and above earn all three.
                if (Difficulty >= 1) {
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_WIN_CAMPAIGN_1) == 0) {
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_WIN_CAMPAIGN_1);
                    }
                }
                if (Difficulty > 1) {
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_WIN_CAMPAIGN_1_PLUS) == 0) {
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_WIN_CAMPAIGN_1_PLUS);
                    }
                }
                if (Difficulty >= 10) {
                    if (TotalStats.GetMedalCount(HeroMedalEnum.MEDAL_WIN_CAMPAIGN_ULTIMATE) == 0) {
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_WIN_CAMPAIGN_ULTIMATE);
                    }
                }

                // unlock achievements

                if (GameMode == GameModeEnum.Standard) {
                    // A HardCore win counts for its achievement only if no HardCore failure has
                    // set Mia.
                    UnlockAchievement(GameAchievementEnum.ACH_WIN_CAMPAIGN);
                } else if (GameMode == GameModeEnum.HardCore) {
                    if (!Mia) {
                        UnlockAchievement(GameAchievementEnum.ACH_WIN_CAMPAIGN_HC);
                    }
                }
            }

            // Checked last so medals granted above are included.
            if (TotalStats.HasAllMedals()) {
                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_ALL_MEDALS);
            }
        }

        /// <summary>
        /// Banks a finished level. Taken items and new bounty villain items go into the cargo;
        /// level stats are created or updated; cash and score grow; hidden levels are revealed;
        /// level counters are added to TotalStats; achievements and medals follow. TotalStats are
        /// recalculated before ConfirmMedals, which reads the new totals, and Steam stats are
        /// stored at the end.
        /// </summary>
        public static void ConfirmTakenLevelValues()
        {
            // add items to cargo
            foreach (HeroItemData data in AchievementManager.LevelTakenItemDataList) {
                // Each taken item becomes a new HeroItem; index -1 lets the cargo pick the slot.
                HeroItem item = new HeroItem(data);
                // -1 sets first available space
                Cargo.SetItem(-1, item);
            }

            // add bounty hunter villains to cargo and taken villain list

            foreach (string villainDirName in AchievementManager.LevelTakenBountyVillainSet) {
                // only in the case of never taken bounty hunter villain
                // disables multiple obtaining of item (parts) of villain (piece by piece)
                // e.g. when player fails on second levels after obtaining bounty villain randomly on first level.
                if (!BountyVillainSet.Contains(villainDirName)) {
                    // The name is recorded before the item lookup, so a missing item definition is
                    // logged once and never retried.
                    BountyVillainSet.Add(villainDirName);

                    // Bounty villain items are looked up under a villain/ prefix followed by the
                    // villain's directory name.
                    string heroItemDataKey = string.Format("villain/{0}", villainDirName);
                    HeroItemData itemData = GameCore.GetHeroItemData(heroItemDataKey);
                    if (itemData != null) {
                        HeroItem heroItem = new HeroItem(itemData);
                        Cargo.SetItem(-1, heroItem);
                    } else {
                        GameCore.LogErr("Undefined [item = {0}] for villain", heroItemDataKey);
                    }
                }
            }

            // Decides whether the whole level score or only the improvement becomes cash; it stays
            // false when there is no LevelData.
            bool firstTimeLevel = false;

            if (GameCore.GameLevel.LevelData != null) {
                if (LevelStatsDictionary == null)
                    LevelStatsDictionary = new Dictionary<string, LevelStats>();

                LevelStats levelStats;
                if (LevelStatsDictionary.Keys.Contains(GameCore.GameLevel.LevelData.Id)) {
                    levelStats = LevelStatsDictionary[GameCore.GameLevel.LevelData.Id];
                } else {
                    levelStats = new LevelStats(GameCore.GameLevel.LevelData.Id);
                    LevelStatsDictionary.Add(GameCore.GameLevel.LevelData.Id, levelStats);
                }

                // Read before FinishCountInCampaign is incremented below, otherwise a first win
                // would never count as first. Arcade mode treats every win as first.
                if((GameMode == GameModeEnum.Arcade) || (levelStats.FinishCountInCampaign == 0)) {
                    firstTimeLevel = true;
                }

                if (!Mia) {
                    levelStats.FinishCountInCampaign++;
                    levelStats.TotalFinishCount++;
                }

                // Only a higher difficulty is stored, so replaying on a lower one keeps the best
                // value.
                if (Difficulty > levelStats.HighestFinishDifficulty) {
                    levelStats.HighestFinishDifficulty = Difficulty;
                }

                // Old top score is captured before TopScore is updated so the score difference
                // below can be computed.
                OldLevelTopScore = levelStats.TopScore;
                if (LevelScore > OldLevelTopScore) {
                    // The record medal needs an earlier positive top score, so the first score on
                    // a level does not count as a record.
                    if (OldLevelTopScore > 0) {
                        AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_LEVEL_RECORD);
                    }
                    levelStats.TopScore = LevelScore;
                }

                // Find ids are merged as a union into the level's sets, so finds from earlier runs
                // are kept.
                if (AchievementManager.LevelAchievedFindDictionary != null) {
                    if(levelStats.FindDictionary == null) {
                        levelStats.FindDictionary = new Dictionary<string, HashSet<int>>();
                    }
                    foreach (var pair in AchievementManager.LevelAchievedFindDictionary) {
                        if(!levelStats.FindDictionary.ContainsKey(pair.Key)) {
                            levelStats.FindDictionary[pair.Key] = new HashSet<int>(pair.Value);
                        } else {
                            foreach (var val in pair.Value) {
                                levelStats.FindDictionary[pair.Key].Add(val);
                            }
                        }
                    }
                }

                
            } else {
                OldLevelTopScore = 0;
            }

            int scoreChange;
            // Example: old top 3000, first win with 5000 gives 5000. A repeat with 5000 gives
            // 2000, and a repeat with 2500 gives 0 thanks to Math.Max.
            if (firstTimeLevel) {
                scoreChange = LevelScore;
            } else {
                scoreChange = Math.Max(0, LevelScore - OldLevelTopScore);
            }
            Cash += scoreChange;
            TotalStats.Score += scoreChange;

            // Overwrites the Score counter with the amount actually awarded, so it holds
            // scoreChange rather than the raw level score.
            AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.Score] = scoreChange;

            
            // Level ids must exist in the current campaign. A matching achievement name is built
            // from the upper-cased id, for example an id x1 gives ACH_SECRET_LEVEL_X1. An id with
            // no such achievement is logged but the level is still made visible.
            foreach (string levelDataId in AchievementManager.LevelUnhideList) {
                if(Campaign.GetLevelData(levelDataId) == null) {
                    GameCore.LogErr("Unable to unhide non campaign level_id '{0}'", levelDataId);
                } else {
                    if(!LevelStatsDictionary.TryGetValue(levelDataId, out LevelStats levelStats)) {
                        levelStats = new LevelStats(levelDataId);
                        LevelStatsDictionary[levelDataId] = levelStats;
                    }
                    levelStats.IsVisible = true;

                    GameAchievementEnum ach = GetAchievementIdByString(string.Format("ACH_SECRET_LEVEL_{0}", levelDataId.ToUpper()));
                    if (ach != GameAchievementEnum.UNKNOWN) {
                        UnlockAchievement(ach);
                    } else {
                        GameCore.LogErr("Undefined achievement for secret level '{0}'", levelDataId);
                    }
                }
            }

            if (IsDrunkenEffectEnabled) {
                UnlockAchievement(GameAchievementEnum.ACH_DRUNKEN_MASTER);
            }

            TotalStats.KillCountAirEnemy += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountAirEnemy];
            TotalStats.KillCountGroundEnemy += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountGroundEnemy];
            TotalStats.KillCountBoss += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountBoss];
            TotalStats.KillCountMan += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountMan];
            TotalStats.BonusTakenCount += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.BonusCount];
            TotalStats.FiredShots += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.FiredShots];
            TotalStats.DamageCaused += AchievementManager.DamageCaused;
            TotalStats.HeroDamageAbsorbed += AchievementManager.HeroDamageAbsorbed;

            // Counted on every banked level, including a HardCore failure banked through
            // DoFinishLevel.
            TotalStats.LevelWinCount++;
            TotalStats.Recalculate();

            // Added to a field that RestartHeroProfiles does not reset.
            GlobalManKills += AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountMan];

            // Grants the achievement only when all five kill counters for the level are zero,
            // ships included.
            if (AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountAirEnemy] == 0
                && AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountGroundEnemy] == 0
                && AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountBoss] == 0
                && AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountMan] == 0
                && AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountShip] == 0) {

                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_NO_KILL_WIN);
            }
            
            if(AchievementManager.HeroDamageAbsorbed == 0) {
                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_WIN_NO_DAMAGE_ABSORBED);
                AchievementManager.AchieveMedal(HeroMedalEnum.MEDAL_WIN_NO_DAMAGE_ABSORBED);
            }
            if(AchievementManager.HeroDamageAbsorbed >= 1000) {
                GameJnG.UnlockAchievement(GameAchievementEnum.ACH_DAMAGE_ABSORBED_LEVEL);
            }


            // Runs after TotalStats.Recalculate so career medals see this level's numbers.
            ConfirmMedals();

            GameCore.SteamManager.SetAndStoreAll();
        }

        /// <summary>
        /// Resets the per-level score, counters and top score copy plus the AchievementManager's
        /// level counters; called from LevelBegin.
        /// </summary>
        public static void ClearLevelAchievedValues()
        {
            LevelScore = 0;
            ZogonInsuranceCount = 0;
            OldLevelTopScore = 0;
            AchievementManager.ClearLevelAchievedValues();
        }

        /// <summary>
        /// A null stats dictionary means a first try. Any difficulty above 1 is never a first try.
        /// Otherwise it is a first try only while no level has FinishCountInCampaign above 0.
        /// </summary>
        public static bool GetIsFirstLevelTry()
        {
            if (LevelStatsDictionary == null) {
                return true;
            }
            if (Difficulty > 1) {
                return false;
            }
            foreach (LevelStats levelStats in LevelStatsDictionary.Values) {
                if (levelStats.FinishCountInCampaign > 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses level definitions from an ini file. Each level main section starts a new entry,
        /// and keys before the first section are ignored. Returns false only when the file cannot
        /// be opened; missing level files are logged and flagged instead of failing.
        /// </summary>
        public static bool LoadLevelData(string fileName)
        {
            LevelDataDictionary = new Dictionary<string, LevelData>();

            LevelData levelData = null;
            int[] numbers;

            // The using block disposes the file whether parsing finishes or returns early.
            using (IniFile file = IniFile.OpenFromContent(fileName)) {
                if (file == null) {
                    return false;
                }

                while (file.NextLine(true)) {
                    if (file.ValueType == IniFileValueType.MainSection && file.KeyEquals("level")) {
                        levelData = new LevelData();
                        levelData.Id = Utils.ToLowerLazy(file.Value);
                        // A repeated level id is logged and the later section replaces the earlier
                        // entry.
                        if(LevelDataDictionary.ContainsKey(levelData.Id)) {
                            file.LogErr("[Level = {0}] duplicity", levelData.Id);
                        }
                        LevelDataDictionary[levelData.Id] = levelData;
                    } else if (levelData != null) {
                        // An id key changes the stored Id but not the dictionary key, which stays
                        // the section value.
                        if (file.KeyEquals("id")) {
                            levelData.Id = Utils.ToLowerLazy(file.Value);
                        } else if (file.KeyEquals("text_id")) {
                            levelData.TextId = file.Value;
                        } else if (file.KeyEquals("mandatory")) {
                            levelData.IsMandatory = file.GetBoolValue();
                        } else if (file.KeyEquals("hidden")) {
                            levelData.IsHidden = file.GetBoolValue();
                        } else if (file.KeyEquals("loading_atlas")) {
                            levelData.LoadingAtlasId = file.Value;
                        } else if (file.KeyEquals("win_to_level")) {
                            levelData.WinToLevelId = file.Value;
                        } else if (file.KeyEquals("file")) {
                            levelData.FileName = file.Value;
                        } else if (file.KeyEquals("debriefing")) {
                            levelData.DebriefingMode = file.GetIntValue();
                        } else if (file.KeyEquals("map_planet")) {
                            // map_planet needs three integers: planet number, then map X and Y.
                            // Any other count leaves both values unchanged.
                            if (file.TryGetIntArray(3, out numbers)) {
                                levelData.PlanetNumber = numbers[0];
                                levelData.PlanetMapPosition = new Vector2(numbers[1], numbers[2]);
                            }
                        } else if (file.KeyEquals("preview_number")) {
                            levelData.PreviewNumber = file.GetIntValue();
                        } else if (file.KeyEquals("map_planet_info_offset")) {
                            levelData.PlanetInfoOffset = file.GetIntValue();
                        } else if (file.KeyEquals("final")) {
                            levelData.IsFinalLevel = file.GetBoolValue();
                        } else if (file.Key.StartsWith("find_")) {
                            if (file.TryGetIntArray(1, 999, out numbers)) {
                                // Strips the five-character find_ prefix, so a find_secret key
                                // fills the "secret" set that ConfirmMedals reads.
                                string id = file.Key.Substring(5);
                                levelData.AvailableFindDictionary[id] = new HashSet<int>(numbers);
                            }
                        }
                    }
                }

                // check level files
                foreach (LevelData levData in LevelDataDictionary.Values) {
                    // Levels without a file key default to level/<id>/level.txt.
                    if (levData.FileName == null) {
                        levData.FileName = "level/" + levData.Id + "/level.txt";
                    }
                    // Missing files only set FileExists to false, so the level stays in the
                    // dictionary.
                    if (GameContent.FileExits(levData.FileName) == false) {
                        GameCore.LogErr("Level file '{0}' not found in file '{1}'.", levData.FileName, file.FileName);
                        levData.FileExists = false;
                    } else {
                        levData.FileExists = true;
                    }
                }

                GameCore.Log("Loaded {0} level datas from file '{1}'", LevelDataDictionary.Count, file.FileName);
            }

            return true;
        }

        /// <summary>
        /// Returns as soon as any slot from 1 to MAX_HERO_PROFILE_NUMBER has save info. With no
        /// save at all, defaults are created and slot 1 is selected both in Options and here.
        /// </summary>
        public static void CheckNoSaveGame()
        {
            // if no save game present, create default one
            for (int number = 1; number <= MAX_HERO_PROFILE_NUMBER; number++) {
                if (SaveGame.LoadSaveGameInfo(number) != null) {
                    return;
                }
            }
            
            SaveGame.CreateDefaultValues();
            Options.SaveGameNumber = 1;
            SaveGameNumber = Options.SaveGameNumber;
        }

        /// <summary>
        /// Only names from ACH_BOSS_ROXTEDY up to, but not including, MAX_ACH are matched.
        /// Anything else returns UNKNOWN.
        /// </summary>
        public static GameAchievementEnum GetAchievementIdByString(string idStr)
        {
            // Linear scan comparing the string with each enum name in range.
            for (GameAchievementEnum idE = GameAchievementEnum.ACH_BOSS_ROXTEDY; idE < GameAchievementEnum.MAX_ACH; idE++) {
                if (Utils.Equals(idStr, idE.ToString())) {
                    return idE;
                }
            }
            return GameAchievementEnum.UNKNOWN;
        }

        /// <summary>
        /// Refused for cheaters unless Options.MasterOfTheUniverse is set. With Steam in use and
        /// initialised the unlock goes to SteamManager; otherwise the local achievement dictionary
        /// entry is marked. Unknown ids are only logged.
        /// </summary>
        public static void UnlockAchievement(GameAchievementEnum id)
        {
            if (IsCheater && !Options.MasterOfTheUniverse) {
                GameCore.LogErr("Cheaters can't achieve any achievents. Ach: {0}", id);
                return;
            }

            if (Options.UseSteam && GameCore.SteamManager.IsInitialized) {
                GameCore.SteamManager.UnlockAchievement(id);
            } else {
                if (TotalStats.GameAchievementDictionary.TryGetValue(id, out var gAch)) {
                    gAch.IsAchieved = true;
                } else {
                    GameCore.LogErr("Achievement '{0}' to unlock is not in dictionary", id);
                }
            }
        }

        /// <summary>
        /// Unlike UnlockAchievement, there is no cheater check, so locking works in every case.
        /// </summary>
        public static void LockAchievement(GameAchievementEnum id)
        {
            if (Options.UseSteam && GameCore.SteamManager.IsInitialized) {
                GameCore.SteamManager.LockAchievement(id);
            } else {
                if (TotalStats.GameAchievementDictionary.TryGetValue(id, out var gAch)) {
                    gAch.IsAchieved = false;
                } else {
                    GameCore.LogErr("Achievement '{0}' to lock is not in dictionary", id);
                }
            }
        }

        /// <summary>
        /// Values at or below UNKNOWN and the MAX_ACH marker are skipped, so only real
        /// achievements are touched.
        /// </summary>
        public static void UnlockAllAchievements()
        {
            foreach (GameAchievementEnum id in Enum.GetValues(typeof(GameAchievementEnum))) {
                if (id > GameAchievementEnum.UNKNOWN && id < GameAchievementEnum.MAX_ACH) {
                    UnlockAchievement(id);
                }
            }
        }

        /// <summary>
        /// Locks the same range that UnlockAllAchievements unlocks.
        /// </summary>
        public static void LockAllAchievements()
        {
            foreach (GameAchievementEnum id in Enum.GetValues(typeof(GameAchievementEnum))) {
                if (id > GameAchievementEnum.UNKNOWN && id < GameAchievementEnum.MAX_ACH) {
                    LockAchievement(id);
                }
            }
        }

        /// <summary>
        /// Checks both players. Only players set to gamepad with a pad number of 0 or more are
        /// checked; everyone else is stored as connected. With bInformPlayer set, a change from
        /// connected to disconnected opens the options popup if hidden, pauses music and marks the
        /// controller as unplugged.
        /// </summary>
        public static void CheckControlerUnplugged(bool bInformPlayer)
        {
            for (int i = 0; i < 2; i++) {
                int gamePadNumber = Options.GamePadNumber[i];
                if (Options.PlayerController[i] == GameInput.PlayerControllerEnum.Gamepad && gamePadNumber >= 0) {
                    bool isCon = GameInput.IsGamepadConnected(gamePadNumber);

                    // The popup reacts only to a change, so a pad that stays disconnected does not
                    // reopen it on later calls.
                    if (bInformPlayer && IsControllerConnected[i] != isCon && !isCon) {
                        if (PopupMenuOptions.State == SyreVel.Menu.ShopMenuState.Hidden) {
                            PopupMenuOptions.Show();
                            GameCore.SoundSystem.PauseMusic();
                        }
                        PopupMenuOptions.SetControllerUnplugged();
                    }

                    // Stored after the comparison so the next call can detect the next change.
                    IsControllerConnected[i] = isCon;
                } else {
                    IsControllerConnected[i] = true;
                }
            }
        }

        /// <summary>
        /// Finishing the campaign starts it over at the next difficulty through RaiseDifficulty.
        /// </summary>
        public static void FinishCampaign()
        {
            RaiseDifficulty();
        }
    }
}
