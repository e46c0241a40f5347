/*
 * Runs the end-of-level debriefing board as a small state machine. Show fills the stat array from
 * the level's achievement counters and starts FlashToWhite. Update then steps the fades:
 * FlashToWhite raises a full-screen overlay, Showing builds a separate GUI level, Visible waits
 * for any input, and Hidding raises the overlay again. SetState runs each state's entry actions,
 * and the Hidden entry tears the GUI level down and loads the next level. Draw renders the board,
 * and the stat rows are written by OnMainDraw, which is hooked onto MainObject's draw event.
 * PrepareStats has to run before PrepareGUILevel, because the record indicator compares the stats'
 * MaxValue fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SyreVel.Font.BMFont;
using SyreVel.Menu;
using SyreVel.Script;
using Steamworks;
using System.Collections.Generic;

namespace SyreVel.JnG
{
    /// <summary>
    /// Entry actions for these states live in SetState and per-frame behaviour lives in Update.
    /// ShowingFromHiden and Showed have no case in Update, so they fall to its default branch,
    /// which zeroes all three alpha values every frame.
    /// </summary>
    public enum MissionScreenStateEnum
    {
        Hidden,
        FlashToWhite,
        ShowingFromHiden,
        Showing,
        Visible,
        Hidding,
        Showed
    };

    /// <summary>
    /// Owns its own font, sprite batch, face and name widgets and stat objects for its whole
    /// lifetime. The GUI level, layer and part anchors are rebuilt each time the board enters
    /// Showing.
    /// </summary>
    public class MissionCompletedScreen
    {
        /// <summary>
        /// Created in PrepareGUILevel on entering Showing, then cleared and set to null on entering
        /// Hidden. Update and Draw reach it through null-conditional access because it is null in
        /// every other phase.
        /// </summary>
        public GameLevel GUILevel;
        /// <summary>
        /// Shares GUILevel's lifetime. Draw calls MainLayer?.Draw, so nothing from the layer is
        /// drawn while it is null.
        /// </summary>
        public Layer MainLayer;

        /// <summary>
        /// Both objects are created at the screen centre (959.5, 540) in PrepareGUILevel.
        /// MainObject holds the child anchors that the stat text is positioned on.
        /// </summary>
        public GameObject MainObject;
        public GameObject FrameObject;

        /// <summary>
        /// Changed only through SetState or SetHidden, so outside code cannot skip the entry
        /// actions except through SetHidden.
        /// </summary>
        public MissionScreenStateEnum State { get; private set; }

        /// <summary>
        /// The second face and name slot is updated and drawn only when GameJnG.PlayerCount is
        /// above 1.
        /// </summary>
        private FaceTV _faceTV1;
        private FaceTV _faceTV2;

        private TextField _heroNameTextField1;
        private TextField _heroNameTextField2;

        /// <summary>
        /// Stat labels are drawn in white and their values in yellow.
        /// </summary>
        readonly Color COLOR_LABEL = new Color(255, 255, 255);
        readonly Color COLOR_VALUE = new Color(255, 255, 000);

        GameCore _gameCore = null;

        /// <summary>
        /// _alpha rises from 0 to 255 during Showing, and Draw skips the whole board while it is 0.
        /// _fadeAlpha is the opacity of the black overlay, from 0 to 255.
        /// </summary>
        float _alpha = 0f;
        float _fadeAlpha = 0f;
        /// <summary>
        /// Phase of the pulsing "press any key" prompt. It grows by 5 per elapsed unit while the
        /// board is Visible.
        /// </summary>
        float _textAlphaFactor = 0f;
        /// <summary>
        /// Captured only on entering FlashToWhite and scaled down during both fades. The Hidding
        /// fade reuses these values rather than the 1 that Showing sets for the debriefing music.
        /// </summary>
        float _startSoundVolumeFactor;
        float _startMusicVolumeFactor;

        BMFont _font = null;      // kompletni format fontu
        SpriteAtlas _atlasBgr = null;
        SpriteBatch _spriteBatch;

        /// <summary>
        /// Decides the Hidden entry action: true reloads the current level, false moves on to the
        /// next level or the loading screen. Dismissing the board sets it to false.
        /// </summary>
        bool _exitToReloadLevel = false;

        /// <summary>
        /// Loaded once in the constructor and reused each time PrepareGUILevel rebuilds the board.
        /// </summary>
        PartData _mainPartData;
        PartData _framePartData;

        /// <summary>
        /// Anchors are looked up by child id in PrepareGUILevel. OnMainDraw writes each row at its
        /// anchor's VirtualScreenPosition and scales the text by the anchor's WorldScale.
        /// </summary>
        GameObject _partRecord = null;  // indikator novy rekord
        GameObject _partTitle = null;
        GameObject _partMedals = null; 
        GameObject _partScore = null;
        GameObject _partLevelBest = null;
        GameObject _partProfit = null;
        GameObject _partAirEnemy = null;
        GameObject _partGroundEnemy = null;
        GameObject _partMan = null;
        GameObject _partBuildings = null;
        GameObject _partDamageCaused = null;
        GameObject _partDamageAbsorbed = null;
        GameObject _partShots = null;
        GameObject _partSecrets = null;
        GameObject _partBonuses = null;

        /// <summary>
        /// Copied each Update from the Cash stat's CurrValue, truncated to whole units, and drawn
        /// in the profit row.
        /// </summary>
        long _profit = 0;
        /// <summary>
        /// Multiplied by each anchor's WorldScale to size the stat-row text.
        /// </summary>
        const float FONT_SCALE = 0.75f;

        /// <summary>
        /// Holds 12 entries indexed by (int)LevelCompletedStatEnum. The entries are created once
        /// and reused for every show, so flags such as ShowPercent persist between missions.
        /// </summary>
        LevelCompletedStat[] _statArray = null;

        /// <summary>
        /// Needs GameJnG.ShopMenu to exist already, because the face and name widgets are bound to
        /// it. SetTexts runs last because it writes captions into the stat objects created above.
        /// </summary>
        public MissionCompletedScreen(GameCore gameCore)
        {
            _gameCore = gameCore;

            _font = GameCore.GetBMFont("shop_font", true);
            _atlasBgr = GameCore.GetSpriteAtlas("mission_completed_bgr", false);
            // A private batch used only for the "press any key" prompt in Draw.
            _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
 
            State = MissionScreenStateEnum.Hidden;

            _statArray = new LevelCompletedStat[12];
            for (int i = 0; i < _statArray.Length; i++)
            {
                _statArray[i] = new LevelCompletedStat();
            }

            _mainPartData = GameCore.GetPartData("debriefing_main", true);
            _framePartData = GameCore.GetPartData("debriefing_frame", true);

            _faceTV1 = new FaceTV(GameJnG.ShopMenu);
            _faceTV2 = new FaceTV(GameJnG.ShopMenu);

            // Starting positions only. Update overwrites the face and name positions every frame
            // with a one-player or two-player layout.
            _faceTV1.Position = new Vector2(170f, 275f);
            _faceTV2.Position = new Vector2(170f, 575f);

            _heroNameTextField1 = new TextField(GameJnG.ShopMenu);
            _heroNameTextField1.Position = new Vector2(170f, 385f);
            _heroNameTextField1.TextScale = ShopMenu.FONT_SCALE_BUTTON;
            _heroNameTextField1.LabelScale = _heroNameTextField1.TextScale;

            _heroNameTextField2 = new TextField(GameJnG.ShopMenu);
            _heroNameTextField2.Position = new Vector2(170f, 385f);
            _heroNameTextField2.TextScale = ShopMenu.FONT_SCALE_BUTTON;
            _heroNameTextField2.LabelScale = _heroNameTextField2.TextScale;

            SetTexts();
        }

        /// <summary>
        /// Nahodi statistiky dle statistiky aktualni urovne a udela vyhodnoceni progresu hrace v levlu
        /// </summary>
        public void PrepareStats()
        {
            // Resetting here means the previous mission's profit is not shown before the first
            // Update copies the Cash value.
            _profit = 0;

            // nastavime hodnoty aktualnich statistik pro aktualni level
            for (LevelCompletedStatEnum type = LevelCompletedStatEnum.TopScore; (int)type < _statArray.Length; type++)
            {
                LevelCompletedStat stat = _statArray[(int)type];

                // Every row starts from 0 and only TopScore overwrites it below. Any later value
                // comes from the stat's own Update, which this screen's Update calls every frame.
                stat.CurrValue = 0;

                // nastavime promennou, kam se budou resit hodnoty. Jde o promennou typu float, ale proste se v ni ulozi bud Money, integer...
                // nastavujeme dle pozadovaneho typu statistiky
                switch (type)
                {
                    // Current, target and max all hold the previous best score, so this row starts
                    // at its final value. Its MaxValue is the baseline that PrepareGUILevel
                    // compares against.
                    case LevelCompletedStatEnum.TopScore:

                        stat.CurrValue = (float)GameJnG.OldLevelTopScore;
                        stat.TargetValue = (float)GameJnG.OldLevelTopScore;
                        stat.MaxValue = (float)GameJnG.OldLevelTopScore;

                        break;

                    case LevelCompletedStatEnum.Score:

                        stat.TargetValue = (float)GameJnG.LevelScore;

                        stat.MaxValue = stat.TargetValue;

                        // A reference to the TopScore object itself, because the stats are class
                        // instances kept in the array.
                        stat.CompareStat = _statArray[(int)LevelCompletedStatEnum.TopScore];

                        break;

                    case LevelCompletedStatEnum.Cash:

                        // Cash has no "available" counterpart, so its maximum equals what was
                        // earned.
                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.Cash];

                        stat.MaxValue = stat.TargetValue;

                        break;

                    case LevelCompletedStatEnum.ManKill:

                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountMan];
                        // The maximum is the level's available count, which gives a ratio. For
                        // example, 7 of 10 kills makes the row 7 / 10.
                        stat.MaxValue = (float)GameJnG.AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.KillCountMan];

                        break;

                    case LevelCompletedStatEnum.DamageCaused:

                        stat.TargetValue = (float)GameJnG.AchievementManager.DamageCaused;
                        // Damage has no level-wide total, so the maximum is the value itself.
                        stat.MaxValue = (float)GameJnG.AchievementManager.DamageCaused;

                        break;

                    case LevelCompletedStatEnum.DamageAbsorbed:

                        stat.TargetValue = (float)GameJnG.AchievementManager.HeroDamageAbsorbed;
                        stat.MaxValue = (float)GameJnG.AchievementManager.HeroDamageAbsorbed;

                        break;

                    case LevelCompletedStatEnum.EnemyAirKill:

                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountAirEnemy];

                        stat.MaxValue = (float)GameJnG.AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.KillCountAirEnemy];

                        stat.ShowPercent = true;

                        break;

                    case LevelCompletedStatEnum.EnemyGroundKill:

                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountGroundEnemy];

                        stat.MaxValue = (float)GameJnG.AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.KillCountGroundEnemy];

                        stat.ShowPercent = true;

                        break;

                    case LevelCompletedStatEnum.BuildingKill:

                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountBuilding];
                        stat.MaxValue = (float)GameJnG.AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.KillCountBuilding];

                        break;


                    case LevelCompletedStatEnum.FiredShots:

                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.FiredShots];
                        stat.MaxValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.FiredShots];

                        break;

                    case LevelCompletedStatEnum.BonusCount:

                        stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.BonusCount];
                        stat.MaxValue = (float)GameJnG.AchievementManager.LevelAvailableCountArray[(int)AchievementCountTypeEnum.BonusCount];

                        break;

                    case LevelCompletedStatEnum.SecretCount:

                        // Found secrets are the number of entries under the "secret" key. A
                        // missing dictionary or key counts as 0.
                        if (GameJnG.AchievementManager.LevelAchievedFindDictionary != null && GameJnG.AchievementManager.LevelAchievedFindDictionary.ContainsKey("secret"))
                        {
                            stat.TargetValue = (float)GameJnG.AchievementManager.LevelAchievedFindDictionary["secret"].Count;
                        }
                        else
                        {
                            stat.TargetValue = 0;
                        }

                        // The available count comes from the level data. When that data or the key
                        // is missing, the maximum is 0, so a level with no secrets shows 0 / 0.
                        if (GameCore.GameLevel.LevelData != null && GameCore.GameLevel.LevelData.AvailableFindDictionary.ContainsKey("secret"))
                        {
                            stat.MaxValue = GameCore.GameLevel.LevelData.AvailableFindDictionary["secret"].Count;
                        }
                        else
                        {
                            stat.MaxValue = 0;
                        }

                        stat.ShowPercent = true;

                        break;

                    // An index with no case keeps the target and max from an earlier show, with
                    // only CurrValue reset to 0.
                    default:
                       break;
                }
            }
        }

        /// <summary>
        /// Fills Caption for ten of the stats and gives Cash the same unit glyph that the profit
        /// row uses. OnMainDraw fetches its row labels straight from TextBundle, not from Caption.
        /// </summary>
        public void SetTexts()
        {
            for (int i = 0; i < _statArray.Length; i++)
            {
                switch ((LevelCompletedStatEnum)i)
                {
                    case LevelCompletedStatEnum.TopScore:

                        _statArray[i].Caption = TextBundle.GetText("mission_stat_top_score");

                        break;


                    case LevelCompletedStatEnum.Score:

                        _statArray[i].Caption = TextBundle.GetText("mission_stat_score");

                        break;

                    case LevelCompletedStatEnum.Cash:

                        _statArray[i].Caption = TextBundle.GetText("mission_stat_cash");
                        _statArray[i].Unit = "✐";

                        break;

                    case LevelCompletedStatEnum.EnemyAirKill:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_air_enemy_kill");
                        break;

                    case LevelCompletedStatEnum.EnemyGroundKill:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_ground_enemy_kill");
                        break;

                    case LevelCompletedStatEnum.ManKill:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_man_kill");
                        break;

                    case LevelCompletedStatEnum.DamageCaused:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_damage_causing");
                        break;


                    case LevelCompletedStatEnum.BuildingKill:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_building_kill");
                        break;

                    case LevelCompletedStatEnum.SecretCount:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_secret");
                        break;

                    case LevelCompletedStatEnum.FiredShots:
                        _statArray[i].Caption = TextBundle.GetText("mission_stat_fired_shots");
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the state directly without running the Hidden entry actions in SetState. Music
        /// keeps playing, the GUI level is not cleared and no level is loaded.
        /// </summary>
        public void SetHidden()
        {
            State = MissionScreenStateEnum.Hidden;
        }

        /// <summary>
        /// Runs the entry actions first and assigns State last, so inside each case State still
        /// holds the previous state.
        /// </summary>
        public void SetState(MissionScreenStateEnum state)
        {
            switch (state)
            {
                case MissionScreenStateEnum.FlashToWhite:
                    // The overlay starts fully transparent and the board starts invisible. The
                    // current volumes are saved so the fade can scale them down.
                    _alpha = 0f;
                    _fadeAlpha = 0f;

                    _startSoundVolumeFactor = GameCore.SoundSystem.SoundVolumeFactor;
                    _startMusicVolumeFactor = GameCore.SoundSystem.MusicVolumeFactor;

                    break;

                case MissionScreenStateEnum.Showing:

                    // Saving and turning off hero updates both happen before the gameplay level is
                    // cleared.
                    SaveGame.Save(Options.SaveGameNumber);

                    GameCore.UpdateHeroes = false;

                    GameCore.GameLevel.Clear();

                    // Only _alpha is reset here. _fadeAlpha stays at the 255 reached by
                    // FlashToWhite, so Draw keeps the full overlay behind the board while it
                    // appears.
                    _alpha = 0f;

                    GameCore.SoundSystem.StopAllSounds();

                    PrepareGUILevel();

                    GameCore.SoundSystem.LoadMusic(GameJnG.MusicFilenameMissionCompleted);
                    // Restores full volume after the flash faded both factors toward 0, so the
                    // debriefing music plays at normal level.
                    GameCore.SoundSystem.MusicVolumeFactor = 1f;
                    GameCore.SoundSystem.SoundVolumeFactor = 1f;
                    GameCore.SoundSystem.PlayMusic(false);

                    break;

                case MissionScreenStateEnum.Hidding:
                    // The overlay climbs again from transparent. _alpha stays at 255, so the board
                    // is still drawn underneath and the overlay covers it as it grows.
                    _fadeAlpha = 0f;
                    break;

                case MissionScreenStateEnum.Hidden:
                    // Tears down in this order: stop the music, restore volumes, drop the GUI
                    // level, then choose where play continues.
                    GameCore.SoundSystem.StopMusic();

                    GameCore.SoundSystem.SoundVolumeFactor = 1f;
                    GameCore.SoundSystem.MusicVolumeFactor = 1f;

                    GUILevel?.Clear();
                    GUILevel = null;
                    MainLayer = null;

                    if (_exitToReloadLevel == true)
                    {
                        GameCore.GameLevel.Reload(null, true);
                        GameCore.UpdateHeroes = true;
                    }
                    else
                    {
                        LevelData nextLevelData = null;

                        // The next level is looked up only when the level data names a
                        // WinToLevelId and the Mia flag is off.
                        if (GameCore.GameLevel.LevelData != null && GameCore.GameLevel.LevelData.WinToLevelId != null && GameJnG.Mia == false)
                        {
                            nextLevelData = GameJnG.Campaign.GetLevelData(GameCore.GameLevel.LevelData.WinToLevelId);
                        }

                        if (nextLevelData != null)
                        {
                            // If the campaign lookup returns null, the else branch runs, just as
                            // it does when no id was given.
                            GameJnG.LoadingScreen.Show(nextLevelData, false);
                        }
                        else
                        {
                            GameJnG.LoadingScreen.Show(null, true);
                        }
                    }

                    break;

                case MissionScreenStateEnum.Visible:
                    break;

                default:
                    break;
            }

            // This one assignment covers every state, including the Visible and default cases that
            // have no entry actions.
            State = state;
        }

        /// <summary>
        /// Each frame, advances the current state's fade or input check. In every state except
        /// Hidden it then updates the stats, the GUI level and the hero widgets.
        /// </summary>
        public void Update(float elapsedTime)
        {
            switch (State)
            {
                case MissionScreenStateEnum.FlashToWhite:

                    float percentFadeAlpha;

                    // Moves _fadeAlpha toward 255 by 400 per elapsed unit, so going from 0 to 255
                    // takes 255 / 400 = 0.6375 units. The state changes once the call reports that
                    // the target has been reached.
                    if (Utils.ChangeValueToTarget(ref _fadeAlpha, 255f, 400f * elapsedTime) == true)
                    {
                        SetState(MissionScreenStateEnum.Showing);
                    }
                    else
                    {
                        // Volume follows the remaining transparency. At _fadeAlpha 127.5 the
                        // factor is 0.5, so both volumes are half of their captured values.
                        percentFadeAlpha = ((255f - _fadeAlpha) / 255f);
                        GameCore.SoundSystem.SoundVolumeFactor = _startSoundVolumeFactor * percentFadeAlpha;
                        GameCore.SoundSystem.MusicVolumeFactor = _startMusicVolumeFactor * percentFadeAlpha;
                    }

                    break;

                case MissionScreenStateEnum.Showing:
                    // Uses the same rate as the flash, so the board takes another 0.6375 units to
                    // reach full alpha.
                    if (Utils.ChangeValueToTarget(ref _alpha, 255f, 400f * elapsedTime) == true)
                    {
                        SetState(MissionScreenStateEnum.Visible);
                    }
                    break;

                case MissionScreenStateEnum.Hidding:
                    // When the overlay reaches 255, the Hidden entry actions run and the next
                    // level is loaded.
                    if (Utils.ChangeValueToTarget(ref _fadeAlpha, 255f, 400f * elapsedTime) == true)
                    {
                        SetState(MissionScreenStateEnum.Hidden);
                    }
                    else
                    {
                        percentFadeAlpha = ((255f - _fadeAlpha) / 255f);
                        GameCore.SoundSystem.SoundVolumeFactor = _startSoundVolumeFactor * percentFadeAlpha;
                        GameCore.SoundSystem.MusicVolumeFactor = _startMusicVolumeFactor * percentFadeAlpha;
                    }
                    break;

                case MissionScreenStateEnum.Visible:
                    // Pinning both values keeps the board fully drawn with no overlay, whatever
                    // the fades left behind.
                    _alpha = 255f;
                    _fadeAlpha = 0f;
                    _textAlphaFactor += elapsedTime * 5;
                    // The frame loop turns hero updates back on each frame; the board keeps them
                    // off, as the failure screen does.
                    GameCore.UpdateHeroes = false;

                    if (GameCore.Console.IsActive == false && GameCore.Console.IsActive == false)
                    {
                        // Any key, gamepad button or mouse button starts Hidding. Leaving is never
                        // immediate, because the overlay must first reach 255.
                        if (GameInput.AnySystemKeyPressed() == true || GameInput.AnyGamepadButtonPressedAll() == true || GameInput.AnyMouseButtonPressed() == true)
                        {
                            _exitToReloadLevel = false;
                            Hide();
                        }
                    }
                    break;

                case MissionScreenStateEnum.Hidden:
                    // Returns early, so the stats, the GUI level and the widgets do not advance
                    // while the board is hidden.
                    return;

                default:
                    _alpha = 0f;
                    _fadeAlpha = 0f;
                    _textAlphaFactor = 0f;
                    break;
            }

            // Runs during every visible phase, including the fades.
            for (int i = 0; i < _statArray.Length; i++)
            {
                _statArray[i].Update(elapsedTime);
            }

            if (State == MissionScreenStateEnum.Visible || State == MissionScreenStateEnum.Hidding)
            {

                GUILevel?.Update(elapsedTime);
            }
            else
            {
                // Before Visible, the GUI level gets 0 as elapsed time. During FlashToWhite it is
                // still null, so nothing happens.
                GUILevel?.Update(0);
            }



            // Two-player layout: faces at y 245 and 550, each name 160 below its face (405 and
            // 705). One player: face at 305 and name at 465.
            if (GameJnG.PlayerCount > 1)
            {
                _faceTV1.Position = new Vector2(182f, 245f);
                _heroNameTextField1.Position = new Vector2(182f, 405f);

                _faceTV2.Position = new Vector2(182f, 550f);
                _heroNameTextField2.Position = new Vector2(182f, 705f);

                _faceTV2.Update(elapsedTime);
                _heroNameTextField2.Update(elapsedTime);
            }
            else
            {
                _faceTV1.Position = new Vector2(182f, 305f);
                _heroNameTextField1.Position = new Vector2(182f, 465f);
            }

            _faceTV1.Update(elapsedTime);
            _heroNameTextField1.Update(elapsedTime);

            // Truncates the Cash row's float to a whole number for the profit row.
            _profit = (long)_statArray[(int)LevelCompletedStatEnum.Cash].CurrValue;
        }

        /// <summary>
        /// Expects at least one entry in HeroList. Stats are prepared before the state change, and
        /// the hero widgets are filled after it.
        /// </summary>
        public void Show()
        {
            PrepareStats();

            GameJnG.CancelFinishLevel();

            SetState(MissionScreenStateEnum.FlashToWhite);

            _faceTV1.FaceNumber = GameJnG.HeroList[0].FaceNumber;
            _faceTV1.GameMode = GameJnG.GameMode;

            _heroNameTextField1.Text = GameJnG.HeroList[0].PlayerName;
            // The rank number is turned into a text key. For example, rank 3 looks up
            // "hero_rank_3".
            _heroNameTextField1.Label = TextBundle.GetText(string.Format("hero_rank_{0}", GameJnG.HeroList[0].GetRank()));

            if (GameJnG.HeroList.Count > 1)
            {
                _faceTV2.FaceNumber = GameJnG.HeroList[1].FaceNumber;
                _faceTV2.GameMode = GameJnG.GameMode;

                _heroNameTextField2.Text = GameJnG.HeroList[1].PlayerName;
                _heroNameTextField2.Label = TextBundle.GetText(string.Format("hero_rank_{0}", GameJnG.HeroList[1].GetRank()));
            }
        }

        /// <summary>
        /// Requires MainLayer to exist, since PrepareGUILevel calls it right after creating the
        /// layer. When no medals were earned in the level, nothing is added.
        /// </summary>
        private void PrepareMedals()
        {
            if (GameJnG.AchievementManager.LevelAchievedMedalSet.Count <= 0) { return; }

            PartData medalPartData = GameCore.GetPartData("medal_template", true);

            float posX;
            float stepX = 100f;

            // Centres the row on x = 960. With 3 medals and a step of 100, posX is 960 - 2 * 50 =
            // 860, so the medals sit at 860, 960 and 1060, all at y = 800.
            posX = 960 - ((GameJnG.AchievementManager.LevelAchievedMedalSet.Count - 1) * stepX / 2f);

            int delayIndex = 0;

            foreach (HeroMedalEnum medal in GameJnG.AchievementManager.LevelAchievedMedalSet)
            {
                Vector2 pos = new Vector2(posX + (stepX * delayIndex), 800f);
                GameObject medalObject = MainLayer.CreateObjectByPartData(medalPartData, pos, new Vector2(10f, 10f), 0f, 1, false);

                BehaviorData bd = new BehaviorData();

                bd = new BehaviorData();
                bd.SetTypeName("OnStateExit");
                // Staggers the medals: they leave idle for fade_in after 3000, 3750, 4500 and so
                // on, in delay units of the behaviour script.
                bd.SetParam("exit_delay", new float[] { 3000 + (750 * delayIndex) });
                bd.SetParam("exit_state", new string[] { "fade_in" });
                bd.AddPartStates(new List<PartState> { new PartState("idle") });

                medalObject.AddBehaviorScript(bd, false);

                // The atlas name uses the medal's numeric enum value, so each HeroMedalEnum value
                // needs a matching "medal_N" atlas.
                medalObject.SpriteRenderer.SetAtlas(GameCore.GetSpriteAtlas(string.Format("medal_{0}", (int)medal), false));

                MainLayer.AddGameObject(medalObject);

                delayIndex++;
            }
        }

        /// <summary>
        /// Builds a new GUI level for each show. It creates the layer and the two debriefing
        /// objects, adds medals, finds the stat anchors, sets the record and Mia part states, hooks
        /// drawing, then initialises and starts the level and resets its camera.
        /// </summary>
        private void PrepareGUILevel()
        {
            GUILevel = new GameLevel();

            GUILevel.Init();

            MainLayer = GUILevel.CreateLayer("main", 0f, 0);

            MainObject = MainLayer.CreateObjectByPartData(_mainPartData, new Vector2(959.5f, 540f), Vector2.One, 0f, -1, false);
            
            FrameObject = MainLayer.CreateObjectByPartData(_framePartData, new Vector2(959.5f, 540f), Vector2.One, 0f, 1, false);

            PrepareMedals();

            // Each id must exist somewhere under MainObject, because OnMainDraw reads these
            // anchors every frame.
            _partRecord = MainObject.GetChildByIdDeep("record");
            _partTitle = MainObject.GetChildByIdDeep("mc");
            _partMedals = MainObject.GetChildByIdDeep("medals");
            _partScore = MainObject.GetChildByIdDeep("stat_l1");
            _partLevelBest = MainObject.GetChildByIdDeep("stat_l2");
            _partProfit = MainObject.GetChildByIdDeep("stat_l3");
            _partShots = MainObject.GetChildByIdDeep("stat_l4");
            _partDamageCaused = MainObject.GetChildByIdDeep("stat_l5");
            _partDamageAbsorbed = MainObject.GetChildByIdDeep("stat_l6");
            _partBuildings = MainObject.GetChildByIdDeep("stat_r1");
            _partAirEnemy = MainObject.GetChildByIdDeep("stat_r2");
            _partGroundEnemy = MainObject.GetChildByIdDeep("stat_r3");
            _partMan = MainObject.GetChildByIdDeep("stat_r4");
            _partSecrets = MainObject.GetChildByIdDeep("stat_r5");
            _partBonuses = MainObject.GetChildByIdDeep("stat_r6");

            // Both values come from PrepareStats: the level score against the previous best. A
            // 15000 score over a 12000 best activates the indicator, and an equal score leaves it
            // idle.
            if (_statArray[(int)LevelCompletedStatEnum.Score].MaxValue > _statArray[(int)LevelCompletedStatEnum.TopScore].MaxValue)
            {
                _partRecord.ChangePartState("active");
            }
            else
            {
                _partRecord.ChangePartState("idle");
            }

            if (GameJnG.Mia == true)
            {
                MainObject.ChangePartState("idle_mia");
            }

            // Subscribed before MainLayer.Init and GUILevel.Begin, so a re-registration raised
            // during them reaches OnMainReRegister.
            MainObject.OnReRegisterEvents += OnMainReRegister;

            MainLayer.Init();

            GUILevel.MainLayer = MainLayer;

            GUILevel.Begin();
            // The camera is reset after loading, so the board's world coordinates line up with the
            // 1920×1080 screen layout used elsewhere in this class.
            GUILevel.AfterLoad(true, false);

            GUILevel.Camera.Zoom = 1f;
            GUILevel.Camera.Position = Vector2.Zero;

            _gameCore.RefreshView();
        }

        /// <summary>
        /// Only starts the fade-out. The teardown and level change happen in the Hidden entry once
        /// Update has the overlay at 255.
        /// </summary>
        public void Hide()
        {
            SetState(MissionScreenStateEnum.Hidding);
        }

        /// <summary>
        /// Adds OnMainDraw to the object's draw event each time the object re-registers its events.
        /// </summary>
        private void OnMainReRegister(GameObject go)
        {
            go.OnDraw += OnMainDraw;
        }

        /// <summary>
        /// Writes the title, the medals label and twelve stat rows over MainObject's parts. The
        /// title text takes its scale and colour from the title part, so it follows that part's
        /// current state.
        /// </summary>
        private void OnMainDraw(SpriteBatch spriteBatch)
        {
            GameCore.SetScissorRectangle();

            if (GameJnG.Mia == true)
            {
                _font.Write(spriteBatch, TextBundle.GetText("mission_stat_title_mia"), _partTitle.VirtualScreenPosition.X, _partTitle.VirtualScreenPosition.Y - 22f, _partTitle.WorldScale * 1.3f, _partTitle.Color, TextAlign.Center, 500);
            }
            else
            {
                _font.Write(spriteBatch, TextBundle.GetText("mission_stat_title"), _partTitle.VirtualScreenPosition.X, _partTitle.VirtualScreenPosition.Y - 22f, _partTitle.WorldScale * 1.3f, _partTitle.Color, TextAlign.Center, 500);
            }
            _font.Write(spriteBatch, TextBundle.GetText("mission_stat_medals"), _partMedals.VirtualScreenPosition.X, _partMedals.VirtualScreenPosition.Y - 22f, _partMedals.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Center, 500);

            // Each row writes its label right-aligned and its value left-aligned at the same
            // anchor X. The ": " suffix therefore ends exactly where the value begins, and both
            // sit 14 above the anchor.
            float posY = -14;

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_score")), _partScore.VirtualScreenPosition.X, _partScore.VirtualScreenPosition.Y + posY, _partScore.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0}", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.Score].CurrValue)), _partScore.VirtualScreenPosition.X, _partScore.VirtualScreenPosition.Y + posY, _partScore.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_top_score")), _partLevelBest.VirtualScreenPosition.X, _partLevelBest.VirtualScreenPosition.Y + posY, _partLevelBest.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0}", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.TopScore].CurrValue)), _partLevelBest.VirtualScreenPosition.X, _partLevelBest.VirtualScreenPosition.Y + posY, _partLevelBest.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_profit")), _partProfit.VirtualScreenPosition.X, _partProfit.VirtualScreenPosition.Y + posY, _partProfit.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("✐ {0}", Utils.FormatMoney(_profit)), _partProfit.VirtualScreenPosition.X, _partProfit.VirtualScreenPosition.Y + posY, _partAirEnemy.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_shots_fired")), _partShots.VirtualScreenPosition.X, _partShots.VirtualScreenPosition.Y + posY, _partShots.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0}", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.FiredShots].CurrValue)), _partShots.VirtualScreenPosition.X, _partShots.VirtualScreenPosition.Y + posY, _partShots.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_damage_caused")), _partDamageCaused.VirtualScreenPosition.X, _partDamageCaused.VirtualScreenPosition.Y + posY, _partDamageCaused.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0}", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.DamageCaused].CurrValue)), _partDamageCaused.VirtualScreenPosition.X, _partDamageCaused.VirtualScreenPosition.Y + posY, _partDamageCaused.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_damage_absorbed")), _partDamageAbsorbed.VirtualScreenPosition.X, _partDamageAbsorbed.VirtualScreenPosition.Y + posY, _partDamageAbsorbed.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0}", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.DamageAbsorbed].CurrValue)), _partDamageAbsorbed.VirtualScreenPosition.X, _partDamageAbsorbed.VirtualScreenPosition.Y + posY, _partDamageCaused.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_air_enemy_kill")), _partAirEnemy.VirtualScreenPosition.X, _partAirEnemy.VirtualScreenPosition.Y + posY, _partAirEnemy.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            // Ratio rows print current / max and the stat's GetPercent. For example, 3 of 4 air
            // kills prints "3 / 4 (" followed by the percent and "%)".
            _font.Write(spriteBatch, string.Format("{0} / {1} ({2}%)", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.EnemyAirKill].CurrValue), Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.EnemyAirKill].MaxValue), _statArray[(int)LevelCompletedStatEnum.EnemyAirKill].GetPercent()), _partAirEnemy.VirtualScreenPosition.X, _partAirEnemy.VirtualScreenPosition.Y + posY, _partAirEnemy.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_ground_enemy_kill")), _partGroundEnemy.VirtualScreenPosition.X, _partGroundEnemy.VirtualScreenPosition.Y + posY, _partGroundEnemy.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0} / {1} ({2}%)", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.EnemyGroundKill].CurrValue), Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.EnemyGroundKill].MaxValue), _statArray[(int)LevelCompletedStatEnum.EnemyGroundKill].GetPercent()), _partGroundEnemy.VirtualScreenPosition.X, _partGroundEnemy.VirtualScreenPosition.Y + posY, _partGroundEnemy.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_man_kill")), _partMan.VirtualScreenPosition.X, _partMan.VirtualScreenPosition.Y + posY, _partMan.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0} / {1} ({2}%)", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.ManKill].CurrValue), Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.ManKill].MaxValue), _statArray[(int)LevelCompletedStatEnum.ManKill].GetPercent()), _partMan.VirtualScreenPosition.X, _partMan.VirtualScreenPosition.Y + posY, _partMan.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_building_kill")), _partBuildings.VirtualScreenPosition.X, _partBuildings.VirtualScreenPosition.Y + posY, _partBuildings.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0}", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.BuildingKill].CurrValue)), _partBuildings.VirtualScreenPosition.X, _partBuildings.VirtualScreenPosition.Y + posY, _partBuildings.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_secrets")), _partSecrets.VirtualScreenPosition.X, _partSecrets.VirtualScreenPosition.Y + posY, _partSecrets.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0} / {1} ({2}%)", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.SecretCount].CurrValue), Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.SecretCount].MaxValue), _statArray[(int)LevelCompletedStatEnum.SecretCount].GetPercent()), _partSecrets.VirtualScreenPosition.X, _partSecrets.VirtualScreenPosition.Y + posY, _partSecrets.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);

            _font.Write(spriteBatch, string.Format("{0}: ", TextBundle.GetText("mission_stat_bonuses")), _partBonuses.VirtualScreenPosition.X, _partBonuses.VirtualScreenPosition.Y + posY, _partBonuses.WorldScale * FONT_SCALE, COLOR_LABEL, TextAlign.Right, 500);
            _font.Write(spriteBatch, string.Format("{0} / {1} ({2}%)", Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.BonusCount].CurrValue), Utils.FormatMoney((long)_statArray[(int)LevelCompletedStatEnum.BonusCount].MaxValue), _statArray[(int)LevelCompletedStatEnum.BonusCount].GetPercent()), _partBonuses.VirtualScreenPosition.X, _partBonuses.VirtualScreenPosition.Y + posY, _partBonuses.WorldScale * FONT_SCALE, COLOR_VALUE, TextAlign.Left, 500);
        }

        /// <summary>
        /// Covers the whole 1920×1080 virtual screen with black at _fadeAlpha opacity, truncated to
        /// an int. It draws nothing when the opacity is 0.
        /// </summary>
        private void DrawFadeRect()
        {
            if (_fadeAlpha > 0)
            {
                GameCore.TriangleBatch.Begin(BlendState.NonPremultiplied, GameCore.ViewPortMatrix);

                GameCore.TriangleBatch.DrawRect(new Vector2(0, 0), new Vector2(1920f, 1080f), new Color(0, 0, 0, (int)_fadeAlpha));

                GameCore.TriangleBatch.End();
            }
        }

        /// <summary>
        /// Draws in layers: the overlay under the board during FlashToWhite and Showing, then the
        /// board, the prompt, the faces, the names and the edge strips, then the overlay on top
        /// during Hidding.
        /// </summary>
        public void Draw()
        {
            if (State == MissionScreenStateEnum.FlashToWhite || State == MissionScreenStateEnum.Showing)
            {
                DrawFadeRect();
            }

            if (_alpha > 0)
            {
                MainLayer?.Draw();

                _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, GameCore.ViewPortMatrix);

                if (State == MissionScreenStateEnum.Visible)
                {
                    // If Utils.Cos stays within -1 to 1, the prompt's alpha swings between 0.2 and
                    // 1.0. At phase 0 it is 0.2.
                    float alpha = 0.6f - Utils.Cos(_textAlphaFactor) * 0.4f;
                    _font.Write(_spriteBatch, TextBundle.GetText("press_any_key_to_continue"), 960, 943f, new Vector2(0.9f), new Color(255, 255, 255), TextAlign.Center, 0, alpha);
                }

                _spriteBatch.End();


                _faceTV1.Draw();

                // The name fields draw inside ShopMenu's own sprite batch, so each field is
                // wrapped in its begin and end calls.
                GameJnG.ShopMenu.SpriteBatchBegin(true);
                _heroNameTextField1.Draw();
                GameJnG.ShopMenu.SpriteBatchEnd(true);

                if (GameJnG.PlayerCount > 1)
                {
                    _faceTV2.Draw();

                    GameJnG.ShopMenu.SpriteBatchBegin(true);
                    _heroNameTextField2.Draw();
                    GameJnG.ShopMenu.SpriteBatchEnd(true);
                }

                // Paints black strips along the left and right edges of the 1920-wide virtual
                // screen, after everything else on the board.
                GameCore.TriangleBatch.Begin(BlendState.NonPremultiplied, GameCore.ViewPortMatrix);
                GameCore.TriangleBatch.DrawRect(new Vector2(-1, 0), new Vector2(0, 1080f), Color.Black);
                GameCore.TriangleBatch.DrawRect(new Vector2(1920f, 0), new Vector2(1922f, 1080f), Color.Black);
                GameCore.TriangleBatch.End();
            }

            // Drawn last so the growing overlay hides the board, faces and names before the Hidden
            // entry runs.
            if (State == MissionScreenStateEnum.Hidding)
            {
                DrawFadeRect();
            }
        }
    }
}
