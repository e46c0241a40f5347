/*
 * Creates, loads and deletes save profiles through the main menu's profile selector and new-game
 * wizard. Each result is checked in both the save and the steam_cloud folders under the fixture's
 * user directory. KeyOnSlot drives the selector: it sets the selector's private highlighted index,
 * fakes a frame where one key went down, and calls the selector's Update itself. Each test records
 * Options.SaveGameNumber first and calls Restore at the end, because the active profile is static
 * state shared across the Game collection. The tests use slots 4 and 5 and delete every save they
 * write.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;

namespace Game.Tests
{
    // Profiles from the main menu: the Choose profile screen, the new-game wizard, saving and
    // loading (Steam is up in the fixture, so saves also go to the stand-in's cloud folder).
    [Collection("Game")]
    public class ProfileTests
    {
        private readonly GameFixture _game;

        private static ProfileSelector Selector => GameJnG.MainMenu.ProfileSelector;
        private static NewGameWizard Wizard => GameJnG.MainMenu.NewGameWizard;
        /// <summary>
        /// Read by reflection on each use, so it returns whatever dialog the selector's field holds
        /// at that moment.
        /// </summary>
        private static YesNoDialog DeleteDialog => Priv.Get<YesNoDialog>(Selector, "_yesNoDeleteProfile");

        public ProfileTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// Slot n maps to save_n.jsg; for example, slot 4 is save/save_4.jsg locally and
        /// steam_cloud/save_4.jsg in the cloud folder. Tests check these files directly rather than
        /// asking SaveGame.
        /// </summary>
        private string LocalSave(int n) => Path.Combine(_game.UserDir, "save", "save_" + n + ".jsg");
        private string CloudSave(int n) => Path.Combine(_game.UserDir, "steam_cloud", "save_" + n + ".jsg");

        /// <summary>Puts the selector's highlight on a slot and runs its update in a frame where only this key went down.</summary>
        private static void KeyOnSlot(int slot, Keys key)
        {
            // The private index counts from 0 while slots count from 1. Slot 4 becomes index 3,
            // and the 0 that CloseSelector passes becomes -1.
            typeof(ProfileSelector).GetField("_selectedProfile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Selector, slot - 1);
            var flags = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(GameInput).GetField("_lastKeyboardState", flags).SetValue(null, new KeyboardState());
            typeof(GameInput).GetField("_keyboardState", flags).SetValue(null, new KeyboardState(key));
            GameJnG.ShopMenu.OnlyOneKeyPressedProtection = false;
            Selector.Update(0f);
            // Called after Update so the faked key is cancelled before the game thread's next
            // frame reads input.
            GameInput.CancelKeyPressed();
        }

        private void OpenSelector()
        {
            // The selector may still be open from an earlier step, so the Choose profile button is
            // clicked only when the selector is Hidden.
            if (_game.Get(() => Selector.State == ProfileSelectorStateEnum.Hidden))
                _game.Do(() => Priv.Get<Button>(GameJnG.MainMenu, "_buttonChooseProfile").Click());
            _game.Until(() => Selector.State == ProfileSelectorStateEnum.Visible, 300);
        }

        private void CloseSelector()
        {
            // Escape closes the selector whichever slot is highlighted, so slot 0 is passed.
            _game.Do(() => KeyOnSlot(0, Keys.Escape));
            _game.Until(() => Selector.State == ProfileSelectorStateEnum.Hidden, 300);
        }

        /// <summary>Select on an empty slot, then the wizard's pages: mode, Next, the pilot's name, Create.</summary>
        private void CreateProfile(int slot, GameModeEnum mode, string name)
        {
            OpenSelector();
            _game.Do(() => KeyOnSlot(slot, Keys.Enter));
            _game.Until(() => Wizard.State == NewGameWizard.WizardStateEnum.NewGameDialog, 300);
            _game.Do(() =>
            {
                var modeButton = Priv.Get<SwitchButton>(Wizard.NewGameDialog, "_buttonGameMode");
                // Each click moves the game mode on once. The loop clicks until Wizard.GameMode
                // equals the wanted mode.
                while (Wizard.GameMode != mode)
                    Priv.Get<SwitchButton.OnEventHandler>(modeButton, "OnClick")(modeButton);
                Priv.Get<Button>(Wizard.NewGameDialog, "_buttonNext").Click();
                // The name is written straight into the dialog. OK is clicked two frames later, in
                // a separate Do.
                Wizard.NewPlayerDialog1.HeroName = name;
            });
            _game.Frames(2);
            _game.Do(() => Priv.Get<Button>(Wizard.NewPlayerDialog1, "_buttonOK").Click());
            // Once the wizard is Hidden, the new profile is the active one. The first test checks
            // this as SaveGameNumber 5.
            _game.Until(() => Wizard.State == NewGameWizard.WizardStateEnum.Hidden, 300);
        }

        /// <summary>Delete on a saved slot, then Yes; the save goes once the slot's animation ends.</summary>
        private void DeleteProfile(int slot)
        {
            _game.Do(() => KeyOnSlot(slot, Keys.Delete));
            _game.Until(() => DeleteDialog.State == ShopMenuState.Visible, 100);
            _game.Do(() => Priv.Get<Button>(DeleteDialog, "_buttonYes").Click());
            // Waits, with a limit of 600, until the local file is gone and the selector's pending
            // _saveGameInfoToDelete has cleared.
            _game.Until(() => !File.Exists(LocalSave(slot)) && Priv.Get<SaveGameInfo>(Selector, "_saveGameInfoToDelete") == null, 600);
        }

        /// <summary>Gives back the profile the fixture had before the test.</summary>
        private void Restore(int number)
        {
            _game.Do(() =>
            {
                // Load is called with true. If it fails, for example because the slot has no save,
                // default values are made instead. Both numbers are then set so the game and the
                // options agree.
                if (!SaveGame.Load(number, true))
                    SaveGame.CreateDefaultValues();
                Options.SaveGameNumber = GameJnG.SaveGameNumber = number;
            });
        }

        [Fact]
        public void SelectingASavedSlotLoadsItAndDeleteRemovesItLocallyAndInTheCloud()
        {
            int before = _game.Get(() => Options.SaveGameNumber);
            int errors = _game.ErrorLines().Count;
            CreateProfile(4, GameModeEnum.Standard, "Alpha");
            CreateProfile(5, GameModeEnum.HardCore, "Bravo");
            // The last wizard run, for slot 5, is the active profile.
            Assert.Equal(5, _game.Get(() => GameJnG.SaveGameNumber));

            // Enter on a saved slot loads that save and closes the selector.
            _game.Do(() => KeyOnSlot(4, Keys.Enter));
            _game.Until(() => Selector.State == ProfileSelectorStateEnum.Hidden, 300);
            _game.Do(() =>
            {
                Assert.Equal(4, GameJnG.SaveGameNumber);
                Assert.Equal(4, Options.SaveGameNumber);
                Assert.Equal("Alpha", GameJnG.HeroList.Single().PlayerName);
                // The profile was just created in Standard mode, so 5000 is that mode's starting
                // cash.
                Assert.Equal(5000, GameJnG.Cash);
            });

            // Deleting the active slot leaves no active slot; the other slot keeps its save.
            OpenSelector();
            DeleteProfile(4);
            Assert.False(File.Exists(CloudSave(4)));
            Assert.True(File.Exists(LocalSave(5)));
            // Deleting the active slot 4 sets both the game's and the options' save numbers to 0.
            Assert.Equal(0, _game.Get(() => GameJnG.SaveGameNumber));
            Assert.Equal(0, _game.Get(() => Options.SaveGameNumber));
            DeleteProfile(5);
            Assert.False(File.Exists(CloudSave(5)));
            CloseSelector();

            Assert.Equal(errors, _game.ErrorLines().Count);
            Restore(before);
        }

        [Fact]
        public void TheWizardWritesAnEncryptedSaveWithTheModesCashAndTheWelcomeItemAndMakesItActive()
        {
            int before = _game.Get(() => Options.SaveGameNumber);
            int errors = _game.ErrorLines().Count;
            // The name field emptied by the user: the pilot is saved and loaded without a name.
            CreateProfile(5, GameModeEnum.Casual, "");

            // An encrypted save starts with the line JnGeNc. The cloud copy must match the local
            // file byte for byte.
            Assert.Equal("JnGeNc", File.ReadLines(LocalSave(5)).First());
            Assert.Equal(File.ReadAllBytes(LocalSave(5)), File.ReadAllBytes(CloudSave(5)));
            // Index 4 is slot 5, because the selector's entries count from 0, like
            // _selectedProfile.
            Assert.Equal("", _game.Get(() => Selector.GetSaveGameInfo(4).Hero.PlayerName));

            // Esc back to the main menu plays on with the new profile.
            CloseSelector();
            _game.Frames(1);
            _game.Do(() =>
            {
                Assert.Equal(5, Options.SaveGameNumber);
                Assert.Equal(GameModeEnum.Casual, GameJnG.GameMode);
                // A Casual profile starts with 1000 cash and the welcome item at cargo index 0.
                Assert.Equal(1000, GameJnG.Cash);
                Assert.Equal("other/welcome", GameJnG.Cargo.Items[0].Data.Id);
                Assert.Equal("", GameJnG.HeroList.Single().PlayerName);
            });

            OpenSelector();
            DeleteProfile(5);
            CloseSelector();
            Assert.Equal(errors, _game.ErrorLines().Count);
            Restore(before);
        }

        [Fact]
        public void ASaveWrittenToTheCloudLoadsBackCashItemsAndStats()
        {
            int before = _game.Get(() => Options.SaveGameNumber);
            _game.Do(() =>
            {
                // Defaults put the welcome item at cargo key 0. It is moved to key 2 at level 3,
                // so the load must bring back both its position and its level.
                SaveGame.CreateDefaultValues();
                HeroItem welcome = GameJnG.Cargo.Items[0];
                welcome.Level = 3;
                GameJnG.Cargo.Items.Remove(0);
                GameJnG.Cargo.SetItem(2, welcome);
                GameJnG.Cash = 4321;
                TotalStats.Score = 999;
                TotalStats.KillCountAirEnemy = 17;
                GameJnG.LevelStatsDictionary["level_1"] = new LevelStats("level_1") { TotalFinishCount = 2, TopScore = 250 };
                SaveGame.Save(4);

                // With Steam up only the cloud copy is read.
                File.Delete(LocalSave(4));
                // Defaults are set again, so every value checked below must come from the cloud
                // file.
                SaveGame.CreateDefaultValues();
                Assert.True(SaveGame.Load(4, true));

                Assert.Equal(4321, GameJnG.Cash);
                Assert.Equal(999, TotalStats.Score);
                Assert.Equal(17, TotalStats.KillCountAirEnemy);
                Assert.Equal(250, GameJnG.LevelStatsDictionary["level_1"].TopScore);
                Assert.Equal(2, GameJnG.LevelStatsDictionary["level_1"].TotalFinishCount);
                HeroItem item = GameJnG.Cargo.Items.Single().Value;
                Assert.Equal(2, GameJnG.Cargo.Items.Single().Key);
                Assert.Equal(("other/welcome", 3), (item.Data.Id, item.Level));
                Assert.NotNull(GameJnG.HeroList.Single().MyShip);
                // Deleting through SaveGame also removes the cloud file; this is checked off the
                // game thread.
                SaveGame.Delete(4);
            });
            Assert.False(File.Exists(CloudSave(4)));
            Restore(before);
        }
    }
}
