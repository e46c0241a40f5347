/*
 * Runs the pause menu shown inside a level. It has two pages: a vertical list of four big buttons
 * (resume, restart, options, end mission), and a page asking whether to really end the mission.
 * The _drawYesNo flag picks the page, and Update, input parsing and Draw all branch on it, so only
 * one set of buttons reacts and is drawn per frame. Init builds every button as a child of the
 * dialog before Show runs; Show refreshes captions, resets input and chooses the starting
 * selection. Click handlers either close the popup and resume sound, hand off to the loading
 * screen or the options popup, or flip between the two pages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    /// <summary>
    /// Shown during the actual game; allows ending, restarting or resuming the level.
    /// </summary>
    public class PopupMenuInLevel : PopupDialog
    {
        /// <summary>
        /// The four main-page buttons, positioned by Init relative to the dialog and stepped 65
        /// units apart vertically.
        /// </summary>
        public Button ButtonResume;
        public Button ButtonRestart;
        public Button ButtonOptions;
        public Button ButtonEndMission;

        /// <summary>
        /// Confirmation page buttons and question text; they are only updated and drawn while
        /// _drawYesNo is true.
        /// </summary>
        Button _buttonYes;
        Button _buttonNo;
        string _yesNoQuestionText;        
        /// <summary>
        /// Picks the page: set by End Mission, cleared by No and by every Show.
        /// </summary>
        bool _drawYesNo;

        /// <summary>
        /// Init runs straight away, so all buttons exist before the first Show, Update or Draw.
        /// </summary>
        public PopupMenuInLevel(ShopMenu shopMenu) : base(shopMenu)
        {            
            Init();
        }

        public override void Init()
        {
            base.Init();

            // The background uses the same atlas as the yes/no dialog, assigned after base.Init.
            _atlasBgr = _shopMenu.AtlasYesNoDialog;

            ButtonResume = new Button(_shopMenu, ShopButtonType.Big);
            // Positions are relative to the dialog because ParentTransformation is this. Each
            // button sits 65 below the one before, so Resume is at Y -90, Restart at -25, Options
            // at 40 and End Mission at 105.
            ButtonResume.Position = new Vector2(0, -90);
            ButtonResume.ParentTransformation = this;
            ButtonResume.OnClick += OnClickButtonResume;

            ButtonRestart = new Button(_shopMenu, ShopButtonType.Big);
            ButtonRestart.Position = new Vector2(0, ButtonResume.Position.Y + 65);
            ButtonRestart.ParentTransformation = this;
            ButtonRestart.OnClick += OnClickButtonRestart;

            ButtonOptions = new Button(_shopMenu, ShopButtonType.Big);
            ButtonOptions.Position = new Vector2(0, ButtonRestart.Position.Y + 65);
            ButtonOptions.ParentTransformation = this;
            ButtonOptions.OnClick += OnClickButtonOptions;

            ButtonEndMission = new Button(_shopMenu, ShopButtonType.Big);
            ButtonEndMission.Position = new Vector2(0, ButtonOptions.Position.Y + 65);
            ButtonEndMission.ParentTransformation = this;
            ButtonEndMission.OnClick += OnClickButtonEndMission;

            _buttonYes = new Button(_shopMenu, ShopButtonType.Normal);
            // Yes and No sit side by side at Y 110, half a button width left and right of centre;
            // a width of 200 puts them at X -100 and 100.
            _buttonYes.Position = new Vector2(-_buttonYes.Width / 2, 110);
            _buttonYes.ParentTransformation = this;
            _buttonYes.OnClick += OnClickButtonYes;

            _buttonNo = new Button(_shopMenu, ShopButtonType.Normal);            
            _buttonNo.Position = new Vector2(_buttonNo.Width / 2, 110);
            _buttonNo.ParentTransformation = this;
            _buttonNo.OnClick += OnClickButtonNo;

            // Captions are set here once and again on every Show.
            SetTexts();
        }

        /// <summary>
        /// Looks up every caption and the confirmation question in TextBundle afresh, so each Show
        /// picks up whatever text TextBundle currently returns.
        /// </summary>
        public void SetTexts()
        {
            _yesNoQuestionText = TextBundle.GetText("yes_no_end_mision");

            ButtonResume.Caption = TextBundle.GetText("game_menu_resume_level");
            ButtonRestart.Caption = TextBundle.GetText("game_menu_restart_level");
            ButtonOptions.Caption = TextBundle.GetText("game_menu_options");
            ButtonEndMission.Caption = TextBundle.GetText("game_menu_end_mission");

            _buttonYes.Caption = TextBundle.GetText("game_menu_button_yes");
            _buttonNo.Caption = TextBundle.GetText("game_menu_button_no");
        }

        void OnClickButtonResume(Button button)
        {
            // Closes the popup. Sound effects and music are resumed only when the game is not
            // paused, while the hide sound plays either way.
            Hide();
            // hack
            if (!GameCore.IsPaused)
            {
                GameCore.SoundSystem.ResumeAllSounds();
                GameCore.SoundSystem.ResumeMusic();
            }
            GameCore.PlaySound("menu_yesno_hide", 100f, 0f, false);
        }

        void OnClickButtonRestart(Button button)
        {
            // Hides through SetState rather than Hide, then restarts by passing the running
            // level's GameLevel.LevelData to the loading screen.
            SetState(ShopMenuState.Hidden);
            // hack
            if (!GameCore.IsPaused)
            {
                GameCore.SoundSystem.ResumeAllSounds();
                GameCore.SoundSystem.ResumeMusic();
            }

            GameCore.PlaySound("menu_yesno_hide", 100f, 0f, false);

            GameJnG.LoadingScreen.Show(GameCore.GameLevel.LevelData, false);
        }

        void OnClickButtonOptions(Button button)
        {
            // Hide is called and State is also set to Hidden directly before the options popup is
            // shown and forced to Visible. Options stays selected, so the next Show keeps that
            // selection instead of resetting to Resume.
            Hide();
            State = ShopMenuState.Hidden;

            GameJnG.PopupMenuOptions.Show();
            GameJnG.PopupMenuOptions.SetState(ShopMenuState.Visible);
        }

        void OnClickButtonEndMission(Button button)
        {
            // Switches to the confirmation page. With a keyboard neither answer starts selected;
            // with any other controller Yes does. Any pending level finish, the completed and
            // failed screens and the drunken effect are turned off before the question appears.
            ButtonEndMission.Unselect();

            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Keyboard)
            {
                _buttonYes.SetUnselected();
            }
            else
            {
                _buttonYes.SetSelected();
            }
            _buttonNo.SetUnselected();

            GameCore.PlaySound("menu_yesno_show", 100f, 0f, false);

            GameJnG.CancelFinishLevel();
            GameJnG.MissionCompletedScreen.SetHidden();
            GameJnG.MissionFailedScreen.SetHidden();
            GameJnG.IsDrunkenEffectEnabled = false;

            _drawYesNo = true;
        }

        void OnClickButtonYes(Button button)
        {
            // Confirmed, so the level is left. On a first try of the level the loading screen goes
            // to the main menu; otherwise LoadingScreen.Show gets null level data and true.
            SetState(ShopMenuState.Hidden);
            // go to main menu
            if (GameJnG.IsFirstLevelTry)
            {
                GameJnG.LoadingScreen.ShowToMainMenu();
            }
            else
            {
                GameJnG.LoadingScreen.Show(null, true);
            }
        }

        void OnClickButtonNo(Button button)
        {
            // Returns to the main page. End Mission gets the selection back unless the keyboard is
            // in use, mirroring how Yes was preselected.
            _drawYesNo = false;

            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Keyboard)
            {
                ButtonEndMission.SetUnselected();
            }
            else
            {
                ButtonEndMission.SetSelected();
            }
            GameCore.PlaySound("menu_yesno_hide", 100f, 0f, false);
        }

        void ParseInput()
        {
            // No input is read while the console is open.
            if (GameCore.Console.IsActive)
            {
                return;
            }

            // Tab without Control, the CancelAll key or a right click all act as Resume; null is
            // passed because the handler never reads its button.
            if ((!GameInput.ControlDown && GameInput.SystemKeyPressed(Keys.Tab)) || _shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true) ||
                GameInput.MousePressed(GameInput.MouseButton.Right))
            {
                OnClickButtonResume(null);
                return;
            }

            // MoveUp walks the list upward and wraps, so Resume goes to End Mission; with nothing
            // selected it starts at End Mission. Every branch returns, so one press moves the
            // selection exactly once even though the checks are not in list order.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp, false))
            {
                if (ButtonEndMission.IsSelected)
                {
                    ButtonEndMission.Unselect();
                    ButtonOptions.Select(true);
                    return;
                }

                if (ButtonRestart.IsSelected)
                {
                    ButtonRestart.Unselect();
                    ButtonResume.Select(true);
                    return;
                }

                if (ButtonOptions.IsSelected)
                {
                    ButtonOptions.Unselect();
                    ButtonRestart.Select(true);
                    return;
                }

                if (ButtonResume.IsSelected)
                {
                    ButtonResume.Unselect();
                    ButtonEndMission.Select(true);
                    return;
                }

                ButtonEndMission.Select(true);
                return;
            }

            // MoveDown walks Resume, Restart, Options, End Mission and wraps back to Resume; with
            // nothing selected it starts at Resume.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown, false))
            {
                if (ButtonResume.IsSelected)
                {
                    ButtonResume.Unselect();
                    ButtonRestart.Select(true);
                    return;
                }

                if (ButtonRestart.IsSelected)
                {
                    ButtonRestart.Unselect();
                    ButtonOptions.Select(true);
                    return;
                }

                if (ButtonOptions.IsSelected)
                {
                    ButtonOptions.Unselect();
                    ButtonEndMission.Select(true);
                    return;
                }

                if (ButtonEndMission.IsSelected)
                {
                    ButtonEndMission.Unselect();
                    ButtonResume.Select(true);
                    return;
                }

                ButtonResume.Select(true);
            }
        }

        /// <summary>
        /// Input for the confirmation page, with the same console guard and cancel keys as
        /// ParseInput.
        /// </summary>
        void ParseInputYesNo()
        {
            if (GameCore.Console.IsActive)
            {
                return;
            }

            if ((!GameInput.ControlDown && GameInput.SystemKeyPressed(Keys.Tab)) || _shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true) ||
                GameInput.MousePressed(GameInput.MouseButton.Right))
            {
                // Cancel clicks No, which returns to the main page rather than closing the menu.
                _buttonNo.Click();
                return;
            }

            // With only two buttons, Left and Right both swap the selection. They differ only when
            // neither is selected: Left then picks No and Right picks Yes.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft, false))
            {
                if (_buttonNo.IsSelected)
                {
                    _buttonNo.Unselect();
                    _buttonYes.Select(true);
                    return;
                }

                if (_buttonYes.IsSelected)
                {
                    _buttonYes.Unselect();
                    _buttonNo.Select(true);
                    return;
                }

                _buttonNo.Select(true);
                return;
            }

            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight, false))
            {
                if (_buttonNo.IsSelected)
                {
                    _buttonNo.Unselect();
                    _buttonYes.Select(true);
                    return;
                }

                if (_buttonYes.IsSelected)
                {
                    _buttonYes.Unselect();
                    _buttonNo.Select(true);
                    return;
                }

                _buttonYes.Select(true);
            }
        }

        bool IsAnyButtonSelected
        {
            get
            {
                return ButtonResume.IsSelected || ButtonRestart.IsSelected || ButtonOptions.IsSelected || ButtonEndMission.IsSelected;
            }
        }

        /// <summary>
        /// Refreshes captions, resyncs the cursor and clears pending shop key input, then centres
        /// the dialog at (960, 540).
        /// </summary>
        public override void Show()
        {
            base.Show();
            SetTexts();

            _shopMenu.Cursor.UpdatePosition();
            _shopMenu.Cursor.IsPositionChanged = false;
            _shopMenu.ShopInput.CancelKeyPressed();

            Position.X = 960f;
            Position.Y = 540f;

            // Selection resets to Resume unless Options is still selected, which is the case after
            // the Options button was used to leave this menu.
            if (!ButtonOptions.IsSelected)
            {
                ButtonResume.SetSelected();
                ButtonRestart.SetUnselected();
                ButtonOptions.SetUnselected();
                ButtonEndMission.SetUnselected();
            }
            // Every Show starts on the main page, even if the menu was left with the question
            // open.
            _drawYesNo = false;

            
        }

        public override void Hide()
        {
            base.Hide();
        }

        void UpdateYesNo(float elapsedTime)
        {
            ParseInputYesNo();
            
            _buttonYes.Update(elapsedTime);
            _buttonNo.Update(elapsedTime);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            // Only one page is processed per frame; returning early keeps the main buttons from
            // reacting while the question is shown.
            if (_drawYesNo)
            {
                UpdateYesNo(elapsedTime);
                return;
            }

            ParseInput();
           
            ButtonResume.Update(elapsedTime);
            ButtonRestart.Update(elapsedTime);
            ButtonOptions.Update(elapsedTime);
            ButtonEndMission.Update(elapsedTime);
        }

        void DrawYesNo()
        {
            // The question is drawn 90 units above the dialog centre, with its alpha taken from
            // the dialog's Color.A so it fades with the dialog.
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, _yesNoQuestionText, WorldPosition.X, WorldPosition.Y - 90,
                    new Vector2(0.8f), new Color(ShopMenu.FONT_COLOR_YES_NO_QUESTION, Color.A), TextAlign.Center, 
                    500, 1f, 40f, BlendModeEnum.Normal);

            _buttonYes.Draw(null);
            _buttonNo.Draw(null);
        }

        public override void Draw()
        {
            // Everything is drawn inside one batch begun and ended here; afterwards
            // SetLightMaps(false) is called on both light effects.
            _shopMenu.SpriteBatchBegin(true);

            base.Draw();

            if (_drawYesNo)
            {
                DrawYesNo();
            }
            else
            {
                ButtonResume.Draw(null);
                ButtonRestart.Draw(null);
                ButtonOptions.Draw(null);
                ButtonEndMission.Draw(null);
            }
            _shopMenu.SpriteBatchEnd(true);

            GameCore.EffectLightBasic.SetLightMaps(false);
            GameCore.EffectLight.SetLightMaps(false);
        }
    }
}
