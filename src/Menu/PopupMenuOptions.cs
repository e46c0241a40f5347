/*
 * Runs an options popup with three pages: audio/video, whose sliders and on/off switches are built
 * and handled here, and game and controls, delegated to OptionsTabGame and OptionsTabControls.
 * Widget events write straight into Options and push the new values into the sound system or
 * GameCore, while ActualizeValues copies Options back into the widgets. CurrentTab picks which
 * page is updated, drawn and reset, and ParseInput moves focus before the widgets update each
 * frame. Show records the music position and loads the values; Hide restores the music, returns
 * focus to the menu underneath and saves Options to the game ini file.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel.Sound;
using Microsoft.Xna.Framework.Input;
using SyreVel.JnG;



namespace SyreVel.Menu
{
    /// <summary>
    /// Init builds every widget with this dialog as its ParentTransformation, so each Position set
    /// below is an offset from the dialog's own Position, which Show sets.
    /// </summary>
    public class PopupMenuOptions : PopupDialog
    {
        /// <summary>
        /// Chooses the page that Update, Draw and the Reset button act on. In this class only
        /// SwitchTab assigns it, and ParseInput cycles it through AudioVideo, Game and Controls.
        /// </summary>
        public OptionsTabEnum CurrentTab;
        public HorizontalSlider SliderMusicVolume;
        public HorizontalSlider SliderSFXVolume;
        public HorizontalSlider SliderSoundPanning;
        public HorizontalSlider SliderLOD;
        public HorizontalSlider SliderQuakeMode;
        public HorizontalSlider SliderMaxFPS;
        public Button ButtonClose;
        public Button ButtonReset;
        public Button TabButtonAudioVideo;
        public Button TabButtonGame;
        public Button TabButtonControls;
        public SwitchButton ButtonFullscreen;
        public SwitchButton ButtonVsync;
        /// <summary>
        /// The game and controls pages own their widgets. This class only forwards Show, Update,
        /// Draw, SetTexts, UnselectAll, reset and selection calls to them.
        /// </summary>
        public OptionsTabControls TabControls;
        public OptionsTabGame TabGame;

        /// <summary>
        /// Handle of the test sound started when a volume slider is activated. It is null while
        /// none is playing, so a second activation does not start another copy and deactivation
        /// knows what to stop.
        /// </summary>
        private ISound2D _testSound;
        /// <summary>
        /// True when the dialog was opened with neither the shop nor the main menu enabled. Only
        /// then do the volume sliders resume and pause the music, and Hide restore the music
        /// position.
        /// </summary>
        private bool _updateMusic;
        /// <summary>
        /// Music position in seconds from which a volume slider resumes playback. Show sets it to
        /// the current position but to at least 20, and every slider deactivation updates it.
        /// </summary>
        private float _musicPos;
        /// <summary>
        /// Music position captured in Show, written back by Hide when _updateMusic is set.
        /// </summary>
        private float _oldMusicPos;
        /// <summary>
        /// Set by SetControllerUnplugged and cleared by Show. While it is true, Draw adds a red
        /// warning line above the dialog.
        /// </summary>
        private bool _showControllerUnpluggedMessage;

        /// <summary>
        /// Returns the first selected tab button, checked in the order audio/video, game, controls,
        /// or null when focus is elsewhere. ParseInput uses the null test to tell whether up and
        /// down start from the tab row.
        /// </summary>
        public Button CursorTabButton
        {
            get
            {
                if (TabButtonAudioVideo.IsSelected == true)
                    return TabButtonAudioVideo;
                if (TabButtonGame.IsSelected == true)
                    return TabButtonGame;
                if (TabButtonControls.IsSelected == true)
                    return TabButtonControls;

                return null;
            }
        }

        /// <summary>
        /// Builds every widget through Init, so all the widget fields are set as soon as the object
        /// exists.
        /// </summary>
        public PopupMenuOptions(ShopMenu shopMenu) : base(shopMenu)
        {
            Init();
        }

        /// <summary>
        /// Creation order matters here: SetTexts at the end touches every widget and both tab
        /// pages, so it can only run after all of them exist.
        /// </summary>
        public override void Init()
        {
            base.Init();

            ButtonClose = new Button(_shopMenu, ShopButtonType.Normal);
            ButtonClose.OnClick += OnCloseButtonClick;
            ButtonClose.HasPressEffectEnabled = true;
            // Close and Reset share Y 325 and sit symmetrically about X 0: Close half its width to
            // the right, Reset half its width to the left.
            ButtonClose.Position = new Vector2(ButtonClose.Width / 2, 325);
            ButtonClose.ParentTransformation = this;

            ButtonReset = new Button(_shopMenu, ShopButtonType.Normal);
            ButtonReset.OnClick += OnResetButtonClick;
            ButtonReset.Position = new Vector2(-1 * ButtonReset.Width / 2, ButtonClose.Position.Y);
            ButtonReset.ParentTransformation = this;
            ButtonReset.HasPressEffectEnabled = true;

            TabButtonAudioVideo = new Button(_shopMenu, ShopButtonType.TabSmall);
            TabButtonAudioVideo.OnClick += OnTabButtonClick;
            TabButtonAudioVideo.CaptionScale = ShopMenu.FONT_SCALE_TAB_BUTTON;
            // The three tabs form a row at Y -227, offset by minus one width, zero and plus one
            // width. With equal widths the game tab is centred and the other two flank it.
            TabButtonAudioVideo.Position = new Vector2(-TabButtonAudioVideo.Width, -227);
            TabButtonAudioVideo.ParentTransformation = this;

            TabButtonGame = new Button(_shopMenu, ShopButtonType.TabSmall);
            TabButtonGame.OnClick += OnTabButtonClick;
            TabButtonGame.Position = new Vector2(0, -227);
            TabButtonGame.CaptionScale = ShopMenu.FONT_SCALE_TAB_BUTTON;
            TabButtonGame.ParentTransformation = this;

            TabButtonControls = new Button(_shopMenu, ShopButtonType.TabSmall);
            TabButtonControls.OnClick += OnTabButtonClick;
            TabButtonControls.Position = new Vector2(TabButtonControls.Width, -227);
            TabButtonControls.CaptionScale = ShopMenu.FONT_SCALE_TAB_BUTTON;
            TabButtonControls.ParentTransformation = this;

            TabControls = new OptionsTabControls(_shopMenu, this);
            TabGame = new OptionsTabGame(_shopMenu, this);

            // sliderPos walks down one column. Every widget shares X 115 and the label offset
            // (-325, -13), and Y grows by 50 between rows or by 70 between groups. That gives SFX
            // -160, music -110, panning -60, LOD 10, quake 60, max FPS 110, fullscreen 180 and
            // vsync 230.
            Vector2 sliderPos = new Vector2(115, -160);
            Vector2 sliderPosOffset = new Vector2(-325, -13);

            // The volume sliders run from 0 to 100 and show a percentage. Their handlers convert
            // the raw value with GetExponentialVolume before storing it.
            SliderSFXVolume = new HorizontalSlider(_shopMenu);
            SliderSFXVolume.MaxValue = 100;
            SliderSFXVolume.LabelValueMode = SliderLabeValueModeEnum.Percentage;
            SliderSFXVolume.LabelValueOffset = 0;
            SliderSFXVolume.LabelOffset = sliderPosOffset;
            SliderSFXVolume.ParentTransformation = this;
            SliderSFXVolume.Position = sliderPos;
            SliderSFXVolume.OnSetValue += OnSFXVolumeSliderValue;
            SliderSFXVolume.OnActivate += OnSliderSFXVolumeActivate;
            SliderSFXVolume.OnDeactivate += OnSliderSFXVolumeDeactivate;

            sliderPos.Y += 50;
            SliderMusicVolume = new HorizontalSlider(_shopMenu);
            SliderMusicVolume.MaxValue = 100;
            SliderMusicVolume.LabelValueOffset = 0;
            SliderMusicVolume.LabelValueMode = SliderLabeValueModeEnum.Percentage;
            SliderMusicVolume.LabelOffset = sliderPosOffset;
            SliderMusicVolume.ParentTransformation = this;
            SliderMusicVolume.Position = sliderPos;
            SliderMusicVolume.OnSetValue += OnMusicVolumeSliderValue;
            // The music slider reuses the SFX activate and deactivate handlers. Grabbing either
            // volume slider therefore plays the test sound and, in a level, resumes the music.
            SliderMusicVolume.OnActivate += OnSliderSFXVolumeActivate;
            SliderMusicVolume.OnDeactivate += OnSliderSFXVolumeDeactivate;

            sliderPos.Y += 50;
            SliderSoundPanning = new HorizontalSlider(_shopMenu);
            // MaxValue 2 gives three positions, matching the three labels SetTexts assigns. The
            // LOD, quake and max FPS sliders follow the same rule, with four, three and five
            // labels.
            SliderSoundPanning.MaxValue = 2;
            SliderSoundPanning.LabelValueOffset = 0;
            SliderSoundPanning.LabelValueMode = SliderLabeValueModeEnum.StringArray;
            SliderSoundPanning.LabelOffset = sliderPosOffset;
            SliderSoundPanning.ParentTransformation = this;
            SliderSoundPanning.Position = sliderPos;
            SliderSoundPanning.OnSetValue += OnSoundPanningSliderValue;

            sliderPos.Y += 70;
            SliderLOD = new HorizontalSlider(_shopMenu);
            SliderLOD.MaxValue = 3;
            SliderLOD.LabelValueMode = SliderLabeValueModeEnum.StringArray;
            SliderLOD.LabelValueOffset = 0;
            SliderLOD.LabelOffset = sliderPosOffset;
            SliderLOD.ParentTransformation = this;
            SliderLOD.Position = sliderPos;
            SliderLOD.OnSetValue += OnLodSliderValue;

            sliderPos.Y += 50;
            SliderQuakeMode = new HorizontalSlider(_shopMenu);
            SliderQuakeMode.MaxValue = 2;
            SliderQuakeMode.LabelValueMode = SliderLabeValueModeEnum.StringArray;
            SliderQuakeMode.LabelValueOffset = 0;
            SliderQuakeMode.LabelOffset = sliderPosOffset;
            SliderQuakeMode.ParentTransformation = this;
            SliderQuakeMode.Position = sliderPos;
            SliderQuakeMode.OnSetValue += OnQuakeModeSliderValue;

            sliderPos.Y += 50;
            SliderMaxFPS = new HorizontalSlider(_shopMenu);
            SliderMaxFPS.MaxValue = 4;
            SliderMaxFPS.LabelValueMode = SliderLabeValueModeEnum.StringArray;
            SliderMaxFPS.LabelValueOffset = 0;
            SliderMaxFPS.LabelOffset = sliderPosOffset;
            SliderMaxFPS.ParentTransformation = this;
            SliderMaxFPS.Position = sliderPos;
            SliderMaxFPS.OnSetValue += OnMaxFPSSliderValue;

            // The switch buttons only report clicks. Their on/off text is rewritten from Options
            // every frame in Update, not set here.
            sliderPos.Y += 70;
            ButtonFullscreen = new SwitchButton(_shopMenu);
            ButtonFullscreen.IsClickable = true;
            ButtonFullscreen.OnClick += OnFullscreenButtonClick;
            ButtonFullscreen.LabelOffset = sliderPosOffset;
            ButtonFullscreen.ParentTransformation = this;
            ButtonFullscreen.Position = sliderPos;

            sliderPos.Y += 50; 
            ButtonVsync = new SwitchButton(_shopMenu);
            ButtonVsync.IsClickable = true;
            ButtonVsync.OnClick += OnVsyncButtonClick;
            ButtonVsync.LabelOffset = sliderPosOffset;
            ButtonVsync.ParentTransformation = this;
            ButtonVsync.Position = sliderPos;

            SetTexts();
        }

        /// <summary>
        /// Fetches every caption, label and value-label array from TextBundle, then forwards to
        /// both tab pages. A later call therefore refreshes all the dialog's visible text.
        /// </summary>
        public void SetTexts()
        {
            TabButtonAudioVideo.Caption = TextBundle.GetText("options_tab_audio_video");
            TabButtonGame.Caption = TextBundle.GetText("options_tab_game");
            TabButtonControls.Caption = TextBundle.GetText("options_tab_controls");

            SliderMusicVolume.Label = TextBundle.GetText("options_music_volume");
            SliderSoundPanning.Label = TextBundle.GetText("options_sound_panning");
            SliderSFXVolume.Label = TextBundle.GetText("options_sfx_volume");
            SliderLOD.Label = TextBundle.GetText("options_lod");
            SliderQuakeMode.Label = TextBundle.GetText("options_quake");
            SliderMaxFPS.Label = TextBundle.GetText("options_max_fps");
            ButtonFullscreen.Label = TextBundle.GetText("options_fullscreen");
            ButtonVsync.Label = TextBundle.GetText("options_vsync");
            ButtonClose.Caption = TextBundle.GetText("button_close");
            ButtonReset.Caption = TextBundle.GetText("button_reset");

            // Each array has MaxValue + 1 entries, listed from the slider's lowest setting to its
            // highest.
            SliderLOD.ValueStringArray = new string[] {TextBundle.GetText("options_lod_low"), TextBundle.GetText("options_lod_medium"), TextBundle.GetText("options_lod_high"), TextBundle.GetText("options_lod_full")};
            SliderQuakeMode.ValueStringArray = new string[] {TextBundle.GetText("options_quake_off"), TextBundle.GetText("options_quake_low"), TextBundle.GetText("options_quake_normal")};
            SliderSoundPanning.ValueStringArray = new string[] { TextBundle.GetText("options_sound_panning_off"), TextBundle.GetText("options_sound_panning_low"), TextBundle.GetText("options_sound_panning_normal")};
            // The first four labels are literal numbers that match the frame caps
            // OnMaxFPSSliderValue sets for values 0 to 3. Only the last label, for unlimited,
            // comes from TextBundle.
            SliderMaxFPS.ValueStringArray = new string[] { "30", "60", "120", "200", TextBundle.GetText("options_max_fps_unlimited")};

            TabGame.SetTexts();
            TabControls.SetTexts();
        }
		
        /// <summary>
        /// ParseInput's cancel handling also calls this with a null button, which is why the
        /// argument is ignored.
        /// </summary>
        private void OnCloseButtonClick(Button button)
        {
            Hide();
        }

        /// <summary>
        /// Resets only the page currently shown, then plays the confirmation sound whichever branch
        /// ran.
        /// </summary>
        private void OnResetButtonClick(Button button)
        {
            switch (CurrentTab)
            {
                case OptionsTabEnum.AudioVideo:
                    Options.SetDefaultsAudioVideo();
                    // Copies the default volumes into the sound system, as the slider volume
                    // handlers do on a change, before ActualizeValues moves the sliders to the new
                    // values.
                    GameCore.SoundSystem.MusicVolume = Options.MusicVolume;
                    GameCore.SoundSystem.SoundVolume = Options.SoundVolume;
                    ActualizeValues();
                    break;

                case OptionsTabEnum.Controls:
                    TabControls.ResetCurrentControls();
                    break;

                case OptionsTabEnum.Game:
                    // The game reset also restores the default controller assignments before the
                    // game defaults, then refreshes the game page's widgets.
                    Options.SetDefaultControllers();
                    Options.SetDefaultsGame();
                    TabGame.ActualizeValues();
                    break;
            }

            GameCore.PlaySound("menu_option_set", 100, 0, false);
        }

        #region Events for sliders and buttons

        /// <summary>
        /// GetExponentialVolume turns the 0–100 slider value into the stored volume, which is
        /// applied to the sound system at once.
        /// </summary>
        private void OnMusicVolumeSliderValue(HorizontalSlider slider)
        {
            Options.MusicVolume = slider.Value.GetExponentialVolume();
            GameCore.SoundSystem.MusicVolume = Options.MusicVolume;
        }

        private void OnSoundPanningSliderValue(HorizontalSlider slider)
        {
            // The panning level is stored as the raw slider index, 0 to 2, with no conversion.
            Options.SoundPanningLevel = slider.Value;
            GameCore.PlaySound("menu_option_set", 100, 0, false);
        }


        private void OnSFXVolumeSliderValue(HorizontalSlider slider)
        {
            Options.SoundVolume = slider.Value.GetExponentialVolume();
            GameCore.SoundSystem.SoundVolume = Options.SoundVolume;
        }

        /// <summary>
        /// Shared by both volume sliders. The test sound starts only if none is already held, and
        /// in a level the paused music resumes from _musicPos.
        /// </summary>
        private void OnSliderSFXVolumeActivate(HorizontalSlider slider)
        {
            if (_testSound == null)
            {
                _testSound = GameCore.PlaySound("menu_volume_test", 100, 0, true);
            }

            if (_updateMusic == true)
                GameCore.SoundSystem.PlayMusicFromPositionInSec(true, _musicPos);
        }

        /// <summary>
        /// Stops and drops the test sound. In a level it then records where the music got to and
        /// pauses it, so the next activation resumes from that point. Hide also calls this, which
        /// stops the test sound when the dialog closes.
        /// </summary>
        private void OnSliderSFXVolumeDeactivate(HorizontalSlider slider)
        {
            if (_testSound != null)
            {
                _testSound.Stop();
                _testSound = null;
            }

            if (_updateMusic == true)
            {
                _musicPos = GameCore.SoundSystem.GetMusicPositionInSec();
                GameCore.SoundSystem.PauseMusic();
            }
        }

        /// <summary>
        /// The LOD and quake handlers store the raw slider index (0–3 and 0–2) and play the
        /// confirmation sound on each change.
        /// </summary>
        private void OnLodSliderValue(HorizontalSlider slider)
        {
            Options.LevelOfDetails = slider.Value;
            GameCore.PlaySound("menu_option_set", 100, 0, false);
        }

        private void OnQuakeModeSliderValue(HorizontalSlider slider)
        {
            Options.QuakeMode = slider.Value;
            GameCore.PlaySound("menu_option_set", 100, 0, false);
        }

        private void OnMaxFPSSliderValue(HorizontalSlider slider)
        {
            // Maps the slider index to a frame cap: 0 gives 30, 1 gives 60, 2 gives 120, 3 gives
            // 200. The last position, 4, gives 0, which the label array shows as unlimited.
            // ActualizeValues does the reverse mapping.
            switch (slider.Value)
            {
                case 0: Options.MaxFPS = 30; break;
                case 1: Options.MaxFPS = 60; break;
                case 2: Options.MaxFPS = 120; break;
                case 3: Options.MaxFPS = 200; break;
                default: Options.MaxFPS = 0; break;
            }

            // SetMaxFPS is passed no value, so it is called only after Options.MaxFPS has been
            // written.
            _shopMenu.GameCore.SetMaxFPS();
            GameCore.PlaySound("menu_option_set", 100, 0, false);
        }

        private void OnFullscreenButtonClick(SwitchButton button)
        {
            // The switch text is not changed here; Update rewrites it each frame from
            // Options.FullScreen.
            GameCore.ToggleFullScreen();
        }

        private void OnVsyncButtonClick(SwitchButton button)
        {
            // Passes the opposite of the stored setting. The caption follows on the next Update
            // through SetVsyncButtonCaption.
            _shopMenu.GameCore.SetVSync(!Options.VSync);
        }

        /// <summary>
        /// Called every frame from Update; shows on or off according to Options.FullScreen.
        /// </summary>
        private void SetFullscreenButtonCaption()
        {
            if (Options.FullScreen == true)
                ButtonFullscreen.Text = TextBundle.GetText("options_value_on");
            else
                ButtonFullscreen.Text = TextBundle.GetText("options_value_off");
        }

        private void SetVsyncButtonCaption()
        {
            if (Options.VSync == true)
                ButtonVsync.Text = TextBundle.GetText("options_value_on");
            else
                ButtonVsync.Text = TextBundle.GetText("options_value_off");
        }

        #endregion

        /// <summary>
        /// Show also calls this with the unchanged CurrentTab. In that case no sound plays, but
        /// focus is still cleared and the pressed state of the tab buttons is rebuilt.
        /// </summary>
        public void SwitchTab(OptionsTabEnum tab)
        {
            if (CurrentTab != tab)
            {
                GameCore.PlaySound("menu_tab_switch", 100, 0, false);
                CurrentTab = tab;
            }

            // Clears selection on every widget of all three pages and deactivates the sliders
            // before the chosen tab button is selected, so no focus from the old page survives.
            UnselectAll();

            switch (tab)
            {
                case OptionsTabEnum.AudioVideo:
                    TabButtonAudioVideo.Select(false);
                    // Exactly one tab button ends up with IsPressed set. This marks the current
                    // page even after Show removes keyboard focus from the tab row.
                    TabButtonAudioVideo.IsPressed = true;
                    TabButtonGame.IsPressed = false;
                    TabButtonControls.IsPressed = false;
                    break;

                case OptionsTabEnum.Game:
                    // The game and controls pages get Show on each switch. The audio/video page
                    // has no page object; its widgets live in this class.
                    TabGame.Show();
                    TabButtonGame.Select(false);
                    TabButtonAudioVideo.IsPressed = false;
                    TabButtonGame.IsPressed = true;
                    TabButtonControls.IsPressed = false;
                    break;

                case OptionsTabEnum.Controls:
                    TabControls.Show();
                    TabButtonControls.Select(false);
                    TabButtonAudioVideo.IsPressed = false;
                    TabButtonGame.IsPressed = false;
                    TabButtonControls.IsPressed = true;
                    break;
            }
        }

        /// <summary>
        /// Compares by reference against the three tab buttons; any other button does nothing.
        /// </summary>
        void OnTabButtonClick(Button button)
        {
            if (button == TabButtonGame)
                SwitchTab(OptionsTabEnum.Game);
            if (button == TabButtonAudioVideo)
                SwitchTab(OptionsTabEnum.AudioVideo);
            if (button == TabButtonControls)
                SwitchTab(OptionsTabEnum.Controls);
        }

        /// <summary>
        /// Forces the game page and turns on the warning text. The flag stays set until the next
        /// Show.
        /// </summary>
        public void SetControllerUnplugged()
        {
            _showControllerUnpluggedMessage = true;
            SwitchTab(OptionsTabEnum.Game);
        }

        /// <summary>
        /// Loads every audio/video widget from Options. The volumes pass through GetNormalVolume
        /// and are truncated to int for the 0–100 sliders.
        /// </summary>
        private void ActualizeValues()
        {
            SliderMusicVolume.SetValue((int)Options.MusicVolume.GetNormalVolume(), false);
            SliderSFXVolume.SetValue((int)Options.SoundVolume.GetNormalVolume(), false);
            SliderSoundPanning.SetValue(Options.SoundPanningLevel, false);
            SliderLOD.SetValue(Options.LevelOfDetails, false);
            SliderQuakeMode.SetValue(Options.QuakeMode, false);

            // Frame caps outside 30–200, including 0 for unlimited, select the last position.
            // Otherwise the cap falls into the bucket whose lower bound it reaches: 30–59 gives 0,
            // 60–119 gives 1, 120–199 gives 2 and exactly 200 gives 3. A cap of 144 therefore
            // shows as 120.
            if (Options.MaxFPS < 30 || Options.MaxFPS > 200)
                SliderMaxFPS.SetValue(4, false);
            else
                if (Options.MaxFPS < 60)
                    SliderMaxFPS.SetValue(0, false);
                else
                    if (Options.MaxFPS < 120)
                        SliderMaxFPS.SetValue(1, false);
                    else
                        if (Options.MaxFPS < 200)
                            SliderMaxFPS.SetValue(2, false);
                        else
                            SliderMaxFPS.SetValue(3, false);

            // Only the vsync caption is refreshed here; Update refreshes both switch captions
            // every frame in any case.
            SetVsyncButtonCaption();
        }

        /// <summary>
        /// Values are loaded before SwitchTab. The tab focus that SwitchTab sets is then removed
        /// again, so the dialog opens with no tab focused.
        /// </summary>
        public override void Show()
        {
            base.Show();

            _showControllerUnpluggedMessage = false;

            // The volume sliders drive the music only when the dialog opens from a level, that is,
            // with neither the shop nor the main menu enabled.
            _updateMusic = !GameCore.IsShopMenuEnabled && !GameCore.IsMainMenuEnabled;
            _oldMusicPos = GameCore.SoundSystem.GetMusicPositionInSec();
            // The resume point is clamped to at least 20 seconds: a track at 5 s resumes from 20
            // s, and one at 42.5 s resumes from 42.5 s.
            _musicPos = Math.Max(20, _oldMusicPos);

            Position.X = 960;
            Position.Y = 440;
            ActualizeValues();
            SwitchTab(CurrentTab);

            TabButtonAudioVideo.SetUnselected();
            TabButtonGame.SetUnselected();
            TabButtonControls.SetUnselected();

            // For any controller other than the keyboard, Close starts selected. With the
            // keyboard, focus stays empty until a direction press, which ParseInput sends to Close
            // if nothing else took it.
            if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Keyboard)
                ButtonClose.SetUnselected();
            else
                ButtonClose.SetSelected();

            ButtonClose.CancelPressEffect();

            GameCore.PlaySound("menu_yesno_show", 100, 0, false);
        }

        /// <summary>
        /// Closing sequence: restore the music position, stop the test sound, release slider drags,
        /// and hand focus back to the menu that opened the dialog. It then saves Options to the
        /// game ini file and plays the close sound.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            // This runs before the deactivate call below, so that call records and pauses at the
            // position captured in Show.
            if (_updateMusic == true)
                GameCore.SoundSystem.SetMusicPositionInSec(_oldMusicPos);

            OnSliderSFXVolumeDeactivate(SliderSFXVolume);
            SliderMaxFPS.IsDragged = false;
            SliderSFXVolume.IsDragged = false;
            SliderMusicVolume.IsDragged = false;
            SliderQuakeMode.IsDragged = false;

            // Applies only when base.Hide left the dialog not yet Hidden. From the main menu, a
            // non-keyboard controller gets main-menu button 2 selected. From a level, this dialog
            // is hidden at once and the in-level popup is shown, with its Options button selected
            // for a non-keyboard controller. From the shop, a non-keyboard controller gets
            // top-panel button 3.
            if (State != ShopMenuState.Hidden)
            {
                if (GameCore.IsMainMenuEnabled == true)
                {
                    if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Keyboard)
                        GameJnG.MainMenu.SelectButton(2, true);
                }
                else
                    if (GameCore.IsShopMenuEnabled == false)
                    {
                        SetState(ShopMenuState.Hidden);
                        GameJnG.PopupMenuInLevel.Show();
                        GameJnG.PopupMenuInLevel.SetState(ShopMenuState.Visible);

                        if (_shopMenu.CurrentController == GameInput.ControllerTypeEnum.Keyboard)
                            GameJnG.PopupMenuInLevel.ButtonOptions.SetUnselected();
                        else
                            GameJnG.PopupMenuInLevel.ButtonOptions.SetSelected();
                    }
                    else
                        if (_shopMenu.CurrentController != GameInput.ControllerTypeEnum.Keyboard)
                            _shopMenu.PanelTopButtons.SelectButton(3, false);
            }

            // Saving runs on every Hide, whichever branch above was taken.
            Options.Save(DataUtils.GetGameIniPath());
            GameCore.PlaySound("menu_yesno_hide", 100, 0, false);
        }

        /// <summary>
        /// Audio/video counterpart of TabGame.Update; Update calls it only while that page is
        /// current.
        /// </summary>
        public void UpdateAudioVideoTab(float elapsedTime)
        {
            SliderMusicVolume.Update(elapsedTime);
            SliderSFXVolume.Update(elapsedTime);
            SliderSoundPanning.Update(elapsedTime);
            SliderLOD.Update(elapsedTime);
            SliderQuakeMode.Update(elapsedTime);
            SliderMaxFPS.Update(elapsedTime);
            ButtonFullscreen.Update(elapsedTime);
            ButtonVsync.Update(elapsedTime);
        }

        /// <summary>
        /// True if any widget on any page holds focus, including sliders in their drag-selected
        /// state. ParseInput uses it to decide whether a direction press falls back to Close.
        /// </summary>
        private bool IsAnyItemSelected()
        {
            return SliderMusicVolume.IsSelected || SliderMusicVolume.IsDragSelected || SliderSoundPanning.IsSelected || SliderSoundPanning.IsDragSelected|| SliderSFXVolume.IsSelected || SliderSFXVolume.IsDragSelected ||
                   SliderLOD.IsSelected || SliderLOD.IsDragSelected || SliderQuakeMode.IsSelected || SliderQuakeMode.IsDragSelected || SliderMaxFPS.IsSelected || SliderMaxFPS.IsDragSelected ||
                   ButtonFullscreen.IsSelected || ButtonClose.IsSelected || ButtonReset.IsSelected || ButtonVsync.IsSelected || TabButtonAudioVideo.IsSelected ||
                   TabButtonGame.IsSelected || TabButtonControls.IsSelected || TabGame.IsAnyItemSelected() || TabControls.IsAnyItemSelected();
        }

        /// <summary>
        /// The sliders are deactivated as well as unselected, so none is left in the activated
        /// state that stops up and down from moving focus between sliders.
        /// </summary>
        private void UnselectAll()
        {
            TabButtonAudioVideo.Unselect();
            TabButtonGame.Unselect();
            TabButtonControls.Unselect();
            SliderLOD.Unselect();
            SliderLOD.Deactivate();
            SliderQuakeMode.Unselect();
            SliderQuakeMode.Deactivate();
            SliderMaxFPS.Unselect();
            SliderMaxFPS.Deactivate();
            SliderSFXVolume.Unselect();
            SliderSFXVolume.Deactivate();
            SliderMusicVolume.Unselect();
            SliderMusicVolume.Deactivate();
            SliderSoundPanning.Unselect();
            SliderSoundPanning.Deactivate();
            ButtonClose.Unselect();
            ButtonFullscreen.Unselect();
            ButtonVsync.Unselect();
            TabGame.UnselectAll();
            TabControls.UnselectAll();
        }

        /// <summary>
        /// Handles navigation each frame in a fixed order. It checks close requests, tab cycling
        /// and horizontal moves on the tab row and the Close/Reset pair. It then handles vertical
        /// moves into and out of the tab row, vertical moves within the audio/video page, and
        /// finally the fallback to Close.
        /// </summary>
        private void ParseInput()
        {
            // While the controls page waits for a binding press, cancel keys and right click are
            // not used to close. Right click closes even with the console open; the cancel keys
            // and gamepad B close only when the console is inactive.
            if (TabControls.WaitingToButton == null)
                if (GameInput.MousePressed(GameInput.MouseButton.Right) || ((!GameCore.Console.IsActive) && ((_shopMenu.KeyPressed(ShopMenuKeys.CancelAll, true)) || (_shopMenu.KeyPressed(ShopMenuKeys.CancelSelection, true)) || (GameInput.SystemGPButtonPressedAll(Buttons.B)))))
                {
                    // The press is cancelled and the method returns, so no further navigation acts
                    // on it this frame.
                    GameInput.CancelKeyPressed();
                    OnCloseButtonClick(null);
                    return;
                }

            if (TabControls.WaitingToButton == null)
            {
                // Next and previous tab wrap around. Next goes audio/video, game, controls and
                // back to audio/video; previous runs the other way. Click drives SwitchTab through
                // OnTabButtonClick.
                if (_shopMenu.KeyPressed(ShopMenuKeys.NextTab, true))
                {
                    switch (CurrentTab)
                    {
                        case OptionsTabEnum.AudioVideo: TabButtonGame.Click(); TabButtonGame.Select(false); break;
                        case OptionsTabEnum.Game: TabButtonControls.Click(); TabButtonControls.Select(false); break;
                        case OptionsTabEnum.Controls: TabButtonAudioVideo.Click(); TabButtonAudioVideo.Select(false); break;
                    }
                }
                else if (_shopMenu.KeyPressed(ShopMenuKeys.PreviousTab, true))
                {
                    switch (CurrentTab)
                    {
                        case OptionsTabEnum.AudioVideo: TabButtonControls.Click(); TabButtonControls.Select(false); break;
                        case OptionsTabEnum.Game: TabButtonAudioVideo.Click(); TabButtonAudioVideo.Select(false); break;
                        case OptionsTabEnum.Controls: TabButtonGame.Click(); TabButtonGame.Select(false); break;
                    }
                }

                //MOVE LEFT
                if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveLeft) == true)
                {
                    //tab buttons
                    if (TabButtonGame.IsSelected == true)
                    {
                        // Left and right step along the tab row without wrapping: audio/video has
                        // no left neighbour and controls no right one. The two-button row of Reset
                        // and Close toggles between its members in both directions.
                        TabButtonGame.Unselect();
                        TabButtonAudioVideo.Select(true);
                    }
                    else
                        if (TabButtonControls.IsSelected == true)
                        {
                            TabButtonControls.Unselect();
                            TabButtonGame.Select(true);
                        }
                        else
                            if (ButtonClose.IsSelected == true)
                            {
                                ButtonClose.Unselect();
                                ButtonReset.Select(true);
                            }
                            else
                                if (ButtonReset.IsSelected == true)
                                {
                                    ButtonReset.Unselect();
                                    ButtonClose.Select(true);
                                }
                }
                else
                    //MOVE RIGHT
                    if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveRight) == true)
                    {
                        //tab buttons
                        if (TabButtonAudioVideo.IsSelected == true)
                        {
                            TabButtonAudioVideo.Unselect();
                            TabButtonGame.Select(true);
                        }
                        else
                            if (TabButtonGame.IsSelected == true)
                            {
                                TabButtonGame.Unselect();
                                TabButtonControls.Select(true);
                            }
                            else
                                if (ButtonReset.IsSelected == true)
                                {
                                    ButtonReset.Unselect();
                                    ButtonClose.Select(true);
                                }
                                else
                                    if (ButtonClose.IsSelected == true)
                                    {
                                        ButtonClose.Unselect();
                                        ButtonReset.Select(true);
                                    }

                    }
                    else
                        //MOVE DOWN
                        if (CursorTabButton != null && _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown) == true)
                        {
                            // Down from the tab row clears tab focus and enters the current page
                            // at its first item. That is the SFX slider, the game page's first
                            // player-controls button, or the controls page's current controller
                            // button.
                            TabButtonGame.Unselect();
                            TabButtonAudioVideo.Unselect();
                            TabButtonControls.Unselect();

                            switch (CurrentTab)
                            {
                                case OptionsTabEnum.AudioVideo: SliderSFXVolume.Select(); break;
                                case OptionsTabEnum.Game: TabGame.SelectPlayerControlsButton(0); break;
                                case OptionsTabEnum.Controls: TabControls.CurrentControllerButton.Select(); break;
                            }

                            // Cancelling the press keeps the audio/video handling below from
                            // acting on the same Down. With the SFX slider selected, that handling
                            // would otherwise step on to the music slider.
                            _shopMenu.ShopInput.CancelKeyPressed();
                        }
                        else
                            //MOVE UP
                            if (CursorTabButton != null && _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveUp) == true)
                            {
                                // Up from the tab row wraps to the bottom buttons: the left-hand
                                // audio/video tab goes to the left-hand Reset, and the other tabs
                                // go to Close. The press is then cancelled, so the audio/video
                                // handling below does not continue from Close or Reset up to
                                // vsync.
                                if (CursorTabButton == TabButtonAudioVideo)
                                    ButtonReset.Select(true);
                                else
                                    ButtonClose.Select(true);

                                TabButtonGame.Unselect();
                                TabButtonAudioVideo.Unselect();
                                TabButtonControls.Unselect();

                                _shopMenu.ShopInput.CancelKeyPressed();
                            }
                            else
                                if (ButtonReset.IsSelected == true && _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown) == true)
                                {
                                    // Down from the bottom buttons wraps to the tab row, choosing
                                    // the outer tab on the same side: Reset goes to the
                                    // audio/video tab and Close to the controls tab.
                                    ButtonReset.Unselect();
                                    TabButtonAudioVideo.Select(true);
                                }
                                else
                                    if (ButtonClose.IsSelected == true && _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown) == true)
                                    {
                                        ButtonClose.Unselect();
                                        TabButtonControls.Select(true);
                                    }
            }

            // Only the audio/video page has vertical navigation in this method.
            switch (CurrentTab)
            {
                case OptionsTabEnum.AudioVideo:
                    // Up walks the page from bottom to top. Close or Reset goes to vsync, vsync to
                    // fullscreen, and fullscreen to max FPS. It then climbs through the sliders to
                    // SFX, and from SFX to the audio/video tab.
                    if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveUp) == true)
                    {
                        //MOVE UP
                        if (ButtonClose.IsSelected == true || ButtonReset.IsSelected == true)
                        {
                            ButtonClose.Unselect();
                            ButtonReset.Unselect();
                            ButtonVsync.Select();
                        }
                        else
                            if (ButtonVsync.IsSelected == true)
                            {
                                ButtonVsync.Unselect();
                                ButtonFullscreen.Select();
                            }
                            else
                                if (ButtonFullscreen.IsSelected == true)
                                {
                                    ButtonFullscreen.Unselect();
                                    SliderMaxFPS.Select();
                                }
                                else if (SliderLOD.IsActivated == false && SliderSFXVolume.IsActivated == false && SliderMusicVolume.IsActivated == false && SliderQuakeMode.IsActivated == false && SliderMaxFPS.IsActivated == false && SliderSoundPanning.IsActivated == false)
                                {
                                    // Slider-to-slider moves happen only while no slider is
                                    // activated. The switch and bottom-button moves above are not
                                    // held back by this check.
                                    if (SliderMaxFPS.IsSelected == true)
                                    {
                                        SliderMaxFPS.Unselect();
                                        SliderQuakeMode.Select();
                                    }
                                    else
                                        if (SliderQuakeMode.IsSelected == true)
                                        {
                                            SliderQuakeMode.Unselect();
                                            SliderLOD.Select();
                                        }
                                        else
                                            if (SliderLOD.IsSelected == true)
                                            {
                                                SliderLOD.Unselect();
                                                SliderSoundPanning.Select();
                                            }
                                            else
                                                if (SliderSoundPanning.IsSelected == true)
                                                {
                                                    SliderSoundPanning.Unselect();
                                                    SliderMusicVolume.Select();
                                                }
                                                else
                                                    if (SliderMusicVolume.IsSelected == true)
                                                    {
                                                        SliderMusicVolume.Unselect();
                                                        SliderSFXVolume.Select();
                                                    }
                                                    else
                                                        if (SliderSFXVolume.IsSelected == true)
                                                        {
                                                            SliderSFXVolume.Unselect();
                                                            TabButtonAudioVideo.Select(true);
                                                        }
                                }
                    }
                    else
                        //MOVE DOWN
                        if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown) == true)
                        {
                            // Down is the reverse walk: from SFX through the sliders to max FPS,
                            // then to fullscreen, vsync and finally Close. While a slider is
                            // activated, only the switch moves apply.
                            if (ButtonFullscreen.IsSelected == true)
                            {
                                ButtonFullscreen.Unselect();
                                ButtonVsync.Select();
                            }
                            else
                                if (ButtonVsync.IsSelected == true)
                                {
                                    ButtonVsync.Unselect();
                                    ButtonClose.Select(true);
                                }
                                else if (SliderLOD.IsActivated == false && SliderQuakeMode.IsActivated == false && SliderSFXVolume.IsActivated == false &&
                                        SliderMusicVolume.IsActivated == false && SliderMaxFPS.IsActivated == false && SliderSoundPanning.IsActivated == false)
                                {
                                    if (SliderSFXVolume.IsSelected == true)
                                    {
                                        SliderSFXVolume.Unselect();
                                        SliderMusicVolume.Select();
                                    }
                                    else
                                        if (SliderMusicVolume.IsSelected == true)
                                        {
                                            SliderMusicVolume.Unselect();
                                            SliderSoundPanning.Select();
                                        }
                                        else
                                            if (SliderSoundPanning.IsSelected == true)
                                            {
                                                SliderSoundPanning.Unselect();
                                                SliderLOD.Select();
                                            }
                                            else
                                                if (SliderLOD.IsSelected == true)
                                                {
                                                    SliderLOD.Unselect();
                                                    SliderQuakeMode.Select();
                                                }
                                                else
                                                    if (SliderQuakeMode.IsSelected == true)
                                                    {
                                                        SliderQuakeMode.Unselect();
                                                        SliderMaxFPS.Select();
                                                    }
                                                    else
                                                        if (SliderMaxFPS.IsSelected == true)
                                                        {
                                                            SliderMaxFPS.Unselect();
                                                            ButtonFullscreen.Select();
                                                        }
                                }
                        }
                    break;
            }

            // Fallback for any direction press: if no widget on any page ended up selected, focus
            // goes to Close. On the audio/video page with the keyboard, this is where the first
            // arrow press after Show lands.
            if (_shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveUp) == true || _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveDown) == true ||
                _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveLeft) == true || _shopMenu.ShopInput.KeyPressed(ShopMenuKeys.MoveRight) == true)
            {
                if (IsAnyItemSelected() == false)
                    ButtonClose.Select(true);
            }
        }

        /// <summary>
        /// Each frame runs the level-state check and ParseInput. It then updates the tab buttons,
        /// the current page, the two switch captions and the bottom buttons.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            if (GameCore.IsShopMenuEnabled == false)
            {
                // In a level, while the in-level popup is Visible, this dialog sets itself Hidden
                // and skips the rest of the frame. While that popup is in any state other than
                // Visible or Hidden, this dialog's alpha is forced to 255.
                if (GameJnG.PopupMenuInLevel.State == ShopMenuState.Visible)
                {
                    State = ShopMenuState.Hidden;
                    return;
                }
                else
                    if (GameJnG.PopupMenuInLevel.State != ShopMenuState.Hidden)
                        _alpha = 255;
            }

            // Input runs before the widget updates, so focus changes made here are seen by the
            // widgets in the same frame.
            ParseInput();

            TabButtonAudioVideo.Update(elapsedTime);
            TabButtonGame.Update(elapsedTime);
            TabButtonControls.Update(elapsedTime);

            switch (CurrentTab)
            {
                case OptionsTabEnum.AudioVideo: UpdateAudioVideoTab(elapsedTime); break;
                case OptionsTabEnum.Game: TabGame.Update(elapsedTime); break;
                case OptionsTabEnum.Controls: TabControls.Update(elapsedTime); break;
            }

            // The captions are rebuilt every frame, so they follow Options whichever code changed
            // fullscreen or vsync.
            SetFullscreenButtonCaption();
            SetVsyncButtonCaption();
            
            // The bottom buttons take the dialog's Color each frame, so they share its tint and
            // alpha.
            ButtonClose.Color = Color;
            ButtonClose.Update(elapsedTime);
            ButtonReset.Color = Color;
            ButtonReset.Update(elapsedTime);
        }

        /// <summary>
        /// Audio/video counterpart of TabGame.Draw; Draw calls it only for that page.
        /// </summary>
        public void DrawAudioVideoTab()
        {
            SliderMusicVolume.Draw();
            SliderSFXVolume.Draw();
            SliderSoundPanning.Draw();
            SliderLOD.Draw();
            SliderQuakeMode.Draw();
            SliderMaxFPS.Draw();
            ButtonFullscreen.Draw();
            ButtonVsync.Draw();
        }

        /// <summary>
        /// Draws the panel, tab buttons, bottom buttons and current page in one batch begun with
        /// true. Any warning text is then drawn in a separate batch begun with false, on
        /// SpriteBatchNoLight.
        /// </summary>
        public override void Draw()
        {
            _shopMenu.SpriteBatchBegin(true);
            base.Draw();

            TabButtonGame.Draw();
            TabButtonAudioVideo.Draw();
            TabButtonControls.Draw();

            ButtonClose.Draw();
            ButtonReset.Draw();

            switch (CurrentTab)
            {
                case OptionsTabEnum.AudioVideo: DrawAudioVideoTab(); break;
                case OptionsTabEnum.Game: TabGame.Draw(); break;
                case OptionsTabEnum.Controls: TabControls.Draw(); break;
            }

            _shopMenu.SpriteBatchEnd(true);

            if (_showControllerUnpluggedMessage == true)
            {
                _shopMenu.SpriteBatchBegin(false);
                // The warning is red and centred at X 960, 400 units above the dialog, which is Y
                // 40 with Show's position. Its alpha comes from the dialog's Color, so it fades
                // with the dialog.
                _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchNoLight, TextBundle.GetText("controls_controller_unplugged"), 960, Position.Y - 400, Vector2.One, new Color(255, 0, 0), TextAlign.Center, 0, Color.A / 255.0f, -1, BlendModeEnum.Normal);
                _shopMenu.SpriteBatchEnd(false);
            }

            // In a level, light maps are switched off on both light effects after the dialog has
            // drawn.
            if (GameCore.IsShopMenuEnabled == false)
            {
                GameCore.EffectLightBasic.SetLightMaps(false);
                GameCore.EffectLight.SetLightMaps(false);
            }
        }
    }
}
