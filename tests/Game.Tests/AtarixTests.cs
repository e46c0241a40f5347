using System.Linq;
using Steamworks;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using SyreVel.Menu.Atarix;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Atarix handheld from the shop's cargo: Tetrix and the crate hack.</summary>
    [Collection("Game")]
    public class AtarixTests
    {
        private readonly GameFixture _game;

        public AtarixTests(GameFixture game)
        {
            _game = game;
        }

        private static ShopMenu Shop => GameJnG.ShopMenu;
        private static Atarix Handheld => GameJnG.ShopMenu.Atarix;
        private static AtarixTetrix Tetrix => GameJnG.ShopMenu.Atarix.ContentTetrix;

        /// <summary>What a locked crate holds (its get_item line).</summary>
        private static readonly string[] Inside = { "weapon/start", "bomb/start", "device/energy_barrier" };

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// A fresh profile entering the shop the way a Hardcore start does (the loading screen
        /// fades to the shop), buys the given items into the cargo with the
        /// info TV's Buy button, runs the body, then ends the campaign back to the main menu.
        /// </summary>
        private void InShopWith(string[] itemIds, System.Action<HeroItem[]> body)
        {
            _game.Do(() =>
            {
                GameJnG.RestartHeroProfiles();
                GameJnG.MainMenu.SetState(MainMenuStateEnum.Hidden);
                GameJnG.LoadingScreen.Show(null, true);
            });
            try
            {
                _game.Until(() => Shop.State == ShopMenuState.Visible, 900);
                var items = itemIds.Select(id =>
                {
                    // The offer lists each item once; a rebuild (as the I key does) restocks it.
                    var item = _game.Get(() =>
                    {
                        GameJnG.ShopOffer.Build(GameJnG.StageNumber, 999999);
                        return GameJnG.ShopOffer.ItemList.First(i => i.Data.Id == id);
                    });
                    _game.Do(() => Shop.PanelShop.ClickToSlot(Shop.PanelShop.GetSlotIndex(item)));
                    _game.Frames(1);
                    _game.Do(() => Priv.Get<Button>(Shop.PanelInfo, "_buttonBuy").Click());
                    Assert.Equal(ItemPlaceEnum.InCargo, _game.Get(() => item.Place));
                    return item;
                }).ToArray();
                body(items);
            }
            finally
            {
                // End campaign, Yes.
                _game.Do(() => Shop.Hide(true, null));
                _game.Until(() => GameJnG.MainMenu.State == MainMenuStateEnum.Visible && GameCore.IsMainMenuEnabled, 900);
            }
        }

        /// <summary>Selects the cargo item and presses the info TV's action button on it.</summary>
        private void DoAction(HeroItem item)
        {
            _game.Do(() =>
            {
                Shop.PanelCargo.SelectItem(item);
                Priv.Get<Button>(Shop.PanelInfo, "_buttonAction").Click();
            });
            _game.Until(() => Handheld.State == AtarixStateEnum.Visible, 120);
        }

        private void SwitchOff()
        {
            _game.Do(() => Handheld.ButtonQuit.Press());
            _game.Until(() => Handheld.State == AtarixStateEnum.Hidden, 120);
        }

        private static AtarixTetrix.TetrixStateEnum TetrixStateNow() => Priv.Get<AtarixTetrix.TetrixStateEnum>(Tetrix, "_tetrixState");

        private AtarixTetrix.TetrixStateEnum TetrixState => _game.Get(TetrixStateNow);

        /// <summary>Opens the console from its cargo item and starts Tetrix from both menus.</summary>
        private void StartTetrix(HeroItem atarix)
        {
            DoAction(atarix);
            Assert.Same(_game.Get(() => Handheld.ContentMainMenu), _game.Get(() => Handheld.CurrentContent));
            _game.Do(() => Handheld.ButtonAction.Press());
            Assert.Same(_game.Get(() => Tetrix), _game.Get(() => Handheld.CurrentContent));
            Assert.Equal(AtarixTetrix.TetrixStateEnum.Menu, TetrixState);
            _game.Do(() => Handheld.ButtonAction.Press());
            Assert.Equal(AtarixTetrix.TetrixStateEnum.Game, TetrixState);
        }

        /// <summary>Fills the gap of the bottom row of level 0, and waits for the row to go for 12 points.</summary>
        private void ClearBottomRow()
        {
            int[,] pit = _game.Get(() => Priv.Get<int[,]>(Tetrix, "_pit"));
            int before = _game.Get(() => Priv.Get<int>(Tetrix, "_score"));
            _game.Do(() => Assert.Equal(-1, pit[30, 10]));
            _game.Do(() => pit[30, 10] = 99);
            _game.Until(() => Priv.Get<int>(Tetrix, "_score") != before, 120);
            Assert.Equal(before + 12, _game.Get(() => Priv.Get<int>(Tetrix, "_score")));
        }

        [Fact]
        public void TetrixClearsLinesForPointsMovesOnALevelAndAFullWellEndsTheGame()
        {
            int errors = _game.ErrorLines().Count;
            InShopWith(new[] { "other/atarix" }, items =>
            {
                StartTetrix(items[0]);
                int[,] pit = _game.Get(() => Priv.Get<int[,]>(Tetrix, "_pit"));
                // Level 0 of ui/tetrix_level.txt: its bottom rows have a gap in column 10.
                Assert.Equal((0, 11), _game.Get(() => (pit[30, 0], pit[30, 11])));
                ClearBottomRow();
                // The row above moved down in its place, and the top row came in empty.
                Assert.Equal((0, -1, -1), _game.Get(() => (pit[30, 0], pit[30, 10], pit[0, 0])));

                // With the last square of the level gone, level 1 comes in for 1000 points.
                int score = _game.Get(() => Priv.Get<int>(Tetrix, "_score"));
                _game.Do(() =>
                {
                    for (int row = 0; row < 31; row++)
                        for (int col = 0; col < 12; col++)
                            pit[row, col] = -1;
                });
                _game.Until(() => Tetrix.CurrentLevelNumber == 1 && TetrixStateNow() == AtarixTetrix.TetrixStateEnum.Game, 300);
                pit = _game.Get(() => Priv.Get<int[,]>(Tetrix, "_pit"));
                Assert.Equal((score + 1000, 5, -1), _game.Get(() => (Priv.Get<int>(Tetrix, "_score"), pit[30, 0], pit[30, 5])));

                // Stack landed squares up to the top, each row short of one square.
                _game.Do(() =>
                {
                    for (int row = 0; row < 28; row++)
                        for (int col = 0; col < 11; col++)
                            pit[row, col] = 99;
                });
                _game.Until(() => TetrixStateNow() == AtarixTetrix.TetrixStateEnum.GameOver, 300);
                _game.Do(() => Handheld.ButtonAction.Press());
                Assert.Equal(AtarixTetrix.TetrixStateEnum.Menu, TetrixState);
                _game.Do(() => Handheld.ButtonQuit.Press());
                Assert.Same(_game.Get(() => Handheld.ContentMainMenu), _game.Get(() => Handheld.CurrentContent));
                SwitchOff();
            });
            // Nothing on the console's path logs an error (the shop's own sounds are not its business).
            Assert.DoesNotContain(_game.ErrorLines().Skip(errors), l => !l.Contains("sound 'menu_"));
        }

        [Fact]
        public void TetrixBestScoreGoesToTheBoardAndTenThousandUnlocksTheAchievement()
        {
            InShopWith(new[] { "other/atarix" }, items =>
            {
                StartTetrix(items[0]);
                _game.Do(() => SetField(Tetrix, "_score", 9990));
                ClearBottomRow();
                Assert.True(_game.Get(() => SteamUserStats.GetAchievement("ACH_TETRIX_SCORE", out bool a) && a));

                // Off in mid-game goes back to the Tetrix menu: the score is uploaded, the board downloaded.
                _game.Do(() => { Tetrix.LeaderBoardEntryList = null; Handheld.ButtonQuit.Press(); });
                Assert.Equal(AtarixTetrix.TetrixStateEnum.Menu, TetrixState);
                _game.Until(() => Tetrix.LeaderBoardEntryList != null, 30);
                _game.Do(() =>
                {
                    Assert.Equal(10002, Tetrix.TopScore);
                    Assert.InRange(Tetrix.LeaderBoardEntryList.Count, 1, 10);
                    Assert.Equal(10002, Tetrix.LeaderBoardEntryList.Single(e => e.IsMyUser).Score);
                });
                _game.Do(() => { Handheld.ButtonQuit.Press(); GameJnG.LockAchievement(GameAchievementEnum.ACH_TETRIX_SCORE); });
                SwitchOff();
            });
        }

        [Fact]
        public void WonHackUnlocksTheCrateAndALostOneLeavesDebris()
        {
            InShopWith(new[] { "other/atarix", "other/crate_locked", "other/crate_locked" }, items =>
            {
                AtarixTron tron = _game.Get(() => Handheld.ContentTron);
                int unlocks = _game.Get(() => TotalStats.CargoUnlockCount);
                int chance = _game.Get(() => GameJnG.AtarixAutoHackChance);
                int place = _game.Get(() => items[1].CargoIndex);

                // Play, then the snake eats the five points.
                DoAction(items[1]);
                Assert.Same(tron, _game.Get(() => Handheld.CurrentContent));
                _game.Do(() => Handheld.ButtonAction.Press());
                Assert.Equal(AtarixTron.TronStateEnum.Play, _game.Get(() => tron.TronState));
                _game.Do(() =>
                {
                    foreach (var point in Priv.Get<System.Collections.Generic.List<TronRect>>(tron, "_pointList").ToList())
                        tron.RemovePoint(point);
                    Assert.Equal(AtarixTron.TronStateEnum.Win, tron.TronState);
                    Assert.Contains(GameJnG.Cargo.GetItem(place).Data.Id, Inside);
                    Assert.DoesNotContain(items[1], GameJnG.Cargo.Items.Values);
                    Assert.Equal(unlocks + 1, TotalStats.CargoUnlockCount);
                    Assert.True(SteamUserStats.GetStat("STAT_CARGO_UNLOCK", out int stat) && stat == TotalStats.CargoUnlockCount);
                    Assert.Equal(chance + 10, GameJnG.AtarixAutoHackChance);
                });
                _game.Do(() => Handheld.ButtonAction.Press());
                _game.Until(() => Handheld.State == AtarixStateEnum.Hidden, 120);

                // Play, then off in mid-game: the crate breaks.
                place = _game.Get(() => items[2].CargoIndex);
                DoAction(items[2]);
                _game.Do(() => Handheld.ButtonAction.Press());
                _game.Do(() => Handheld.ButtonQuit.Press());
                _game.Do(() =>
                {
                    Assert.Equal(AtarixTron.TronStateEnum.Fail, tron.TronState);
                    Assert.Equal("other/crate_debris", GameJnG.Cargo.GetItem(place).Data.Id);
                    Assert.Equal(unlocks + 1, TotalStats.CargoUnlockCount);
                });
                SwitchOff();
            });
        }

        [Fact]
        public void AutoHackRollsAgainstTheHackChance()
        {
            InShopWith(new[] { "other/atarix", "other/crate_locked", "other/crate_locked" }, items =>
            {
                AtarixTron tron = _game.Get(() => Handheld.ContentTron);
                foreach (var (crate, chance, won) in new[] { (items[1], 100, true), (items[2], 0, false) })
                {
                    int place = _game.Get(() => crate.CargoIndex);
                    _game.Do(() => GameJnG.AtarixAutoHackChance = chance);
                    DoAction(crate);
                    // At full chance the menu starts on Auto-hack; otherwise step down to it.
                    if (!won)
                        _game.Do(() => Handheld.ButtonDown.Press());
                    _game.Do(() => Handheld.ButtonAction.Press());
                    Assert.Equal(AtarixTron.TronStateEnum.AutoHacking, _game.Get(() => tron.TronState));
                    _game.Until(() => tron.TronState != AtarixTron.TronStateEnum.AutoHacking, 300);
                    _game.Do(() =>
                    {
                        Assert.Equal(won ? AtarixTron.TronStateEnum.Win : AtarixTron.TronStateEnum.Fail, tron.TronState);
                        string id = GameJnG.Cargo.GetItem(place).Data.Id;
                        Assert.True(won ? Inside.Contains(id) : id == "other/crate_debris", id);
                        Assert.Equal(chance, GameJnG.AtarixAutoHackChance);
                    });
                    SwitchOff();
                }
            });
        }
    }
}
