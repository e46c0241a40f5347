/*
 * Drives the options popup on the game thread through the fixture: each step runs inside _game.Do,
 * then _game.Until polls, with a limit, until a menu or screen reaches the wanted state. Helpers
 * open the popup with the main menu's options button and close it with its close button. Switch
 * buttons are fired by calling their private OnClick delegate directly. A frame of keyboard input
 * is faked by writing GameInput's private static keyboard fields. The popup, Options and GameInput
 * are static and shared by every test in the Game collection, so each test puts back the values it
 * changed.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using SyreVel.Sound;
using Xunit;

namespace Game.Tests
{
    // The options popup from the main menu, and pause in a level.
    [Collection("Game")]
    public class OptionsTests
    {
        private readonly GameFixture _game;
        /// <summary>
        /// Taken from GameJnG when each test instance is built, so the helpers and assertions in
        /// one test all read the same popup object.
        /// </summary>
        private readonly PopupMenuOptions _popup = GameJnG.PopupMenuOptions;

        public OptionsTests(GameFixture game)
        {
            _game = game;
        }

        private void OpenFromMainMenu()
        {
            _game.Do(() => Priv.Get<Button>(GameJnG.MainMenu, "_buttonOptions").Click());
            // The click runs on the game thread. Until then polls, with a limit of 60, until the
            // popup's State is Visible, so callers act on a popup that is fully shown.
            _game.Until(() => _popup.State == ShopMenuState.Visible, 60);
        }

        private void Close()
        {
            _game.Do(() => _popup.ButtonClose.Click());
            // Waiting for Hidden means a later OpenFromMainMenu starts from a closed popup.
            _game.Until(() => _popup.State == ShopMenuState.Hidden, 60);
        }

        private static void Click(SwitchButton button)
        {
            // Reads the button's private OnClick delegate by reflection and invokes it with the
            // button as its argument, so the handler runs without any mouse input.
            Priv.Get<SwitchButton.OnEventHandler>(button, "OnClick")(button);
        }

        /// <summary>The keyboard as GameInput reads it in a frame where only this key went down.</summary>
        private static void Press(Keys key)
        {
            var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
            // The previous state is empty and the current one holds only the key, so comparing the
            // two shows the key as just pressed. _keyboardKeys gets the same single key.
            typeof(GameInput).GetField("_lastKeyboardState", flags).SetValue(null, new KeyboardState());
            typeof(GameInput).GetField("_keyboardState", flags).SetValue(null, new KeyboardState(key));
            typeof(GameInput).GetField("_keyboardKeys", flags).SetValue(null, new[] { key });
        }

        private static Keys GunsKey()
        {
            // Takes the first code GameInput returns for FireGuns with argument 0. That is the
            // binding the first test expects to find in game.ini as key_guns.0.
            return GameInput.GetKeyCodes(GameInput.KeyTypeEnum.FireGuns, 0)[0];
        }

        [Fact]
        public void AVolumeAndAKeyChangedInThePopupAreInGameIniAfterCloseAndLoadReadsThemBack()
        {
            // Error lines are counted before anything runs, so the last assertion shows that the
            // whole test logged no new ones.
            int errors = _game.ErrorLines().Count;
            OpenFromMainMenu();
            _game.Do(() =>
            {
                _popup.TabButtonAudioVideo.Click();
                _popup.SliderMusicVolume.SetValue(30, true);
                _popup.TabButtonControls.Click();
                // Clicking the FireGuns button of the Keyboard_1 group makes the controls tab wait
                // for a key. Press then supplies K, and Update(0f) takes it, after which
                // WaitingToButton must be null again.
                Click(_popup.TabControls.ControlsButtonArray[(int)ControlsGroupEnum.Keyboard_1][(int)GameInput.KeyTypeEnum.FireGuns]);
                Press(Keys.K);
                _popup.TabControls.Update(0f);
                Assert.Null(_popup.TabControls.WaitingToButton);
            });
            // game.ini is read only after Close has returned and the popup is Hidden.
            Close();

            string ini = File.ReadAllText(Path.Combine(_game.UserDir, "game.ini"));
            Assert.Contains("music_volume = 30", ini);
            // Keys are written as their integer enum value, so the expected text is built from
            // (int)Keys.K.
            Assert.Contains("key_guns.0 = " + (int)Keys.K, ini);
            _game.Do(() =>
            {
                // Defaults are set first, so the values checked after Load must come from game.ini
                // and not from what is still in memory.
                Options.SetDefaultsAudioVideo();
                GameInput.SetDefaultKeyCodes();
                Options.Load(DataUtils.GetGameIniPath());
                // Options.MusicVolume is not kept on the slider's scale. GetNormalVolume turns it
                // back into that scale so it can be compared with 30.
                Assert.Equal(30f, SoundUtils.GetNormalVolume(Options.MusicVolume));
                Assert.Equal(Keys.K, GunsKey());

                // Puts defaults back in memory and pushes the music volume into the sound system,
                // so the level of 30 does not carry on. The game.ini on disk still holds the
                // test's values.
                Options.SetDefaultsAudioVideo();
                GameCore.SoundSystem.MusicVolume = Options.MusicVolume;
                GameInput.SetDefaultKeyCodes();
            });
            Assert.Equal(errors, _game.ErrorLines().Count);
        }

        [Fact]
        public void ResetRestoresTheDefaultsOfTheShownTabOnly()
        {
            OpenFromMainMenu();
            _game.Do(() =>
            {
                // Copied before any Reset, because the Game tab's reset changes the player
                // controllers. The copy is written back at the end.
                var controllers = (GameInput.PlayerControllerEnum[])Options.PlayerController.Clone();
                _popup.TabButtonAudioVideo.Click();
                _popup.SliderSFXVolume.SetValue(10, true);
                _popup.SliderLOD.SetValue(0, true);
                GameInput.SetKeyCode(GameInput.KeyTypeEnum.FireGuns, Keys.K, 0);
                Options.HUDMode = HUDModeEnum.MiniOnly;
                // With the Audio/Video tab shown, Reset brings back SFX volume 50 and level of
                // detail 3. It leaves the HUD mode and the FireGuns key as they were set.
                _popup.ButtonReset.Click();
                Assert.Equal(50, _popup.SliderSFXVolume.Value);
                Assert.Equal(50f, SoundUtils.GetNormalVolume(Options.SoundVolume));
                Assert.Equal(3, Options.LevelOfDetails);
                Assert.Equal(HUDModeEnum.MiniOnly, Options.HUDMode);
                // HUD mode is set back to Both so the Game tab check below starts from Both. One
                // switch click then gives BigOnly.
                Options.HUDMode = HUDModeEnum.Both;
                Assert.Equal(Keys.K, GunsKey());

                _popup.TabButtonControls.Click();
                _popup.ButtonReset.Click();
                // Reset on the Controls tab brings back the default FireGuns key, RightControl.
                Assert.Equal(Keys.RightControl, GunsKey());

                _popup.TabButtonGame.Click();
                Click(Priv.Get<SwitchButton>(_popup.TabGame, "_buttonHUDMode"));
                Assert.Equal(HUDModeEnum.BigOnly, Options.HUDMode);
                _popup.ButtonReset.Click();
                Assert.Equal(HUDModeEnum.Both, Options.HUDMode);
                // No pad is connected here, so both players fall back to the keyboard.
                Assert.Equal(GameInput.PlayerControllerEnum.Keyboard, Options.PlayerController[1]);
                controllers.CopyTo(Options.PlayerController, 0);
            });
            Close();
        }

        [Fact]
        public void AnUnpluggedPadOpensOptionsOnTheGameTabWithTheWarning()
        {
            _game.Do(() =>
            {
                var controller = Options.PlayerController[0];
                Options.PlayerController[0] = GameInput.PlayerControllerEnum.Gamepad;
                Options.GamePadNumber[0] = 0;
                // Player 0 uses gamepad 0, and its connected flag is set to true. With these,
                // CheckControlerUnplugged(true) must open the popup on the Game tab with the
                // unplugged message flag set.
                GameJnG.IsControllerConnected[0] = true;
                GameJnG.CheckControlerUnplugged(true);
                Assert.NotEqual(ShopMenuState.Hidden, _popup.State);
                Assert.Equal(OptionsTabEnum.Game, _popup.CurrentTab);
                Assert.True(Priv.Get<bool>(_popup, "_showControllerUnpluggedMessage"));
                Options.PlayerController[0] = controller;
                Options.GamePadNumber[0] = -1;
            });
            Close();
        }

        [Fact]
        public void PauseStopsLevelTimeCapsTheFrameRateAndResumes()
        {
            // What Continue does on a first try: the menu fades out and campaign level 1 loads.
            _game.Do(() => GameJnG.MainMenu.Hide());
            // The limit of 600 covers the menu fade and the level load. The menu is disabled and
            // the loading screen is Hidden once the level runs.
            _game.Until(() => !GameCore.IsMainMenuEnabled && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden, 600);
            _game.Frames(3);
            // The timer is read through Get so the read happens on the game thread. Three frames
            // later it must be larger.
            float time = _game.Get(() => GameCore.GameLevel.Timer);
            _game.Frames(3);
            Assert.True(_game.Get(() => GameCore.GameLevel.Timer) > time);

            _game.Do(() => _game.Game.Pause(true));
            time = _game.Get(() => GameCore.GameLevel.Timer);
            _game.Frames(3);
            Assert.Equal(time, _game.Get(() => GameCore.GameLevel.Timer));
            // While the game is paused, MaxFPS reads 30. After unpausing it is back to
            // Options.MaxFPS and the timer moves again.
            Assert.Equal(30, _game.Get(() => _game.Game.MaxFPS));

            _game.Do(() => _game.Game.Pause(false));
            _game.Frames(3);
            Assert.True(_game.Get(() => GameCore.GameLevel.Timer) > time);
            Assert.Equal(Options.MaxFPS, _game.Get(() => _game.Game.MaxFPS));

            // End mission, Yes: back to the main menu on a first try.
            _game.Do(() => Priv.Get<Button>(GameJnG.PopupMenuInLevel, "_buttonYes").Click());
            _game.Until(() => GameCore.IsMainMenuEnabled && GameJnG.MainMenu.State == MainMenuStateEnum.Visible, 600);
        }
    }
}
