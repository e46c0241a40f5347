/*
 * Plays level_1 in the running game on its thread, steering the hero, camera and objects directly
 * and stepping frames until each expected state shows. Each test notes the error line count first
 * and starts the level through StartLevel. It then checks level and profile state and leaves
 * through EndMission or BackToMainMenu, so the next test again begins at the main menu. StartLevel
 * handles both the route straight into the level and the detour through the shop. Object finds a
 * live object of the main layer by id.
 */
using System.Collections.Generic;
using System.Linq;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;

namespace Game.Tests
{
    /// <summary>Playing level_1: loading, a kill, the finish and a failure.</summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture _game;

        public LevelTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void TheFirstLevelLoadsBehindTheLoadingScreenAndItsHeroSpawns()
        {
            int errors = _game.ErrorLines().Count;
            // Clicks the main menu's first button and waits for the loading screen. StartLevel
            // then finds the main menu gone and only waits for play to begin.
            _game.Do(() => Priv.Get<List<Button>>(GameJnG.MainMenu, "_buttonList")[0].Click());
            _game.Until(() => GameJnG.LoadingScreen.State == MissionScreenStateEnum.Visible, 300);
            StartLevel();
            _game.Do(() =>
            {
                GameLevel level = GameCore.GameLevel;
                Assert.Equal("level_1", level.LevelData.Id);
                // The layers are expected in this order.
                Assert.Equal(new[] { "sky", "hills", "main" }, level.LayerList.Select(l => l.Id));
                Assert.Contains(level.MainLayer.GameObjectList, o => o.Id == "l1_boss");
                Hero hero = GameJnG.HeroList[0];
                Assert.Same(level.MainLayer, hero.MyObject.MyLayer);
                Assert.NotNull(hero.MyObject.RigidBody);
                Assert.Equal(3, hero.MaxBombCount);
                level.Camera.AddQuake(100);
            });
            // The shake keeps the 1080-high view inside the level as it swings up and down.
            for (int i = 0; i < 30; i++)
            {
                _game.Frames(1);
                // On each of the 30 frames, the camera position minus its quake offset must stay
                // between 0 and the level height less 1080.
                _game.Do(() => Assert.InRange(GameCore.GameLevel.Camera.Position.Y - GameCore.GameLevel.Camera.QuakeOffset.Y,
                    0, GameCore.GameLevel.Size.Y - 1080));
            }
            Assert.Empty(_game.ErrorLines().Skip(errors));
            // Leaving the mission returns to the main menu for the next test.
            EndMission();
        }

