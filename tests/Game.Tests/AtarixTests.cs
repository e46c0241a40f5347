using System.Linq;
using Steamworks;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using SyreVel.Menu.Atarix;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Atarix handheld from the shop's cargo: Tetrix and the crate hack (JOBS.md 3.7e-g).</summary>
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

        private static T Field<T>(object target, string name) => Priv.Get<T>(target, name);

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Goes from the main menu to the shop as a Hardcore profile does, puts the given items into
        /// the cargo, runs the body, then takes the items out and returns to the main menu.
        /// </summary>
        private void InShopWith(string[] itemIds, System.Action<HeroItem[]> body)
        {
            var mode = _game.Get(() => GameJnG.GameMode);
            var cargoBefore = _game.Get(() => GameJnG.Cargo.Items.Values.ToList());
            _game.Do(() => { GameJnG.GameMode = GameModeEnum.HardCore; GameJnG.MainMenu.Hide(); });
            try
            {
                _game.Until(() => Shop.State == ShopMenuState.Visible, 900);
                body(_game.Get(() => itemIds.Select(id =>
                {
                    var item = new HeroItem(GameCore.GetHeroItemData(id));
                    GameJnG.Cargo.SetItem(-1, item);
                    return item;
                }).ToArray()));
            }
            finally
            {
                _game.Do(() =>
                {
                    GameJnG.GameMode = mode;
                    foreach (var item in GameJnG.Cargo.Items.Values.Except(cargoBefore).ToList())
                        GameJnG.Cargo.RemoveItem(item);
                    Shop.Hide(true, null);
                });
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

        private AtarixTetrix.TetrixStateEnum TetrixState => _game.Get(() => Field<AtarixTetrix.TetrixStateEnum>(Tetrix, "_tetrixState"));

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

        /// <summary>Fills the gap the first level leaves in its bottom row, and waits for that row to go.</summary>
        private void ClearBottomRow()
        {
            int[,] pit = _game.Get(() => Field<int[,]>(Tetrix, "_pit"));
            int before = _game.Get(() => Field<int>(Tetrix, "_score"));
            _game.Do(() => Assert.Equal(-1, pit[30, 10]));
            _game.Do(() => pit[30, 10] = 99);
            _game.Until(() => Field<int>(Tetrix, "_score") != before, 120);
            Assert.Equal(before + 12, _game.Get(() => Field<int>(Tetrix, "_score")));
        }

        [Fact]
        public void TetrixClearsAFullLineForPointsAndAFullWellEndsTheGame()
        {
            int errors = _game.ErrorLines().Count;
            InShopWith(new[] { "other/atarix" }, items =>
            {
                StartTetrix(items[0]);
                int[,] pit = _game.Get(() => Field<int[,]>(Tetrix, "_pit"));
                // Level 0 of ui/tetrix_level.txt: its bottom row has a gap in column 10.
                Assert.Equal((0, 11), _game.Get(() => (pit[30, 0], pit[30, 11])));
                ClearBottomRow();
                // The row above moved down in its place (level 0 has a gap in column 2 there).
                Assert.Equal(-1, _game.Get(() => pit[30, 2]));

                // Stack landed squares up to the top, each row short of one square.
                _game.Do(() =>
                {
                    for (int row = 0; row < 28; row++)
                        for (int col = 0; col < 11; col++)
                            pit[row, col] = 99;
                });
                _game.Until(() => Field<AtarixTetrix.TetrixStateEnum>(Tetrix, "_tetrixState") == AtarixTetrix.TetrixStateEnum.GameOver, 300);
                _game.Do(() => Handheld.ButtonAction.Press());
                Assert.Equal(AtarixTetrix.TetrixStateEnum.Menu, TetrixState);
                _game.Do(() => Handheld.ButtonQuit.Press());
                Assert.Same(_game.Get(() => Handheld.ContentMainMenu), _game.Get(() => Handheld.CurrentContent));
                SwitchOff();
            });
            Assert.Equal(errors, _game.ErrorLines().Count);
        }
    }
}
