using System.Collections.Generic;
using System.Linq;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture _game;
        private readonly ITestOutputHelper _out;

        public LevelTests(GameFixture game, ITestOutputHelper output)
        {
            _game = game;
            _out = output;
        }

        /// <summary>Main menu Continue; on a profile past its first try that leads to the shop,
        /// where the mission screen's Start level button is used.</summary>
        private void StartLevel()
        {
            _game.Do(() => Priv.Get<List<Button>>(GameJnG.MainMenu, "_buttonList")[0].Click());
            _game.Until(() => IsPlaying() || GameJnG.ShopMenu.State == ShopMenuState.Visible, 900);
            if (_game.Get(() => GameJnG.ShopMenu.State == ShopMenuState.Visible))
            {
                _game.Do(() => GameJnG.ShopMenu.Hide(false, GameJnG.Campaign.GetLevelData("level_1")));
                _game.Until(IsPlaying, 900);
            }
        }

        private static bool IsPlaying()
        {
            return GameCore.GameLevel.Id == "level_1" && !GameCore.IsMainMenuEnabled && !GameCore.IsShopMenuEnabled
                && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden && GameJnG.HeroList[0].IsAlive;
        }

        /// <summary>In-level menu End mission, Yes; then, from the shop, End campaign.</summary>
        private void EndMission()
        {
            _game.Do(() =>
            {
                GameJnG.PopupMenuInLevel.Show();
                GameJnG.PopupMenuInLevel.ButtonEndMission.Click();
                Priv.Get<Button>(GameJnG.PopupMenuInLevel, "_buttonYes").Click();
            });
            BackToMainMenu();
        }

        private void BackToMainMenu()
        {
            _game.Until(() => GameCore.IsMainMenuEnabled || GameJnG.ShopMenu.State == ShopMenuState.Visible, 900);
            _game.Do(() => { if (GameCore.IsShopMenuEnabled) GameJnG.ShopMenu.Hide(true, null); });
            _game.Until(() => GameCore.IsMainMenuEnabled && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden, 900);
        }

        [Fact]
        public void HeroShotKillsADroneAndAddsItsScore()
        {
            StartLevel();
            GameObject drone = null;
            _game.Until(() => (drone = GameCore.GameLevel.MainLayer.GameObjectList.FirstOrDefault(o => o.Id == "l1_drone" && o.IsActivated && o.VirtualScreenPosition.X < 1700)) != null, 300);
            int score = _game.Get(() => GameJnG.LevelScore);
            Hero hero = _game.Get(() => GameJnG.HeroList[0]);
            _game.Until(() =>
            {
                // The pilot holds the ship level with the drone and keeps the guns firing.
                hero.MyObject.SetPosition(hero.MyObject.Position.X, drone.WorldPosition.Y);
                hero.GetSlot(HeroSlotEnum.front_gun).Item.Activate();
                return drone.IsKilled;
            }, 200);
            _game.Do(() =>
            {
                Assert.Equal(score + 100, GameJnG.LevelScore);
                Assert.Equal(1, GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountAirEnemy]);
                Assert.True(hero.Heat > 0);
            });
            Assert.Empty(_game.ErrorLines());
            EndMission();
        }

        [Fact]
        public void FinishingTheLevelSavesAndAddsItsCashAndScore()
        {
            StartLevel();
            string savePath = System.IO.Path.Combine(_game.UserDir, "save", "save_1.jsg");
            var started = System.DateTime.Now.AddSeconds(-1);
            int cash = _game.Get(() => GameJnG.Cash), total = _game.Get(() => TotalStats.Score);
            // The boss's death makes the level's finish object.
            _game.Do(() => GameCore.GameLevel.MainLayer.GameObjectList.First(o => o.Id == "l1_boss").Kill());
            _game.Until(() => GameJnG.MissionCompletedScreen.State == MissionScreenStateEnum.Visible, 900);
            _game.Do(() =>
            {
                Assert.Equal(5000, GameJnG.LevelScore);
                Assert.Equal(cash + 5000, GameJnG.Cash);
                Assert.Equal(total + 5000, TotalStats.Score);
                Assert.True(GameJnG.LevelStatsDictionary["level_1"].FinishCountInCampaign >= 1);
                Assert.True(System.IO.File.GetLastWriteTime(savePath) > started);
                Assert.True(Steamworks.SteamUserStats.GetStat("STAT_LEVEL_WIN", out int wins) && wins >= 1);
                GameJnG.MissionCompletedScreen.Hide();
            });
            Assert.Empty(_game.ErrorLines());
            BackToMainMenu();
        }

        [Fact]
        public void Scratch()
        {
            StartLevel();
            _game.Do(() =>
            {
                var lvl = GameCore.GameLevel;
                foreach (var layer in lvl.LayerList)
                {
                    _out.WriteLine($"layer {layer.Id} scroll={layer.ScrollFactor} n={layer.GameObjectList.Count}");
                    foreach (var go in layer.GameObjectList.Take(3))
                        _out.WriteLine($"  {go.Id} pos={go.WorldPosition} scale={go.WorldScale} vis={go.VisibilityRect} frame={go.FrameRectangle} tex={go.SpriteRenderer?.Atlas?.Texture?.Width}x{go.SpriteRenderer?.Atlas?.Texture?.Height}");
                }
            });
            EndMission();
        }
    }
}