        [Fact]
        public void HeroShotKillsADroneAndAddsItsScore()
        {
            int errors = _game.ErrorLines().Count;
            StartLevel();
            GameObject drone = null;
            // The lambda assigns drone as a side effect. It waits for an activated drone whose
            // screen X is under 1700.
            _game.Until(() => (drone = GameCore.GameLevel.MainLayer.GameObjectList.FirstOrDefault(o => o.Id == "l1_drone" && o.IsActivated && o.VirtualScreenPosition.X < 1700)) != null, 300);
            int score = _game.Get(() => GameJnG.LevelScore);
            Hero hero = _game.Get(() => GameJnG.HeroList[0]);
            // The condition runs once per frame on the game thread, so the hero is lined up and
            // fires on each frame for up to 200 frames.
            _game.Until(() =>
            {
                // The pilot holds the ship level with the drone and keeps the gun firing.
                hero.MyObject.SetPosition(hero.MyObject.Position.X, drone.WorldPosition.Y);
                hero.GetSlot(HeroSlotEnum.front_gun).Item.Activate();
                return drone.IsKilled;
            }, 200);
            _game.Do(() =>
            {
                Assert.Equal("shot_start", drone.LastHittingObject.Id);
                // The score must have risen by at least 100 since the drone was found.
                Assert.True(GameJnG.LevelScore >= score + 100);
                Assert.True(GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountAirEnemy] >= 1);
                Assert.True(GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.FiredShots] >= 1);
            });
            Assert.Empty(_game.ErrorLines().Skip(errors));
            EndMission();
        }

        [Fact]
        public void FinishingTheLevelSavesAndAddsItsCashAndScoreAndTheDebriefingShowsTheFindsProfitAndDamage()
        {
            int errors = _game.ErrorLines().Count;
            StartLevel();
            Assert.True(Steamworks.SteamUserStats.GetAchievement("ACH_SECRET_ALL", out bool allSecrets) && !allSecrets);
            // The ship flies through a cash crate, the secret spot and the hitchhiker, then shoots
            // at the wall.
            Hero hero = _game.Get(() => GameJnG.HeroList[0]);
            foreach (string id in new[] { "l1_cash", "l1_secret", "l1_hitchhiker", "l1_wall" })
            {
                GameObject find = _game.Get(() => Object(id));
                // Puts the camera 1200 to the left of the target's X before the hero is moved
                // there.
                _game.Do(() => GameCore.GameLevel.Camera.Position.X = find.Position.X - 1200);
                _game.Until(() =>
                {
                    // The wall is shot at from 500 to its left, at height 830; the other targets
                    // are touched by placing the hero on them.
                    hero.MyObject.SetPosition(id == "l1_wall" ? new Microsoft.Xna.Framework.Vector2(find.Position.X - 500, 830) : find.Position);
                    hero.GetSlot(HeroSlotEnum.front_gun).Item.Activate();
                    // The wall counts as done once any damage is caused, without it being
                    // destroyed.
                    return find.IsKilled || (id == "l1_wall" && GameJnG.AchievementManager.DamageCaused > 0);
                }, 200);
            }
            string savePath = System.IO.Path.Combine(_game.UserDir, "save", "save_1.jsg");
            var started = System.DateTime.Now.AddSeconds(-1);
            int cash = _game.Get(() => GameJnG.Cash), total = _game.Get(() => TotalStats.Score);
            // first is true when the level has no stats or no campaign finish yet; the null from
            // ?. compared with true also gives true.
            bool first = _game.Get(() => GameJnG.GetLevelStatsForLevel(GameCore.GameLevel)?.FinishCountInCampaign > 0) != true;
            // The boss's death makes the level's finish object.
            _game.Do(() => Object("l1_boss").Kill());
            // The kill must raise the level score to at least 5000.
            Assert.True(_game.Get(() => GameJnG.LevelScore) >= 5000);
            _game.Until(() => GameJnG.MissionCompletedScreen.State == MissionScreenStateEnum.Visible, 900);
            _game.Do(() =>
            {
                // A first finish pays the whole score on the board as cash and score, a later one
                // what beats the level's record.
                var stats = Priv.Get<LevelCompletedStat[]>(GameJnG.MissionCompletedScreen, "_statArray");
                int shown = (int)stats[(int)LevelCompletedStatEnum.Score].TargetValue;
                // Example: a shown score of 6000 against a record of 5500 gives 500, and a shown
                // score below the record gives 0. On a first finish the gain is the whole 6000.
                int gain = first ? shown : System.Math.Max(0, shown - (int)stats[(int)LevelCompletedStatEnum.TopScore].TargetValue);
                Assert.True(shown >= 5000);
                // One cash find and one secret were flown through above.
                Assert.Equal(1, stats[(int)LevelCompletedStatEnum.Cash].TargetValue);
                Assert.Equal(1, stats[(int)LevelCompletedStatEnum.SecretCount].TargetValue);
                Assert.True(stats[(int)LevelCompletedStatEnum.DamageCaused].TargetValue > 0);
                Assert.Equal(1, GameJnG.LevelStatsDictionary["level_1"].GetValidFindCount("hitchhiker"));
                Assert.True(Steamworks.SteamUserStats.GetAchievement("ACH_SECRET_ALL", out bool found) && found);
                Assert.Equal(cash + gain, GameJnG.Cash);
                Assert.Equal(total + gain, TotalStats.Score);
                Assert.True(GameJnG.LevelStatsDictionary["level_1"].FinishCountInCampaign >= 1);
                // The save file must have been written after started, which was taken a second
                // before the finish.
                Assert.True(System.IO.File.GetLastWriteTime(savePath) > started);
                Assert.True(Steamworks.SteamUserStats.GetStat("STAT_LEVEL_WIN", out int wins) && wins >= 1);
                // Any key leaves the debriefing.
                GameJnG.MissionCompletedScreen.Hide();
            });
            // Hiding the debriefing leads into level_1_outro, which is waited for up to 600
            // frames.
            _game.Until(() => GameCore.GameLevel.Id == "level_1_outro", 600);
            Assert.Empty(_game.ErrorLines().Skip(errors));
            BackToMainMenu();
        }

        [Fact]
        public void LosingAllHeroesShowsTheFailureScreenAndRestartsAtTheCheckpoint()
        {
            int errors = _game.ErrorLines().Count;
            StartLevel();
            // The turret dies before the checkpoint, a drone after it; the scroll is moved on to the
            // checkpoint flag, which saves when it passes mid-screen.
            _game.Do(() => Object("l1_turret").Kill());
            _game.Do(() => GameCore.GameLevel.Camera.Position.X = 2600);
            // Waits up to 100 frames for the checkpoint to record its save.
            _game.Until(() => GameJnG.CheckpointInfo.IsSaved, 100);
            int atCheckpoint = _game.Get(() => GameJnG.CheckpointInfo.LevelScore);
            _game.Do(() => Object("l1_drone").Kill());
            // The drone killed after the checkpoint raises the score beyond the saved value.
            Assert.True(_game.Get(() => GameJnG.LevelScore) > atCheckpoint);
            _game.Do(() => GameJnG.HeroList[0].MyObject.Kill());
            _game.Until(() => GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Visible, 300);
            // Any key leaves the failure screen.
            _game.Do(() => GameJnG.MissionFailedScreen.Hide());
            // The restart is marked by the screen being gone and the hero being alive again.
            _game.Until(() => GameJnG.MissionFailedScreen.State == MissionScreenStateEnum.Hidden && GameJnG.HeroList[0].IsAlive, 300);
            _game.Do(() =>
            {
                // The restart is a screen before the flag, with the score and kills it saved.
                Assert.InRange(GameCore.GameLevel.Camera.Position.X, 2540, 2700);
                Assert.True(atCheckpoint >= 250);
                // The drone's points are gone: the score is back to the checkpoint value.
                Assert.Equal(atCheckpoint, GameJnG.LevelScore);
                int groundKills = GameJnG.AchievementManager.LevelAchievedCountArray[(int)AchievementCountTypeEnum.KillCountGroundEnemy];
                // Ground kills match the count that the checkpoint stored.
                Assert.Equal(GameJnG.CheckpointInfo.AchievedCountArray[(int)AchievementCountTypeEnum.KillCountGroundEnemy], groundKills);
                Assert.True(groundKills >= 1);
            });
            Assert.Empty(_game.ErrorLines().Skip(errors));
            EndMission();
        }

        /// <summary>Main menu Continue; on a profile past its first try that leads to the shop,
        /// where the mission screen's Start level button is used.</summary>
        private void StartLevel()
        {
            // Clicks only while the main menu is up, so the method also works after a test has
            // already clicked the button.
            _game.Do(() => { if (GameCore.IsMainMenuEnabled) Priv.Get<List<Button>>(GameJnG.MainMenu, "_buttonList")[0].Click(); });
            _game.Until(() => IsPlaying() || GameJnG.ShopMenu.State == ShopMenuState.Visible, 900);
            // On the shop route, hiding the shop with level_1's data starts that level.
            if (_game.Get(() => GameJnG.ShopMenu.State == ShopMenuState.Visible))
            {
                _game.Do(() => GameJnG.ShopMenu.Hide(false, GameJnG.Campaign.GetLevelData("level_1")));
                _game.Until(IsPlaying, 900);
            }
        }

        private static bool IsPlaying()
        {
            // Play counts only with level_1 loaded, no menu or shop open, the loading screen
            // hidden and the first hero alive.
            return GameCore.GameLevel.Id == "level_1" && !GameCore.IsMainMenuEnabled && !GameCore.IsShopMenuEnabled
                && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden && GameJnG.HeroList[0].IsAlive;
        }

        /// <summary>In-level menu End mission, Yes; then, from the shop, End campaign.</summary>
        private void EndMission()
        {
            _game.Do(() =>
            {
                // The popup is shown first, then End mission and its Yes button are clicked, in
                // that order, in one game-thread call.
                GameJnG.PopupMenuInLevel.Show();
                GameJnG.PopupMenuInLevel.ButtonEndMission.Click();
                Priv.Get<Button>(GameJnG.PopupMenuInLevel, "_buttonYes").Click();
            });
            BackToMainMenu();
        }

        private void BackToMainMenu()
        {
            _game.Until(() => GameCore.IsMainMenuEnabled || GameJnG.ShopMenu.State == ShopMenuState.Visible, 900);
            // From the shop, Hide(true, null) is the End campaign step.
            _game.Do(() => { if (GameCore.IsShopMenuEnabled) GameJnG.ShopMenu.Hide(true, null); });
            // Also waits for the loading screen to hide, so the next test starts from an idle main
            // menu.
            _game.Until(() => GameCore.IsMainMenuEnabled && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden, 900);
        }

        private static GameObject Object(string id)
        {
            // First throws when no live object has the id, failing the test at that point.
            return GameCore.GameLevel.MainLayer.GameObjectList.First(o => o.Id == id && !o.IsKilled);
        }
    }
}
