/*
 * A full-screen leaderboard panel for the main menu: four tabs choose the game mode and one or two
 * players, a back button closes it, and rows show rank, names, faces, difficulty, stage and score.
 * Show resets the entries and, when the Steam manager is initialised, starts a download that fills
 * EntryList and MyEntry; DoOnLeaderboardDownloaded and DoOnLeaderboardForMyUserDownloaded then
 * prepare the entries' game objects. State drives one shared fade factor: WaitFade holds it at
 * zero until the data arrives, FadeIn and FadeOut ramp it, and Hidden destroys the entries. Update
 * and Draw both read that factor and the entry list.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.Font.BMFont;
using SyreVel.JnG;
namespace SyreVel.Menu
{
    public class ScreenLeaderboard
    {
        /// <summary>
        /// Current fade phase; within this class it is changed only through SetState.
        /// </summary>
        public ScreenLeaderBoardStateEnum State;

        public List<LeaderboardEntry> EntryList;

        /// <summary>
        /// The current user's own row, drawn in the last slot when the user ranks below tenth.
        /// </summary>
        public LeaderboardEntry MyEntry;

        GameModeEnum _gameMode;

        int _playerCount;

        /// <summary>
        /// When true, the tabs, the back button and the title fade with the table; when false they
        /// stay fully opaque.
        /// </summary>
        bool _fadeAll;

        ShopMenu _shopMenu;

        MainMenu _mainMenu;

        /// <summary>
        /// Fade amount from 0 to 1 shared by text, faces, entry objects and the highlight bar.
        /// </summary>
        float _alphaFactor;

        /// <summary>
        /// Top-left corner of the table, set in Show from the font scale.
        /// </summary>
        Vector2 TablePosition;

        Button _buttonStandard1;

        Button _buttonStandard2;

        Button _buttonHardcore1;

        Button _buttonHardcore2;

        Button _buttonExit;

        /// <summary>
        /// The four tabs in left-to-right order; left and right navigation and SelectTopButton
        /// index into this list.
        /// </summary>
        List<Button> _topButtonList;

        SpriteAtlas _atlasFace;

        public ScreenLeaderboard(ShopMenu shopMenu, MainMenu mainMenu)
        {
            _shopMenu = shopMenu;
            _mainMenu = mainMenu;

            _topButtonList = new List<Button>();

            // Tabs sit 190 px apart on one row at y 120: x 680, 870, 1060 and 1250.
            _buttonStandard1 = new Button(_shopMenu, ShopButtonType.Tab);
            _buttonStandard1.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonStandard1.OnClick += this.OnStandard1ButtonClick;
            _buttonStandard1.Position = new Vector2(680, 120);
            _topButtonList.Add(_buttonStandard1);

            _buttonStandard2 = new Button(_shopMenu, ShopButtonType.Tab);
            _buttonStandard2.CaptionScale = _buttonStandard1.CaptionScale;
            _buttonStandard2.OnClick += this.OnStandard2ButtonClick;
            _buttonStandard2.Position = _buttonStandard1.Position + new Vector2(190, 0);
            _topButtonList.Add(_buttonStandard2);

            _buttonHardcore1 = new Button(_shopMenu, ShopButtonType.Tab);
            _buttonHardcore1.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonHardcore1.OnClick += this.OnHardcore1ButtonClick;
            _buttonHardcore1.Position = _buttonStandard2.Position + new Vector2(190, 0);
            _topButtonList.Add(_buttonHardcore1);

            _buttonHardcore2 = new Button(_shopMenu, ShopButtonType.Tab);
            _buttonHardcore2.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonHardcore2.OnClick += this.OnHardcore2ButtonClick;
            _buttonHardcore2.Position = _buttonHardcore1.Position + new Vector2(190, 0);
            _topButtonList.Add(_buttonHardcore2);

            _buttonExit = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonExit.CaptionScale = ShopMenu.FONT_SCALE_BUTTON_BIG;
            _buttonExit.OnClick += this.OnExitButtonClick;
            _buttonExit.Position = new Vector2(960, 1035);
        }

        void OnExitButtonClick(Button button)
        {
            Hide();
        }

        /// <summary>
        /// Each tab reloads the board for its mode and player count without fade-all, so the
        /// buttons stay opaque while the table fades in again.
        /// </summary>
        void OnStandard1ButtonClick(Button button)
        {
            Show(GameModeEnum.Standard, 1, false);
        }

        void OnStandard2ButtonClick(Button button)
        {
            Show(GameModeEnum.Standard, 2, false);
        }

        void OnHardcore1ButtonClick(Button button)
        {
            Show(GameModeEnum.HardCore, 1, false);
        }

        void OnHardcore2ButtonClick(Button button)
        {
            Show(GameModeEnum.HardCore, 2, false);
        }

        /// <summary>
        /// Button captions are assigned only here, so the buttons show no caption until this runs.
        /// </summary>
        public void SetTexts()
        {
            _buttonStandard1.Caption = TextBundle.GetText("button_leaderboard_standard_1P");
            _buttonStandard2.Caption = TextBundle.GetText("button_leaderboard_standard_2P");
            _buttonHardcore1.Caption = TextBundle.GetText("button_leaderboard_hardcore_1P");
            _buttonHardcore2.Caption = TextBundle.GetText("button_leaderboard_hardcore_2P");
            _buttonExit.Caption = TextBundle.GetText("button_back");
        }

        /// <summary>
        /// Sets the fade factor for the new state: zero for WaitFade, FadeIn and Hidden, one for
        /// Visible. FadeOut keeps the current value, so the fade starts from wherever it is.
        /// Entering Hidden destroys every entry and sets EntryList to null.
        /// </summary>
        void SetState(ScreenLeaderBoardStateEnum state)
        {
            State = state;

            switch (state)
            {
                case ScreenLeaderBoardStateEnum.WaitFade:
                    _alphaFactor = 0;
                    break;

                case ScreenLeaderBoardStateEnum.FadeIn:
                    _alphaFactor = 0;
                    GameCore.PlaySound("menu_yesno_show");
                    break;

                case ScreenLeaderBoardStateEnum.Visible:
                    _alphaFactor = 1;
                    break;

                case ScreenLeaderBoardStateEnum.Hidden:
                    _alphaFactor = 0;
                    foreach (LeaderboardEntry entry in EntryList)
                    {
                        entry.Destroy();
                    }
                    EntryList = null;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Entries from an earlier Show are destroyed before a fresh empty list and user entry are
        /// created, so objects from the previous board do not remain.
        /// </summary>
        public void Show(GameModeEnum gameMode, int playerCount, bool bFadeAll)
        {
            _gameMode = gameMode;
            _playerCount = playerCount;
            _fadeAll = bFadeAll;

            if (EntryList != null)
            {
                foreach (LeaderboardEntry entry in EntryList)
                {
                    entry.Destroy();
                }
            }
            EntryList = new List<LeaderboardEntry>();
            MyEntry = new LeaderboardEntry();

            // With Steam the panel waits at zero alpha in WaitFade until DoOnLeaderboardDownloaded
            // moves it to FadeIn; without it the fade starts at once over an empty list, which
            // Draw shows as the no-data message.
            if (GameCore.SteamManager.IsInitialized)
            {
                GameCore.SteamManager.DownloadTopScoreLeaderboard(EntryList, MyEntry, _gameMode, _playerCount);
                SetState(ScreenLeaderBoardStateEnum.WaitFade);
            }
            else
            {
                SetState(ScreenLeaderBoardStateEnum.FadeIn);
            }

            _atlasFace = GameCore.GetSpriteAtlas("profile_face");

            _mainMenu.SetHintText("");

            // The table moves left as the font grows: at font scale 1 its x is 230.
            TablePosition = new Vector2(250f - 20f * Options.FontScale, 210);

            // A full fade also clears the tab selection and gives focus to the back button.
            if (bFadeAll)
            {
                UnselectAll();
                _buttonExit.Select(false);
            }

            GameCore.PlaySound("menu_yesno_hide");
        }

        void UnselectAll()
        {
            foreach (Button topbutton in _topButtonList)
            {
                topbutton.Unselect();
            }
            _buttonExit.Unselect();
        }

        /// <summary>
        /// Runs each Update: presses the one tab that matches the shown mode and player count,
        /// where any count above one means the two-player tab. Modes other than Standard and
        /// HardCore leave no tab pressed.
        /// </summary>
        void SelectTopButton()
        {
            foreach (Button topbutton in _topButtonList)
            {
                topbutton.IsPressed = false;
            }

            if (_gameMode == GameModeEnum.Standard)
            {
                if (_playerCount > 1)
                {
                    _buttonStandard2.IsPressed = true;
                }
                else
                {
                    _buttonStandard1.IsPressed = true;
                }
            }
            else if (_gameMode == GameModeEnum.HardCore)
            {
                if (_playerCount > 1)
                {
                    _buttonHardcore2.IsPressed = true;
                }
                else
                {
                    _buttonHardcore1.IsPressed = true;
                }
            }
        }

        /// <summary>
        /// Starts the fade out; Update moves to Hidden once the factor reaches zero.
        /// </summary>
        void Hide()
        {
            SetState(ScreenLeaderBoardStateEnum.FadeOut);
            GameCore.PlaySound("menu_yesno_hide");
        }

        /// <summary>
        /// Index of the first selected tab, or -1 when none is, for example while the back button
        /// has focus.
        /// </summary>
        int GetTopButtonSelectedIndex()
        {
            for (int it = 0; it < _topButtonList.Count; it++)
            {
                if (_topButtonList[it].IsSelected)
                {
                    return it;
                }
            }
            return -1;
        }

        void ParseInput()
        {
            if (_shopMenu.KeyPressed(ShopMenuKeys.CancelAll))
            {
                Hide();
                GameCore.PlaySound("menu_yesno_hide");
            }

            // Up and down move focus between the tab row and the back button; from the back
            // button, or from no focus at all, focus lands on the first tab.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp) || _shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
            {
                if (_buttonExit.IsSelected || GetTopButtonSelectedIndex() < 0)
                {
                    UnselectAll();
                    _buttonStandard1.Select();
                }
                else
                {
                    UnselectAll();
                    _buttonExit.Select();
                }
                return;
            }

            // Right and left cycle through the tabs and wrap around, but only while the back
            // button is not focused. With no tab selected the index is -1, so right picks the
            // first tab and left picks the last.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight) && !_buttonExit.IsSelected)
            {
                int selected = GetTopButtonSelectedIndex();
                if (selected < _topButtonList.Count - 1)
                {
                    UnselectAll();
                    _topButtonList[selected + 1].Select();
                }
                else
                {
                    UnselectAll();
                    _topButtonList[0].Select();
                }

                return;
            }
            else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft) && !_buttonExit.IsSelected)
            {
                int selected = GetTopButtonSelectedIndex();
                if (selected > 0)
                {
                    UnselectAll();
                    _topButtonList[selected - 1].Select(); ;
                }
                else
                {
                    UnselectAll();
                    _topButtonList[_topButtonList.Count - 1].Select();
                }
            }
        }

        /// <summary>
        /// Places an entry's game object beside its row and updates it with the current fade. Rows
        /// 0 to 9 are 80 px apart; number 10 is the user's slot at 730 (10 × 73) rather than 800.
        /// The object sits 150 px right of and 15 px below the row origin, offset by its camera
        /// position.
        /// </summary>
        void UpdateEntryLine(LeaderboardEntry entry, int number, float elapsedTime)
        {
            if (entry.MyObject == null)
            {
                return;
            }

            if (number >= 10)
            {
                entry.MyObject.SetPosition(TablePosition + new Vector2(150, 15 + 10 * 73) + entry.MyObject.MyCamera.Position);
            }
            else
            {
                entry.MyObject.SetPosition(TablePosition + new Vector2(150, 15 + number * 80) + entry.MyObject.MyCamera.Position);
            }
            // Shop light maps are off only while the object updates and are switched back on right
            // after.
            GameCore.UseShopLightMaps = false;
            entry.MyObject.Alpha = (byte)(_alphaFactor * 255);
            entry.MyObject.Update(elapsedTime);
            GameCore.UseShopLightMaps = true;
        }

        /// <summary>
        /// Input is handled first, then the fade moves by 4 per second, so a full fade in or out
        /// takes about a quarter of a second. FadeIn waits until a list exists; FadeOut ends in
        /// Hidden.
        /// </summary>
        public void Update(float elapsedTime)
        {
            ParseInput();

            switch (State)
            {
                case ScreenLeaderBoardStateEnum.FadeIn:
                    if (EntryList != null)
                    {
                        if (Utils.ChangeValueToTarget(ref _alphaFactor, 1, elapsedTime * 4f))
                        {
                            SetState(ScreenLeaderBoardStateEnum.Visible);
                        }
                    }
                    break;

                case ScreenLeaderBoardStateEnum.FadeOut:
                    if (Utils.ChangeValueToTarget(ref _alphaFactor, 0, elapsedTime * 4f))
                    {
                        SetState(ScreenLeaderBoardStateEnum.Hidden);
                    }
                    break;

                default:
                    break;
            }


            // After Hidden, EntryList is null and only MyEntry is still updated.
            if (EntryList != null)
            {
                for (int it = 0; it < EntryList.Count; it++)
                {
                    UpdateEntryLine(EntryList[it], it, elapsedTime);
                }
            }
            // The user's own entry always goes to slot 10, whatever its rank.
            if (MyEntry != null)
            {
                UpdateEntryLine(MyEntry, 10, elapsedTime);
            }

            Color color;
            if (_fadeAll)
            {
                color = new Color(255, 255, 255, (int)(255 * _alphaFactor));
            }
            else
            {
                color = Color.White;
            }

            foreach (Button topbutton in _topButtonList)
            {
                topbutton.Color = color;
                topbutton.Update(elapsedTime);
            }

            _buttonExit.Color = color;
            _buttonExit.Update(elapsedTime);

            // Runs after the button updates, so each frame ends with the pressed tab matching the
            // shown board.
            SelectTopButton();
        }

        /// <summary>
        /// Called once the top scores arrive: gives each entry its object on the main level layer,
        /// then starts the fade in. Does nothing if the panel was hidden and its list cleared in
        /// the meantime.
        /// </summary>
        public void DoOnLeaderboardDownloaded()
        {
            if (EntryList == null)
            {
                return;
            }
            foreach (LeaderboardEntry entry in EntryList)
            {
                entry.Prepare(_mainMenu.Level.MainLayer);
            }
            SetState(ScreenLeaderBoardStateEnum.FadeIn);
        }

        public void DoOnLeaderboardForMyUserDownloaded()
        {
            // A user with no score on the board gets no entry back, and MyEntry stays unparsed.
            if (MyEntry.Player1 != null)
            {
                MyEntry.Prepare(_mainMenu.Level.MainLayer);
            }
        }

        /// <summary>
        /// Draws one row. Row numbers above 9 use the user slot at y offset 730, and lower rows are
        /// 80 px apart. The rank number shrinks down the table: factor is 1.2 at row 0, 0.95 at row
        /// 5 and 0.7 at row 10. Its baseline rises by 10 px per unit of factor, so the rank on row
        /// 0 sits 7 px above the row.
        /// </summary>
        void DrawEntryLine(LeaderboardEntry entry, int rowNumber)
        {
            Color color = new Color(255, 255, 255, (int)(255 * _alphaFactor));

            Vector2 position;
            if (rowNumber > 9)
            {
                position = TablePosition + new Vector2(0, 10 * 73);
            }
            else
            {
                position = TablePosition + new Vector2(0, rowNumber * 80);
            }

            Vector2 tscale = ShopMenu.FONT_SCALE_LABEL * Options.FontScale;

            // Vertical nudge for the text columns that shrinks as the font grows: -2 px at font
            // scale 1.
            float spriteOffset = 14 - 16 * Options.FontScale;
            float factor = 1.2f - rowNumber * 0.05f;
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}.", entry.Rank),
                    position.X, position.Y + 5f - 10f * factor,
                    new Vector2(factor),
                    color, TextAlign.Right, 0, _alphaFactor);

            // A two-player row lists the account name, then both player names with player 2 first;
            // a single-player row shows the account name and one player name. The two lines sit 9
            // + 6 × font scale px above and below the row.
            if (entry.Player2 != null)
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1}", TextBundle.GetText("hero_stat_user_name"),
                                entry.UserName), position.X + 340, position.Y - 9f - 6f * Options.FontScale + spriteOffset,
                                tscale,
                                color, TextAlign.Left, 450, _alphaFactor);
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1}, {2}", TextBundle.GetText("hero_stat_player_name_p2"),
                                entry.Player2.MyHero.PlayerName, entry.Player1.MyHero.PlayerName), position.X + 340, position.Y + 9f + 6f * Options.FontScale + spriteOffset,
                                tscale,
                                color, TextAlign.Left, 450, _alphaFactor);
            }
            else
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1}", TextBundle.GetText("hero_stat_user_name"),
                          entry.UserName), position.X + 340, position.Y - 9f - 6f * Options.FontScale + spriteOffset,
                          tscale,
                          color, TextAlign.Left, 450, _alphaFactor);
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1}", TextBundle.GetText("hero_stat_player_name"), entry.Player1.MyHero.PlayerName), position.X + 340, position.Y + 9f + 6f * Options.FontScale + spriteOffset,
                       tscale,
                       color, TextAlign.Left, 450, _alphaFactor);
            }

            // The stage's first level gives the name id, using TextId and falling back to Id; an
            // unknown stage number gets a fixed placeholder name.
            StageData stageData = GameJnG.Campaign.GetStageData(entry.StageNumber);
            string levelName;
            if (stageData != null)
            {
                levelName = TextBundle.GetText(string.Format("level_name_{0}", stageData.LevelDataList[0].TextId ?? stageData.LevelDataList[0].Id));
            }
            else
            {
                levelName = "XYZ";
            }
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1} - {2}", TextBundle.GetText("hero_stat_difficulty"), entry.Difficulty, TextBundle.GetDifficultyName(entry.Difficulty)), position.X + 800, position.Y - 9f - 6f * Options.FontScale + spriteOffset,
                tscale,
                color, TextAlign.Left, 400, _alphaFactor);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1} - {2}", TextBundle.GetText("hero_stat_stage"), entry.StageNumber, levelName), position.X + 800, position.Y + 9f + 6f * Options.FontScale + spriteOffset,
                tscale,
                color, TextAlign.Left, 400, _alphaFactor);

            // The score column moves right by 50 px per unit of font scale.
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}: \\3{1}", TextBundle.GetText("hero_stat_score"), Utils.FormatMoney(entry.Score)), position.X + 1200 + 50 * Options.FontScale, position.Y + spriteOffset,
               tscale,
               color, TextAlign.Left, 0, _alphaFactor);

            // Two players get two smaller faces, player 2 drawn first and player 1 drawn 35 px
            // further right and 20 px lower; one player gets a single larger face.
            Transformation t;
            if (entry.Player2 != null)
            {
                t = Transformation.CreateByPosition(position + new Vector2(270, 0));
                t.Scale = new Vector2(0.4f);
                _atlasFace.DrawFrame(_shopMenu.SpriteBatchNoLight, entry.Player2.MyHero.FaceNumber, color, t, BlendModeEnum.Additive);
                t = Transformation.CreateByPosition(position + new Vector2(305, 20));
                t.Scale = new Vector2(0.4f);
                _atlasFace.DrawFrame(_shopMenu.SpriteBatchNoLight, entry.Player1.MyHero.FaceNumber, color, t, BlendModeEnum.Additive);
            }
            else
            {
                t = Transformation.CreateByPosition(position + new Vector2(300, 10));
                t.Scale = new Vector2(0.5f);
                _atlasFace.DrawFrame(_shopMenu.SpriteBatchNoLight, entry.Player1.MyHero.FaceNumber, color, t, BlendModeEnum.Additive);
            }

            // The entry's object is drawn in a sprite batch of its own with the main layer's
            // render effect and the level matrix, with light maps off and light factor 1; the
            // light maps are switched back on afterwards.
            if (entry.MyObject != null)
            {
                GameCore.EffectLight.SetLightMaps(false);
                GameCore.EffectLightBasic.SetLightMaps(false);

                GameCore.EffectLight.SetLightFactor(_mainMenu.Level.MainLayer, 1);
                GameCore.EffectLightBasic.SetLightFactor(_mainMenu.Level.MainLayer, 1);

                GameCore.SpriteBatch.Begin(SpriteSortMode.Deferred,
                  BlendState.AlphaBlend, null, null, GameCore.RasterizerState,
                  GameCore.GetRenderEffect(_mainMenu.Level.MainLayer), GameCore.LevelMatrix);

                entry.MyObject.Draw(GameCore.SpriteBatch);

                GameCore.SpriteBatch.End();

                GameCore.EffectLight.SetLightMaps(true);
                GameCore.EffectLightBasic.SetLightMaps(true);
            }

            // The current user's row gets a green bar centred at x 960, stretched 7 times wide and
            // 0.6 times tall.
            if (entry.IsMyUser)
            {
                color = new Color(0, 255, 0, (int)(200 * _alphaFactor));
                t = Transformation.CreateByPosition(960, position.Y + 2);
                t.Scale = new Vector2(7f, 0.6f);
                _mainMenu.ProfileSelector.AtlasFrame.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, t, BlendModeEnum.Additive);

            }
        }

        /// <summary>
        /// Draws the title, then the table or a no-data message, then the buttons, inside both shop
        /// sprite batches. It reads EntryList.Count, so it must run only between Show and the
        /// Hidden state.
        /// </summary>
        public void Draw()
        {
            _shopMenu.SpriteBatchBegin(true);
            _shopMenu.SpriteBatchBegin(false);

            Color color = new Color(255, 255, 255, (int)(255 * _alphaFactor));

            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}", TextBundle.GetText("leaderboards_title")),
                    960, 40,
                    new Vector2(1f),
                    color, TextAlign.Center, 0, _fadeAll ? _alphaFactor : 1.0f);


            // When the user ranks below tenth, drawing stops after row 8 and the user's row takes
            // the tenth slot, giving nine top rows plus the user's own; otherwise every row in the
            // list is drawn.
            if (EntryList.Count > 0)
            {
                for (int rowNumber = 0; rowNumber < EntryList.Count; rowNumber++)
                {
                    DrawEntryLine(EntryList[rowNumber], rowNumber);
                    if (rowNumber == 8 && MyEntry.Rank > 10)
                    {
                        DrawEntryLine(MyEntry, 10);
                        break;
                    }
                }
            }
            else
            {
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, "\\0" + string.Format("{0}", TextBundle.GetText("leaderboards_no_data")),
                    960f, 490f, new Vector2(0.6f * Options.FontScale), color, TextAlign.Center, 0, _alphaFactor);

            }

            foreach (Button topbutton in _topButtonList)
            {
                topbutton.Draw();
            }

            _buttonExit.Draw();

            _shopMenu.SpriteBatchEnd(true);
            _shopMenu.SpriteBatchEnd(false);

        }
    }
}
