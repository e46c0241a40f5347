/*
 * Shows the main menu's profile picker: five save slots side by side, each backed by a
 * SaveGameInfo whose animated slot object carries the heroes' small ships and faces, plus a Back
 * button and a yes/no dialog for deleting a profile. Show loads the save list and spawns the slot
 * objects. Update reads input, runs a wait, fade-in and fade-out state machine, and positions and
 * animates the slots. Draw renders the objects, stats text and highlight frames. Picking a filled
 * slot sets MainMenu.SwitchToSaveGameInfo and GameJnG.SaveGameNumber, while picking an empty one
 * opens the new game wizard for the slot stored in EditedProfile. A deletion first plays a slot
 * animation and removes the save when that animation completes or when the selector hides.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.JnG;

namespace SyreVel.Menu
{
    public class ProfileSelector
    {
        private ShopMenu _shopMenu;
        private MainMenu _mainMenu;

        /// <summary>
        /// Show moves it to FadeWait, Update steps it on to FadeIn and then Visible, and Hide moves
        /// it to FadeOut, which Update turns into Hidden.
        /// </summary>
        public ProfileSelectorStateEnum State = ProfileSelectorStateEnum.Hidden;

        /// <summary>
        /// Index i is slot i on screen, and entries may be null. Clear destroys the slot objects
        /// but keeps the list, so Update and Draw can still read its Count after the selector
        /// hides.
        /// </summary>
        private List<SaveGameInfo> _saveGameInfoList;

        /// <summary>
        /// _alphaFactor runs from 0 to 1 and scales the alpha of every drawn element. _alphaTimer
        /// is the delay in seconds that Show sets before the fade-in starts.
        /// </summary>
        private float _alphaFactor, _alphaTimer;

        private Button _buttonBack;

        /// <summary>
        /// While the new game wizard or the delete dialog is open, ParseInput is skipped, mouse
        /// hovering cannot change the slot, and the Back button ignores input.
        /// </summary>
        public bool IsAnyPopupVisible
        {
            get
            {
                return GameJnG.MainMenu.NewGameWizard.State != NewGameWizard.WizardStateEnum.Hidden ||
                    _yesNoDeleteProfile.State != ShopMenuState.Hidden;
            }
        }

        /// <summary>
        /// -1 means no slot has focus, which is also the case while the Back button is selected.
        /// </summary>
        private int _selectedProfile = -1;
        /// <summary>
        /// The slot that the new game wizard or the delete dialog works on. While a popup is open,
        /// Update pins _selectedProfile to this value.
        /// </summary>
        public int EditedProfile = -1;

        private const int _maxVisibleProfiles = 5;
        /// <summary>
        /// Slots are PROFILE_WIDTH apart horizontally, and this width and height also form the
        /// mouse hit box of each slot.
        /// </summary>
        private const int PROFILE_WIDTH = 384;
        private const int PROFILE_HEIGHT = 250;

        private YesNoDialog _yesNoDeleteProfile;

        private PartData _profilePartData;

        public SpriteAtlas AtlasFrame;

        public ProfileSelector(ShopMenu shopMenu, MainMenu mainMenu)
        {
            _shopMenu = shopMenu;
            _mainMenu = mainMenu;

            _yesNoDeleteProfile = new YesNoDialog(_shopMenu, "yes_no_delete_profile");
            // Confirming only starts the delete animation. The save itself is removed later, in
            // ProfileOnSpineAnimCompleted or Hide.
            _yesNoDeleteProfile.OnYesButtonPressed += OnDeleteProfilePressed;

            AtlasFrame = GameCore.GetSpriteAtlas("profile_slot");

            _buttonBack = new Button(_shopMenu, ShopButtonType.Normal);
            _buttonBack.OnClick += OnButtonBackClick;

            _profilePartData = GameCore.GetPartData("main_menu_hero_profile");

            SetTexts();
        }

        public void SetTexts()
        {
            _buttonBack.Caption = TextBundle.GetText("button_back");
        }

        /// <summary>
        /// The profile whose delete animation is playing. While it is set, ParseInput ignores
        /// selecting and deleting.
        /// </summary>
        private SaveGameInfo _saveGameInfoToDelete;
        private void OnDeleteProfilePressed()
        {
            // If another deletion is still pending, it is finished at once before the new one
            // starts. The new slot then switches to its "change_to_empty" animation and is
            // finalised when that animation completes.
            if (EditedProfile >= 0 && EditedProfile < _saveGameInfoList.Count)
            {
                if (_saveGameInfoToDelete != null)
                {
                    DeleteProfile(_saveGameInfoToDelete);
                }

                SaveGameInfo sgInfo = _saveGameInfoList[EditedProfile];
                sgInfo.MyObject.ChangePartState("change_to_empty");
                sgInfo.MyObject.OnSpineAnimCompleted += ProfileOnSpineAnimCompleted;
                _saveGameInfoToDelete = sgInfo;
            }
        }

        /// <summary>
        /// Removes the save file, resets the active save number when this profile was the active
        /// one, and clears the info so that a later reload shows the slot as empty.
        /// </summary>
        private void DeleteProfile(SaveGameInfo sgi)
        {
            // delete save game
            SaveGame.Delete(sgi.Number);

            // if this profile was active, delete small ships (they are a link in MainMenu)
            if (GameJnG.SaveGameNumber == sgi.Number)
            {
                // The heroes in MainMenu.MyHeroArray belong to the active save, so their small
                // ships are destroyed along with it.
                if (_mainMenu.MyHeroArray != null)
                {
                    foreach (Hero h in _mainMenu.MyHeroArray)
                        h.DestroySmallShip();
                }

                // 0 means no active profile. Save numbers start at 1, as the i + 1 comparison in
                // Draw and the - 1 in OnButtonBackClick show.
                GameJnG.SaveGameNumber = 0;
                Options.SaveGameNumber = 0;
            }

            // clear profile info for the later reload
            sgi.Clear();
        }

        /// <summary>
        /// Runs when the slot's delete animation ends. Clearing Hero makes the hint text and the
        /// Action/Delete check treat the slot as empty.
        /// </summary>
        private void ProfileOnSpineAnimCompleted(int trackNumber, int loopCount)
        {
            DeleteProfile(_saveGameInfoToDelete);
            _saveGameInfoToDelete.MyObject.OnSpineAnimCompleted -= ProfileOnSpineAnimCompleted;
            _saveGameInfoToDelete.Hero = null;
            _saveGameInfoToDelete = null;
        }

        private void OnButtonBackClick(Button button)
        {
            if (GameJnG.SaveGameNumber > 0)
            {
                // Converts the 1-based save number to a slot index, so SaveGameNumber 3 returns to
                // slot 2. With no active profile, the main menu target is left as it was.
                _mainMenu.SwitchToSaveGameInfo = GetSaveGameInfo(GameJnG.SaveGameNumber - 1);

            }
            Hide();
            GameCore.PlaySound("menu_yesno_hide");
        }

        private void SetState(ProfileSelectorStateEnum state)
        {
            State = state;
        }

        /// <summary>
        /// Resets the fade to fully transparent with a 0.5 s wait before fading in, then rebuilds
        /// all slot objects from disk.
        /// </summary>
        public void Show()
        {
            _alphaFactor = 0f;
            _alphaTimer = 0.5f;
            SetState(ProfileSelectorStateEnum.FadeWait);

            _buttonBack.SetUnselected();

            ReloadSavegameList();

            GameCore.PlaySound("menu_yesno_show");
        }

        /// <summary>
        /// Destroys the slot objects of the current list, skipping null entries. The list reference
        /// stays.
        /// </summary>
        private void Clear()
        {
            if (_saveGameInfoList != null)
            {
                foreach (SaveGameInfo sgi in _saveGameInfoList)
                    sgi?.Destroy();
            }
        }

        /// <summary>
        /// Rebuilds every slot. It destroys the old objects, reads a fresh list from DataUtils,
        /// spawns a slot object on the main menu's main layer for each non-null entry, and attaches
        /// each hero's small ship and face to it.
        /// </summary>
        public void ReloadSavegameList()
        {
            // clear
            Clear();

            _saveGameInfoList = DataUtils.GetSaveGameInfoList();

            for (int i = 0; i < _saveGameInfoList.Count; i++)
            {
                SaveGameInfo sgInfo = _saveGameInfoList[i];
                if (sgInfo == null) continue;

                // spawn MyObject so we could draw profile model
                sgInfo.MyObject = GameObject.CreateByPartDataSimple(_profilePartData);
                sgInfo.MyObject.SetLayer(_mainMenu.Level.MainLayer);

                if (sgInfo.Hero != null)
                {
                    sgInfo.MyObject.ChangePartState("full");
                    // Offsets the animation of each filled slot by 0.4 s per index, so slot 3
                    // starts at 1.2 s and the slots do not animate in sync.
                    sgInfo.MyObject.SpineRenderer.SetTrackTime(0, i * 0.4f);
                }
                else
                {
                    sgInfo.MyObject.ChangePartState("empty");
                }
                sgInfo.MyObject.Activate();

                // assign heroes' ships and faces
                GameObject shipGO, faceGO;
                // "face_2" is looked up for every slot but used only when a second hero exists.
                GameObject faceGO2 = sgInfo.MyObject.GetChildByIdFlat("face_2");

                // 2 heroes
                if (sgInfo.Hero2 != null)
                {
                    // A two-hero profile uses the numbered face and ship children of the slot
                    // object, while a one-hero profile uses the unnumbered ones.
                    faceGO = sgInfo.MyObject.GetChildByIdFlat("face_1");
                    shipGO = sgInfo.MyObject.GetChildByIdDeep("ship_1");
                }
                // 1 hero
                else
                {
                    faceGO = sgInfo.MyObject.GetChildByIdFlat("face");
                    shipGO = sgInfo.MyObject.GetChildByIdDeep("ship");
                }

                // hero1 ship
                if (shipGO != null && sgInfo.Hero != null)
                {
                    // The small ship is created without a position and with its rigid body
                    // removed, then parented to the slot's ship child so that it moves with the
                    // slot object.
                    sgInfo.Hero.CreateSmallShip(_mainMenu.Level.MainLayer, Vector2.Zero);
                    sgInfo.Hero.DestroyRigidBody();
                    shipGO.AddChild(sgInfo.Hero.MyObject);
                    faceGO.Frame = sgInfo.Hero.FaceNumber;
                    faceGO.IsVisible = true;
                }

                // hero2 ship
                if (sgInfo.Hero2 != null)
                {
                    // The second hero always goes into "ship_2", next to the first hero in
                    // "ship_1".
                    shipGO = sgInfo.MyObject.GetChildByIdDeep("ship_2");
                    sgInfo.Hero2.CreateSmallShip(_mainMenu.Level.MainLayer, Vector2.Zero);
                    sgInfo.Hero2.DestroyRigidBody();
                    shipGO.AddChild(sgInfo.Hero2.MyObject);
                    faceGO2.Frame = sgInfo.Hero2.FaceNumber;
                    faceGO2.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Finishes a pending deletion at once instead of waiting for its animation, then starts
        /// the fade-out. The rest of the cleanup happens in Update when the fade reaches 0.
        /// </summary>
        public void Hide()
        {
            if (_saveGameInfoToDelete != null)
            {
                DeleteProfile(_saveGameInfoToDelete);
                _saveGameInfoToDelete.MyObject.OnSpineAnimCompleted -= ProfileOnSpineAnimCompleted;
                _saveGameInfoToDelete = null;
            }
            SetState(ProfileSelectorStateEnum.FadeOut);
        }

        /// <summary>
        /// Plays the select sound only when the focused slot actually changes, so repeated hovering
        /// over the same slot stays silent.
        /// </summary>
        private void SelectProfile(int number)
        {
            if (_selectedProfile != number)
            {
                _selectedProfile = number;
                GameCore.PlaySound("menu_item_select");
            }
        }

        /// <summary>
        /// Handles keyboard and gamepad navigation. Up/Down toggle focus between the slots and the
        /// Back button, Left/Right cycle through the five slots, Select loads or creates a profile,
        /// and Action or Delete asks to delete a filled profile.
        /// </summary>
        private void ParseInput()
        {
            if (_shopMenu.KeyPressed(ShopMenuKeys.CancelAll))
            {
                OnButtonBackClick(_buttonBack);
            }

            if (!_buttonBack.IsSelected)
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveDown) || _shopMenu.KeyPressed(ShopMenuKeys.MoveUp))
                {
                    if (_selectedProfile < 0)
                    {
                        // Vertical movement into the slot row always lands on slot 2, the middle
                        // one of the five.
                        SelectProfile(0 + 2);
                    }
                    else
                    {
                        _selectedProfile = -1;
                        _buttonBack.Select(true);
                    }
                }

                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveLeft))
                {
                    // Wraps around: moving left from slot 0, or from no focus, goes to slot 4.
                    if (_selectedProfile <= 0)
                    {
                        SelectProfile(_maxVisibleProfiles - 1);
                    }
                    else
                    {
                        SelectProfile(_selectedProfile - 1);
                    }

                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.MoveRight))
                {
                    // Moving right from no focus, or from slot 4, wraps to slot 0.
                    if (_selectedProfile < 0 || _selectedProfile >= _maxVisibleProfiles - 1)
                    {
                        SelectProfile(0);
                    }
                    else
                    {
                        SelectProfile(_selectedProfile + 1);
                    }
                }

            }
            else
            {
                if (_shopMenu.KeyPressed(ShopMenuKeys.MoveUp) || _shopMenu.KeyPressed(ShopMenuKeys.MoveDown))
                {
                    SelectProfile(0 + 2);
                    _buttonBack.Unselect();
                }
            }

            // Slot actions are blocked while a delete animation is pending.
            if (_saveGameInfoToDelete == null)
            {
                if (_selectedProfile >= 0)
                {
                    if (_shopMenu.KeyPressed(ShopMenuKeys.Select))
                    {
                        SaveGameInfo sgInfo = GetSaveGameInfo(_selectedProfile);
                        // An empty slot opens the new game wizard for that slot. The return skips
                        // the rest of the input handling for this frame.
                        if (sgInfo.Hero == null)
                        {
                            EditedProfile = _selectedProfile;
                            GameJnG.MainMenu.NewGameWizard.Show();
                            return;
                        }

                        // Loading a filled slot makes it the active save. The main menu switches
                        // to it through SwitchToSaveGameInfo.
                        _mainMenu.SwitchToSaveGameInfo = sgInfo;
                        GameJnG.SaveGameNumber = sgInfo.Number;

                        Hide();
                        GameCore.PlaySound("menu_yesno_hide");

                    }
                    else if (_saveGameInfoList[_selectedProfile] != null && _saveGameInfoList[_selectedProfile].Hero != null)
                    {
                        // Deletion is offered only for slots that hold a hero.
                        if (_shopMenu.KeyPressed(ShopMenuKeys.Action) || GameInput.SystemKeyPressed(Microsoft.Xna.Framework.Input.Keys.Delete))
                        {
                            EditedProfile = _selectedProfile;
                            // Cancels the pending mouse press so the click does not go straight
                            // through to the dialog that is about to open.
                            GameInput.CancelMousePressed();
                            _yesNoDeleteProfile.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per frame: parses input unless a popup is open, advances the fade state machine, updates
        /// the five slot objects, sets the Back button and the hint text, and updates the delete
        /// dialog while it is visible.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (!IsAnyPopupVisible)
                ParseInput();

            switch (State)
            {
                case ProfileSelectorStateEnum.FadeWait:
                    // The FadeWait delay counts down in real time. The fades that follow step
                    // _alphaFactor with four times the frame time.
                    if (Utils.ChangeValueToTarget(ref _alphaTimer, 0f, elapsedTime))
                        SetState(ProfileSelectorStateEnum.FadeIn);
                    break;

                case ProfileSelectorStateEnum.FadeIn:
                    if (Utils.ChangeValueToTarget(ref _alphaFactor, 1f, 4 * elapsedTime))
                        SetState(ProfileSelectorStateEnum.Visible);
                    break;

                case ProfileSelectorStateEnum.FadeOut:
                    if (Utils.ChangeValueToTarget(ref _alphaFactor, 0f, 4 * elapsedTime))
                    {
                        SetState(ProfileSelectorStateEnum.Hidden);
                        // Once fully faded out, the slot objects are destroyed and the main menu
                        // is refreshed. Without a mouse, focus goes back to its first button.
                        Clear();
                        GameJnG.IsFirstLevelTry = GameJnG.GetIsFirstLevelTry();
                        _mainMenu.SetTexts();
                        if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Mouse)
                        {
                            _mainMenu.SelectButton(0, false);
                        }
                    }
                    break;
            }

            bool isAnyProfileSelected = false;

            // update profile objects
            for (int i = 0; i < _maxVisibleProfiles; i++)
            {
                Vector2 pos = GetProfilePos(i);
                // With the mouse, the hovered slot becomes selected, but only while no popup is
                // open.
                if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse &&
                    GameJnG.MainMenu.NewGameWizard.State == NewGameWizard.WizardStateEnum.Hidden &&
                    _yesNoDeleteProfile.State == ShopMenuState.Hidden &&
                    _shopMenu.Cursor.IsInRect(pos, PROFILE_WIDTH, PROFILE_HEIGHT)
                    )
                {
                    SelectProfile(i);
                    isAnyProfileSelected = true;
                    _shopMenu.CursorType = CursorTypeEnum.Select;
                }

                SaveGameInfo sgInfo = GetSaveGameInfo(i);
                if (sgInfo != null && sgInfo.MyObject != null)
                {
                    // (192, 125) is half of PROFILE_WIDTH × PROFILE_HEIGHT, so the object sits at
                    // the centre of its slot. The camera position is added as well.
                    sgInfo.MyObject.SetPosition(pos + new Vector2(192, 125) + sgInfo.MyObject.MyCamera.Position);
                    // Shop light maps are switched off only for the duration of this object's
                    // update.
                    GameCore.UseShopLightMaps = false;
                    sgInfo.MyObject.Alpha = (byte)(_alphaFactor * 255f);
                    sgInfo.MyObject.Update(elapsedTime);
                    GameCore.UseShopLightMaps = true;
                }
            }

            // With the mouse, moving off every slot clears the selection. Keyboard focus persists.
            if (IsAnyPopupVisible)
                _selectedProfile = EditedProfile;
            else if (!isAnyProfileSelected && _shopMenu.CurrentController == GameInput.ControllerTypeEnum.Mouse)
                _selectedProfile = -1;

            _buttonBack.IsInputEnabled = !IsAnyPopupVisible;
            // Horizontal centre of the 5 × 384 = 1920 px slot row.
            _buttonBack.Position = new Vector2(960, 970);
            _buttonBack.Alpha = (byte)(255 * _alphaFactor);
            _buttonBack.Update(elapsedTime);

            // The hint for the focused slot differs between filled and empty profiles and depends
            // on the current controller type.
            if (_buttonBack.IsSelected)
                GameJnG.MainMenu.SetHintText(TextBundle.GetText("hint_main_back"));
            else if (_selectedProfile >= 0 && _selectedProfile < _saveGameInfoList.Count && !IsAnyPopupVisible)
            {
                if (_saveGameInfoList[_selectedProfile].Hero != null)
                    GameJnG.MainMenu.SetHintText(TextBundle.GetControlText("hint_main_select_full_profile", _shopMenu.CurrentController));
                else
                    GameJnG.MainMenu.SetHintText(TextBundle.GetControlText("hint_main_select_empty_profile", _shopMenu.CurrentController));
            }

            if (_yesNoDeleteProfile.State != ShopMenuState.Hidden)
            {
                _yesNoDeleteProfile.Update(elapsedTime);
            }
        }

        /// <summary>
        /// Slots are laid left to right at y = 640, so slot 3 starts at x = 3 × 384 = 1152.
        /// </summary>
        private Vector2 GetProfilePos(int profileNumber)
        {
            return new Vector2(profileNumber * PROFILE_WIDTH, 640);
        }

        /// <summary>
        /// Returns null for any index outside the loaded list. This covers slots beyond the number
        /// of saves and negative values such as -1.
        /// </summary>
        public SaveGameInfo GetSaveGameInfo(int profileNumber)
        {
            if (profileNumber >= 0 && profileNumber < _saveGameInfoList.Count)
                return _saveGameInfoList[profileNumber];

            return null;
        }

        /// <summary>
        /// Opens both shop sprite batches for the text and frames. Each slot object gets its own
        /// SpriteBatch pass with the level's effect. The Back button and the delete dialog are
        /// drawn last, on top.
        /// </summary>
        public void Draw()
        {
            int numOfProfiles = _saveGameInfoList.Count;

            _shopMenu.SpriteBatchBegin(true);
            _shopMenu.SpriteBatchBegin(false);
            Vector2 scale = ShopMenu.FONT_SCALE_LABEL;
            float left = 140f;
            // Text offset inside a slot. top = 133, so the first text line of slot 0 is at y =
            // 773.
            float top = 560 - 427;
            for (int i = 0; i < _maxVisibleProfiles; i++)
            {
                Vector2 pos = GetProfilePos(i);
                SaveGameInfo sgInfo = GetSaveGameInfo(i);

                if (sgInfo != null)
                {
                    // PROFILE OBJECT
                    if (sgInfo.MyObject != null)
                    {
                        // The profile objects are drawn unlit at full light factor, and light maps
                        // are re-enabled afterwards for the rest of the frame.
                        GameCore.EffectLight.SetLightMaps(false);
                        GameCore.EffectLightBasic.SetLightMaps(false);
                        GameCore.EffectLight.SetLightFactor(_mainMenu.Level.MainLayer, 1);
                        GameCore.EffectLightBasic.SetLightFactor(_mainMenu.Level.MainLayer, 1);
                        GameCore.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null,
                            GameCore.RasterizerState,
                            GameCore.GetRenderEffect(_mainMenu.Level.MainLayer),
                            GameCore.LevelMatrix);
                        sgInfo.MyObject.Draw(GameCore.SpriteBatch);
                        GameCore.SpriteBatch.End();
                        GameCore.EffectLight.SetLightMaps(true);
                        GameCore.EffectLightBasic.SetLightMaps(true);
                    }


                    // general stats
                    float tY = 59 + 2;
                    if (sgInfo.Hero != null && sgInfo.Hero.MyObject != null)
                    {
                        if (sgInfo.Hero2 != null)
                        {
                            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                                string.Format("\\0{0} 1: \\3{1}", TextBundle.GetText("hero_stat_player_name"), sgInfo.Hero.PlayerName),
                                pos.X + left, pos.Y + top, scale, null, TextAlign.Left, 284, _alphaFactor);
                            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                                string.Format("\\0{0} 2: \\3{1}", TextBundle.GetText("hero_stat_player_name"), sgInfo.Hero2.PlayerName),
                                pos.X + left, pos.Y + top + 30, scale, null, TextAlign.Left, 284, _alphaFactor);
                        }
                        else
                        {
                            _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                                string.Format("\\0{0}: \\3{1}", TextBundle.GetText("hero_stat_player_name"), sgInfo.Hero.PlayerName),
                                pos.X + left, pos.Y + top, scale, null, TextAlign.Left, 284, _alphaFactor);
                        }
                        _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                            string.Format("\\0{0}: \\3{1} - {2}", TextBundle.GetGameModeText(sgInfo.GameMode), sgInfo.Difficulty, TextBundle.GetDifficultyName(sgInfo.Difficulty)),
                            pos.X + left, pos.Y + top + tY, scale, null, TextAlign.Left, 364, _alphaFactor);
                        _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                            string.Format("\\0{0}: \\3{1}", TextBundle.GetText("hero_stat_score"), Utils.FormatMoney(sgInfo.Score)),
                            pos.X + left, pos.Y + top + tY + 31, scale, null, TextAlign.Left, 364, _alphaFactor);
                    }
                    else
                    {
                        // An empty slot shows only a centred new-game prompt.
                        _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                            string.Format("\\1<{0}>", TextBundle.GetText("hero_profile_new_game")),
                            pos.X + left + 140 / 2, pos.Y + top + 45, scale, null, TextAlign.Center, 364, _alphaFactor);
                    }

                    // A profile flagged Mia gets a red additive label and atlas frame 1 over the
                    // slot.
                    if (sgInfo.Mia)
                    {
                        Transformation miaFrame = Transformation.CreateByPosition(pos + new Vector2(192, 95));
                        _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight,
                            string.Format("{0}", TextBundle.GetText("hero_profile_mia")),
                            miaFrame.Position.X, miaFrame.Position.Y - 9.5f * Options.FontScale, scale,
                            new Color(255, 0, 0), TextAlign.Center, 0, _alphaFactor, -1, BlendModeEnum.Additive);

                        AtlasFrame.DrawFrame(_shopMenu.SpriteBatchNoLight, 1, new Color(255f, 255f, 255, _alphaFactor), miaFrame, BlendModeEnum.Additive);
                    }

                    Transformation txtFrame = Transformation.CreateByPosition(pos + new Vector2(192, 181));

                    // The active profile (SaveGameNumber equals the 1-based slot number) gets a
                    // green outline, or a red one when it is Mia.
                    if (_mainMenu.MyHeroArray != null && GameJnG.SaveGameNumber == i + 1)
                    {
                        Color color;
                        if (sgInfo.Mia)
                        {
                            color = new Color(255f, 0, 0, _alphaFactor);
                        }
                        else
                        {
                            color = Color.FromNonPremultiplied(80, 160, 30, (int)(255 * _alphaFactor));
                        }
                        AtlasFrame.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, txtFrame, BlendModeEnum.Additive);
                    }

                    // The focused slot gets a white outline, or a light red one when it is Mia. It
                    // is drawn with the same frame and position as the active-profile outline, on
                    // top of it.
                    if (_selectedProfile == i)
                    {
                        Color color;
                        if (sgInfo.Mia)
                        {
                            color = Color.FromNonPremultiplied(255, 50, 50, (int)(255 * _alphaFactor));
                        }
                        else
                        {
                            color = new Color(255, 255, 255, (int)(255 * _alphaFactor));
                        }
                        AtlasFrame.DrawFrame(_shopMenu.SpriteBatchNoLight, 0, color, txtFrame, BlendModeEnum.Additive);
                    }
                }
            }

            _shopMenu.SpriteBatchEnd(true);
            _shopMenu.SpriteBatchEnd(false);

            _shopMenu.SpriteBatchBegin(true);
            _buttonBack.Draw();
            _shopMenu.SpriteBatchEnd(true);

            if (_yesNoDeleteProfile.State != ShopMenuState.Hidden)
            {
                // The background darkness follows the dialog's alpha, reaching 255 / 400 ≈ 0.64
                // when the dialog is fully opaque.
                _shopMenu.GameCore.DrawDarkBackground(_yesNoDeleteProfile.Color.A / 400f);
                _yesNoDeleteProfile.Draw();
            }
        }
    }
}
