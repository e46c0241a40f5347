/*
 * Shows the hero profile panel in the shop menu: a face TV, an editable pilot name, read-only
 * difficulty and stage rows, a grid of 30 medals in rows of six, and a column of lifetime totals.
 * Each frame, Update syncs the child controls with the hero and game state and copies the name
 * text back to the hero. It then runs mouse hit tests for the face TV and the medals, and runs
 * ParseInput for keys only while no popup is open. HighlitedMedalIndex is the medal under the
 * cursor and SelectedMedalIndex is the chosen medal; each uses -1 for none, and selection is sent
 * to the info panel's preview. Show and Hide move TargetPosition between (0,0) and the (-400,0)
 * offset that Init starts from.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    public class PanelHeroStats : ShopMenuPanel
    {
        /// <summary>
        /// Highest medal index: the grid holds medals 0 to 29 in five rows of six, matching the
        /// loops of 30 in UpdateMedals and DrawMedals.
        /// </summary>
        public const int MAX_MEDAL_INDEX = 29;

        /// <summary>
        /// Medal under the cursor, or -1. Mouse hover and arrow keys set it, and
        /// CancelCursorSelection clears it.
        /// </summary>
        public int HighlitedMedalIndex;
        /// <summary>
        /// Medal chosen with Select, or -1. It is passed to PanelInfo.SetPreviewMedal and reset by
        /// Hide and CancelSelection.
        /// </summary>
        public int SelectedMedalIndex;
        private TextField _heroNameTextField;
        private SwitchButton _buttonDifficulty;
        private SwitchButton _buttonLastLevel;
        private SpriteAtlas _atlasMedal;
        private SpriteAtlas _atlasInsignia;
        public SpriteAtlas AtlasBadge;
        /// <summary>
        /// Set by SwapHeroFace(true). UpdateFaceTV then calls OnSwapHero on the first frame the
        /// noise is visible, so the face changes while noise covers it.
        /// </summary>
        private bool _swappingFace;
        private FaceTV _faceTV;

        public bool IsFaceTVSelected
        {
            get { return _faceTV.IsSelected;}
            set { _faceTV.IsSelected = value;}
        }

        public bool IsHeroNameEdited { get { return _heroNameTextField.IsEdited;} }

        /// <summary>
        /// Forwards to the face TV, so the panel holds no separate copy of the face number.
        /// </summary>
        private int _faceNumber
        {
            get { return _faceTV.FaceNumber;}
            set { _faceTV.FaceNumber = value;}
        }

        public PanelHeroStats(ShopMenu shopMenu) : base(shopMenu)
        {
            Init();
        }

        public override void Init()
        {
            base.Init();
            // Starts at the same off-screen offset that Hide returns to.
            Position = new Vector2(-400, 0);
            AtlasBadge = GameCore.GetSpriteAtlas("profile_badge");
            _atlasFrame = GameCore.GetSpriteAtlas("shop_panel_cargo");
            _atlasBackground = GameCore.GetSpriteAtlas("shop_panel_cargo_bgr");
            _atlasMedal = GameCore.GetSpriteAtlas("profile_medal");
            _atlasInsignia = GameCore.GetSpriteAtlas("profile_rank_insignia");
            // -1 marks that no medal is selected or highlighted.
            SelectedMedalIndex = -1;
            HighlitedMedalIndex = -1;
            _faceTV = new FaceTV(_shopMenu);
            // Children use the panel as parent transformation, so they follow it while it moves.
            _faceTV.ParentTransformation = this;
            _heroNameTextField = new TextField(_shopMenu);
            _heroNameTextField.ParentTransformation = this;
            _heroNameTextField.Position = new Vector2(154, 385);
            _buttonDifficulty = new SwitchButton(_shopMenu);
            _buttonDifficulty.Type = ControlsButtonTypeEnum.Big;
            _buttonDifficulty.TextAlign = TextAlign.Left;
            // Both switch buttons copy the name field's TextScale, so the field must be created
            // first.
            _buttonDifficulty.TextScale = _heroNameTextField.TextScale;
            // Both buttons only display values: they cannot be clicked or selected, and their
            // click handler is empty.
            _buttonDifficulty.IsClickable = false;
            _buttonDifficulty.IsSelectable = false;
            _buttonDifficulty.OnClick += OnDifficultyButtonClick;
            // X offset -WIDTH/2 + 2 puts the label at the button's left edge, and -48 puts it
            // above the button.
            _buttonDifficulty.LabelOffset = new Vector2(-_buttonDifficulty.WIDTH / 2 + 2, -48);
            _buttonDifficulty.ParentTransformation = this;
            // Rows are stacked 75 apart: the name field is at Y 385, difficulty at 460 and last
            // stage at 535.
            _buttonDifficulty.Position = new Vector2(154, _heroNameTextField.Position.Y + 75);
            _buttonLastLevel = new SwitchButton(_shopMenu);
            _buttonLastLevel.Type = ControlsButtonTypeEnum.Big;
            _buttonLastLevel.TextAlign = TextAlign.Left;
            _buttonLastLevel.TextScale = _heroNameTextField.TextScale;
            _buttonLastLevel.IsClickable = false;
            _buttonLastLevel.IsSelectable = false;
            _buttonLastLevel.OnClick += OnDifficultyButtonClick;
            _buttonLastLevel.LabelOffset = new Vector2(-_buttonLastLevel.WIDTH / 2 + 2, -48);
            _buttonLastLevel.ParentTransformation = this;
            _buttonLastLevel.Position = new Vector2(154, _buttonDifficulty.Position.Y + 75);
        }

        public void SetTexts()
        {
            // Called from Show, so the labels are fetched again each time the panel opens.
            _buttonDifficulty.Label = string.Format("{0}", TextBundle.GetDifficultyLabel(GameJnG.GameMode));
            _buttonLastLevel.Label = string.Format("{0}", TextBundle.GetText("hero_stat_stage"));
        }

        /// <summary>
        /// Ends a face swap: hides the noise, loads the hero's current face number and clears the
        /// pending-swap flag.
        /// </summary>
        public void OnSwapHero()
        {
            _faceTV.HideNoise();
            _faceNumber = _shopMenu.MyHero.FaceNumber;
            _swappingFace = false;
        }

        private void OnDifficultyButtonClick(SwitchButton button)
        {
        }

        /// <summary>
        /// Starts the TV noise. With bAutoSwap true, UpdateFaceTV loads the new face once the noise
        /// shows; with false, the face number is not changed here.
        /// </summary>
        public void SwapHeroFace(bool bAutoSwap)
        {
            _faceTV.ShowNoise();
            _swappingFace = bAutoSwap;
        }

        /// <summary>
        /// Clears any name-field selection and reloads the face. It also recalculates TotalStats,
        /// which DrawStats and DrawMedals read.
        /// </summary>
        public override void Show(float showDelay)
        {
            base.Show(showDelay);
            TargetPosition = new Vector2(0, 0);
            _heroNameTextField.Unselect();
            _faceNumber = _shopMenu.MyHero.FaceNumber;
            SetTexts();
            TotalStats.Recalculate();
        }

        public override void Hide()
        {
            base.Hide();
            TargetPosition = new Vector2(-400, 0);
            // SelectMedal(-1) also clears the info panel's medal preview.
            SelectMedal(-1);
        }

        /// <summary>
        /// True while the cursor is on any element of this panel, including while the name is being
        /// typed.
        /// </summary>
        public bool IsAnyItemHighlited
        {
            get {return HighlitedMedalIndex >= 0 || IsFaceTVSelected || _heroNameTextField.IsSelected || _heroNameTextField.IsEdited;}
        }

        /// <summary>
        /// Lets grid navigation resume from SelectedMedalIndex when nothing is highlighted. It
        /// requires a valid selected medal and that nothing else holds the cursor: the face TV, the
        /// name field, a ship parameter slider, a ship slot, a top button, a visible face selector
        /// or the test-range button.
        /// </summary>
        private bool IsMedalSelectedAndReady
        {
            get {return !IsFaceTVSelected && !_heroNameTextField.IsSelected && !_heroNameTextField.IsEdited && SelectedMedalIndex >= 0 && SelectedMedalIndex <= MAX_MEDAL_INDEX && _shopMenu.PanelShipParams.CursorSliderIndex < 0 && _shopMenu.BigShipSlotSet.CursorSlot == null && _shopMenu.PanelTopButtons.SelectedButtonIndex < 0 && _shopMenu.PanelFaceSelector.State == ShopMenuState.Hidden &&  !_shopMenu.ButtonTestRange.IsSelected;}
        }

        private void ParseInput()
        {
            // From any element of this panel, move-right-with-control jumps straight to the ship's
            // front gun slot.
            if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRightWithControl) && IsAnyItemHighlited)
            {
                _shopMenu.CancelCursorSelection();
                _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.front_gun);
            }
            else if (IsFaceTVSelected && _shopMenu.KeyPressed(ShopMenuKeys.Select))
            {
                // Select on the face TV toggles the face selector. It hides the selector if it is
                // visible or showing; otherwise it opens it from (465,210) to (960,210) with the
                // cursor on the hero's current face.
                if (_shopMenu.PanelFaceSelector.State == ShopMenuState.Visible || _shopMenu.PanelFaceSelector.State == ShopMenuState.Showing)
                {
                    _shopMenu.PanelFaceSelector.Hide();
                }
                else
                {
                    _shopMenu.PanelFaceSelector.StartPos = new Vector2(465, 210);
                    _shopMenu.PanelFaceSelector.EndPos = new Vector2(960, 210);
                    _shopMenu.PanelFaceSelector.Show(_shopMenu.MyHero.FaceNumber);
                    _shopMenu.PanelFaceSelector.CursorFaceIndex = _shopMenu.MyHero.FaceNumber;
                }
            }
            // While the name is being edited, the arrow-key and cancel handling below is skipped.
            if (_heroNameTextField.IsEdited) return;
            // Arrow keys act only when the panel has focus or still holds a selected medal, and no
            // top button is selected.
            if (HasFocus || SelectedMedalIndex >= 0)
            {
                if (_shopMenu.PanelTopButtons.SelectedButtonIndex < 0)
                {
                    if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight))
                    {
                        // Moving right from the face TV or the name field goes to the first top
                        // button.
                        if (IsFaceTVSelected || _heroNameTextField.IsSelected)
                        {
                            CancelCursorSelection();
                            _shopMenu.SelectTopButton(0);
                        }
                        else if (HighlitedMedalIndex >= 0 && (HighlitedMedalIndex - 5) % 6 == 0)
                        {
                            // (i - 5) % 6 == 0 holds for 5, 11, 17, 23 and 29, the rightmost
                            // column. Moving right from there leaves the grid for the rear gun
                            // slot; for example, (11 - 5) % 6 = 0.
                            HighliteMedal(-1);
                            _shopMenu.BigShipSlotSet.SetCursorSlotByType(HeroSlotEnum.rear_gun);
                        }
                        else if (HighlitedMedalIndex >= 0 && HighlitedMedalIndex < MAX_MEDAL_INDEX)
                        {
                            // The rightmost column was handled above, so +1 stays in the same row.
                            HighliteMedal(HighlitedMedalIndex + 1);
                        }
                        else if (HighlitedMedalIndex == -1 && SelectedMedalIndex >= 0 && SelectedMedalIndex < 28 && IsMedalSelectedAndReady)
                        {
                            // With nothing highlighted, the cursor restarts one step right of the
                            // selected medal, which must be below 28.
                            HighliteMedal(SelectedMedalIndex + 1);
                        }
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
                    {
                        // Left moves only when the medal is not in the leftmost column (index % 6
                        // == 0) and is above 0; the index > 0 test also rules out -1.
                        if (HighlitedMedalIndex % 6 != 0 && HighlitedMedalIndex > 0)
                        {
                            HighliteMedal(HighlitedMedalIndex - 1);
                        }
                        else if (HighlitedMedalIndex == -1 && SelectedMedalIndex > 1 && IsMedalSelectedAndReady)
                        {
                            // Restarts one step left of the selected medal, which must be above 1.
                            HighliteMedal(SelectedMedalIndex - 1);
                        }
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp))
                    {
                        if (_heroNameTextField.IsSelected)
                        {
                            // Up from the name field goes to the face TV.
                            CancelCursorSelection();
                            SelectFaceTV();
                        }
                        else if (HighlitedMedalIndex >= 0 && HighlitedMedalIndex < 6)
                        {
                            // Up from the top row goes to the name field, except on the Mia
                            // screen, where Update turns off the field's input.
                            if (_shopMenu.CurrentScreen != ShopScreenEnum.Mia)
                            {
                                CancelCursorSelection();
                                _heroNameTextField.Select();
                            }
                        }
                        else if (HighlitedMedalIndex >= 6)
                        {
                            // One row up is -6; for example, 14 goes to 8.
                            HighliteMedal(HighlitedMedalIndex - 6);
                        }
                        else if (SelectedMedalIndex >= 6 && IsMedalSelectedAndReady)
                        {
                            HighliteMedal(SelectedMedalIndex - 6);
                        }
                    }
                    else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
                    {
                        // Down runs face TV, then name field, then medal 0, then row by row.
                        if (IsFaceTVSelected)
                        {
                            CancelCursorSelection();
                            _heroNameTextField.Select();
                        }
                        else if (_heroNameTextField.IsSelected)
                        {
                            CancelCursorSelection();
                            HighliteMedal(0);
                        }
                        else if (HighlitedMedalIndex >= 0 && HighlitedMedalIndex <= 23)
                        {
                            // +6 is allowed only up to 23, so 23 goes to 29. The bottom row, 24 to
                            // 29, does not move down.
                            HighliteMedal(HighlitedMedalIndex + 6);
                        }
                        else if (HighlitedMedalIndex < 0 && SelectedMedalIndex <= 23 && IsMedalSelectedAndReady)
                        {
                            // With nothing highlighted, the cursor restarts one row below the
                            // selected medal; SelectedMedalIndex must be at most 23.
                            HighliteMedal(SelectedMedalIndex + 6);
                        }
                    }
                }
            }
            // Cancel keys are handled here only when no ship parameter slider has the cursor or is
            // active.
            if (_shopMenu.PanelShipParams.CursorSliderIndex < 0 && _shopMenu.PanelShipParams.ActivatedSliderIndex < 0)
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.CancelSelection) || _shopMenu.KeyPressed(ShopMenuKeys.CancelAll, false))
                {
                    // The hide sound plays only when a medal was selected.
                    if (SelectedMedalIndex >= 0)
                    {
                        GameCore.PlaySound("menu_item_tv_hide");
                    }
                    _shopMenu.CancelSelection();
                }
            }
        }

        /// <summary>
        /// The TV position is recalculated every frame from the panel's current Position (+158,
        /// +225), so it follows the panel's movement.
        /// </summary>
        private void UpdateFaceTV(float elapsedTime)
        {
            _faceTV.ResetPrecalculations();
            _faceTV.Position = new Vector2(Position.X + 158, Position.Y + 225);
            _faceTV.GameMode = GameJnG.GameMode;
            // Mouse hover is tested only with the mouse controller, when no popup is open and not
            // on the Mia screen.
            if (!_shopMenu.IsAnyPopupMenuVisible && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse && _shopMenu.CurrentScreen != ShopScreenEnum.Mia)
            {
                // The hit box is 130 by 180, centred on the TV's world position.
                if (_shopMenu.Cursor.IsInRect(_faceTV.WorldPosition.X - 65, _faceTV.WorldPosition.Y - 90, 130, 180))
                {
                    SelectFaceTV();
                }
                else
                {
                    // Leaving the box clears the TV selection directly, with no sound and no
                    // change of focus.
                    IsFaceTVSelected = false;
                }
            }
            _faceTV.Update(elapsedTime);
            // Checked after _faceTV.Update, so an automatic swap finishes on the first frame the
            // noise is visible.
            if (_swappingFace && _faceTV.IsNoiseVisible)
            {
                OnSwapHero();
            }
        }

        private void UpdateMedals(float elapsedTime)
        {
            // Hover highlights the first medal whose 40 by 20 box, centred on its position,
            // contains the cursor. A miss clears the highlight without sound, and only in mouse
            // mode.
            bool bCursorWasInRect = false;
            if (!_shopMenu.IsAnyPopupMenuVisible && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
            {
                for (int i = 0; i < 30; ++i)
                {
                    Vector2 pos = GetMedalPosition(i);
                    if (_shopMenu.Cursor.IsInRect(pos.X - 20, pos.Y - 10, 40, 20))
                    {
                        HighliteMedal(i);
                        bCursorWasInRect = true;
                        break;
                    }
                }
                if (!bCursorWasInRect)
                {
                    HighlitedMedalIndex = -1;
                }
            }
            // Select turns the current highlight into the selection, whether the highlight came
            // from the mouse or the keys.
            if (HighlitedMedalIndex >= 0 && _shopMenu.KeyPressed(ShopMenuKeys.Select))
            {
                SelectMedal(HighlitedMedalIndex);
            }
        }

        /// <summary>
        /// The sound plays only when the TV changes from unselected to selected; focus moves to
        /// this panel in every case.
        /// </summary>
        public void SelectFaceTV(bool bPlaySound = true)
        {
            if (!IsFaceTVSelected)
            {
                IsFaceTVSelected = true;
                if (bPlaySound)
                {
                    GameCore.PlaySound("menu_button_select");
                }
            }
            _shopMenu.ChangeFocus(this);
        }

        /// <summary>
        /// A non-negative index clears the shop's selected item and takes focus; -1 only clears the
        /// medal and its preview.
        /// </summary>
        public void SelectMedal(int index)
        {
            if (index >= 0)
            {
                _shopMenu.SetSelectedItem(null);
                _shopMenu.ChangeFocus(this);
            }
            SelectedMedalIndex = index;
            _shopMenu.PanelInfo.SetPreviewMedal(index);
        }

        /// <summary>
        /// The sound plays only when the highlight moves to a different medal. Focus is taken for
        /// any non-negative index, even an unchanged one, and -1 does not give focus back.
        /// </summary>
        public void HighliteMedal(int index)
        {
            if (HighlitedMedalIndex != index)
            {
                HighlitedMedalIndex = index;
                if (index >= 0)
                {
                    GameCore.PlaySound("menu_item_select");
                }
            }
            if (index >= 0)
            {
                _shopMenu.ChangeFocus(this);
            }
        }

        /// <summary>
        /// Row is index / 6 and column is the remainder; columns are 40 apart and rows 19 apart,
        /// below the last-stage button. For example, 14 gives row 2, column 2, so X = Position.X +
        /// 132 and Y = button Y + 82.
        /// </summary>
        private Vector2 GetMedalPosition(int index)
        {
            int y = index / 6;
            int x = index - y * 6;
            return new Vector2(Position.X + 52 + x * 40, _buttonLastLevel.WorldPosition.Y + 44 + y * 19);
        }

        /// <summary>
        /// Update order: face TV, name field, buttons, copying the name back to the hero, medals,
        /// input, then cursor type.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            if (State == ShopMenuState.Hidden) return;
            base.Update(elapsedTime);
            UpdateFaceTV(elapsedTime);
            _heroNameTextField.IsInputEnabled = !(_shopMenu.CurrentScreen == ShopScreenEnum.Mia);
            // The hero's name is written into the field before its Update, and the field's text is
            // copied back afterwards, so edits made during Update reach the hero.
            _heroNameTextField.Text = _shopMenu.MyHero.PlayerName;
            _heroNameTextField.Update(elapsedTime);
            // The label is the rank text found under the key hero_rank_<rank>.
            _heroNameTextField.Label = TextBundle.GetText(string.Format("hero_rank_{0}", _shopMenu.MyHero.GetRank()));
            _buttonDifficulty.Update(elapsedTime);
            _buttonDifficulty.Text = string.Format("\\1{0} - {1}", GameJnG.Difficulty, TextBundle.GetDifficultyName(GameJnG.Difficulty));
            _buttonLastLevel.Update(elapsedTime);
            // The stage name comes from the first level of the current stage, using TextId when
            // set and Id otherwise. A fixed placeholder is used when no stage data exists.
            StageData stageData = GameJnG.Campaign.GetStageData(GameJnG.StageNumber);
            String lastLevelName;
            if (stageData != null)
            {
                lastLevelName = TextBundle.GetText(string.Format("level_name_{0}",stageData.LevelDataList[0].TextId != null ? stageData.LevelDataList[0].TextId : stageData.LevelDataList[0].Id));
            }
            else
            {
                lastLevelName = "XYZ";
            }
            _buttonLastLevel.Text = string.Format("\\1{0} - {1}", GameJnG.StageNumber, lastLevelName);
            _shopMenu.MyHero.PlayerName = _heroNameTextField.Text;
            UpdateMedals(elapsedTime);
            if (!_shopMenu.IsAnyPopupMenuVisible)
            {
                ParseInput();
            }
            // Shows the select cursor while the TV or a medal is under the cursor; otherwise
            // CursorType is left as it is here.
            if (IsFaceTVSelected || HighlitedMedalIndex >= 0)
            {
                _shopMenu.CursorType = CursorTypeEnum.Select;
            }
        }

        /// <summary>
        /// Clears only the cursor state. SelectedMedalIndex stays, so ParseInput can resume from
        /// it.
        /// </summary>
        public override void CancelCursorSelection()
        {
            base.CancelCursorSelection();
            IsFaceTVSelected = false;
            _heroNameTextField.Unselect();
            HighlitedMedalIndex = -1;
        }

        public void CancelSelection()
        {
            SelectMedal(-1);
        }

        /// <summary>
        /// Draws frame i for an earned medal (MedalArray[i] &gt; 0) and frame i + 30 for one not
        /// earned; a null array draws all 30 as not earned. The selected and highlighted overlays,
        /// frames 6 and 9, are drawn additively and can both appear on one medal.
        /// </summary>
        private void DrawMedals()
        {
            Transformation t = new Transformation();
            for (int i = 0; i < 30; ++i)
            {
                t.Position = GetMedalPosition(i);
                _atlasMedal.DrawFrame(_shopMenu.SpriteBatchLight, TotalStats.MedalArray != null && TotalStats.MedalArray[i] > 0 ? i : i + 30, Color.White, t, BlendModeEnum.Default);
                if (i == SelectedMedalIndex)
                {
                    _shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchLight, 6, Color.White, t, BlendModeEnum.Additive);
                }
                if (i == HighlitedMedalIndex)
                {
                    _shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchLight, 9, Color.White, t, BlendModeEnum.Additive);
                }
            }
        }

        private void DrawWheels()
        {
            // The wheel is drawn at offset (332, 333) from the panel.
            Transformation t = new Transformation(this);
            t.Position.X += 332;
            t.Position.Y += 333;
            _shopMenu.AtlasWheel.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, t, BlendModeEnum.Normal);
        }

        private void DrawStats()
        {
            // Each row has a label at X + 35, 130 wide, and a value at X + 175, 180 wide. Rows
            // start at Y + 672 and are 30 apart.
            Vector2 v = new Vector2(Position.X + 35, Position.Y + 672);
            string text;
            float x0 = v.X + 140;
            text = TextBundle.GetText("hero_stat_score") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            // Values above 999999 use FormatBigNumber; smaller ones use FormatMoney.
            if (TotalStats.Score > 999999)
            {
                text = Utils.FormatBigNumber(TotalStats.Score);
            }
            else
            {
                text = Utils.FormatMoney(TotalStats.Score);
            }
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_play_time") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            // PlayTime is treated as seconds; for example, 3725 shows as 01:02:05. The hh
            // specifier shows only the hours part of the TimeSpan, without whole days.
            text = TimeSpan.FromSeconds(GameJnG.PlayTime).ToString(@"hh\:mm\:ss");
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_death_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            text = Utils.FormatMoney(_shopMenu.MyHero.StatDeathCount);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_levels_finished") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            text = Utils.FormatMoney(TotalStats.LevelWinCount);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_enemy_kill_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            // Enemy kills are the sum of ground and air kills.
            text = Utils.FormatMoney(TotalStats.KillCountGroundEnemy + TotalStats.KillCountAirEnemy);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_boss_kill_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            text = Utils.FormatMoney(TotalStats.KillCountBoss);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_man_kill_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            text = Utils.FormatMoney(TotalStats.KillCountMan);
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_dmg_causing") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            if (TotalStats.DamageCaused > 999999)
            {
                text = Utils.FormatBigNumber(TotalStats.DamageCaused);
            }
            else
            {
                // The cast to long drops any fractional damage before formatting.
                text = Utils.FormatMoney((long)TotalStats.DamageCaused);
            }
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_dmg_absorbed") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            if (TotalStats.HeroDamageAbsorbed > 999999)
            {
                text = Utils.FormatBigNumber(TotalStats.HeroDamageAbsorbed);
            }
            else
            {
                text = Utils.FormatMoney((long)TotalStats.HeroDamageAbsorbed);
            }
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_fired_shots") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            if (TotalStats.FiredShots > 999999)
            {
                text = Utils.FormatBigNumber(TotalStats.FiredShots);
            }
            else
            {
                text = Utils.FormatMoney(TotalStats.FiredShots);
            }
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_bonus_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            text = string.Format("{0}", Utils.FormatMoney(TotalStats.BonusTakenCount));
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_find_secret_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            // Shown as found / maximum.
            text = string.Format("{0} / {1}", Utils.FormatMoney(TotalStats.FindSecretCount), Utils.FormatMoney(TotalStats.MaxFindSecretCount));
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
            text = TextBundle.GetText("hero_stat_find_hitchhiker_count") + ":";
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, v.X, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_LABEL, TextAlign.Left, 130);
            text = string.Format("{0} / {1}", Utils.FormatMoney(TotalStats.FindHitchhikerCount), Utils.FormatMoney(TotalStats.MaxFindHitchhikerCount));
            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, text, x0, v.Y, ShopMenu.FONT_SCALE_LABEL, ShopMenu.FONT_COLOR_PARAM_VALUE, TextAlign.Left, 180);
            v.Y += 30;
        }

        public void DrawRankInsignia()
        {
            // The rank frame is drawn twice beside the TV, at 112 left and 106 right of its
            // position, 10 down.
            Transformation t = Transformation.CreateByPosition(_faceTV.Position);
            t.Position.X -= 112;
            t.Position.Y += 10;
            int rank = _shopMenu.MyHero.GetRank();
            _atlasInsignia.DrawFrame(_shopMenu.SpriteBatchLight, rank, Color.White, t, BlendModeEnum.Default);
            t.Position.X += 218;
            _atlasInsignia.DrawFrame(_shopMenu.SpriteBatchLight, rank, Color.White, t, BlendModeEnum.Default);
        }

        public override void Draw()
        {
            // The sprite batch is ended before _faceTV.Draw and begun again after it, so the TV
            // does its own drawing between two batches.
            if (State == ShopMenuState.Hidden) return;
            _shopMenu.SpriteBatchBegin();
            _atlasBackground.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, this, BlendModeEnum.Default);
            _heroNameTextField.Draw();
            _buttonDifficulty.Draw();
            _buttonLastLevel.Draw();
            DrawMedals();
            DrawStats();
            DrawWheels();
            _spriteRenderer.SetAtlas(_atlasFrame);
            // The pass with i == 4 uses frame 5, so the frame atlas draws frames 0, 1, 2, 3 and 5.
            for (int i = 0; i <= 4; ++i)
            {
                if (i == 4) _spriteRenderer.Frame = 5;
                else _spriteRenderer.Frame = i;
                _spriteRenderer.Draw(this, _shopMenu.SpriteBatchLight, BlendModeEnum.Normal);
            }
            _shopMenu.SpriteBatchEnd();
            _faceTV.Draw();
            _shopMenu.SpriteBatchBegin();
            DrawRankInsignia();
            // When the Mia flag is set, its text is drawn in red, right-aligned at X + 270.
            if (GameJnG.Mia)
            {
                GameCore.FontNoBorder.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("hero_profile_mia"), Position.X + 270, Position.Y + 352 - 8.5f * Options.FontScale, ShopMenu.FONT_SCALE_LABEL, new Color(255, 0, 0, 255), TextAlign.Right, 130);
            }
            Transformation t = new Transformation(this);
            // The pilot label plate sits at (158, 111) from the panel, and its text is centred on
            // the plate.
            t.Position += new Vector2(158, 111);
            _shopMenu.AtlasPanelLabel.DrawFrame(_shopMenu.SpriteBatchLight, 0, Color.White, t, BlendModeEnum.Default);
            GameCore.FontNoBorder.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("shop_panel_label_pilot"), t.Position.X, t.Position.Y - 8.5f * Options.FontScale, ShopMenu.FONT_SCALE_LABEL_SMALL, new Color(45, 30, 20, 240), TextAlign.Center, 130);
            _shopMenu.SpriteBatchEnd();
        }
    }
}
