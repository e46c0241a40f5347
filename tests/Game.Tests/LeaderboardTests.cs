/*
 * Drives the running game's Steam-linked features on the game thread: a won level's score on the
 * leaderboard screen, an empty board, which profiles upload a top score, stats that only rise,
 * achievements and medals. Most tests read the game log, either comparing error line counts before
 * and after or counting lines that contain a marker text. AsCurrentProfile sets the save version
 * and game mode that uploads depend on, then restores them and the cheater flag, so one test's
 * changes do not carry into the next test of the shared game.
 */
using System.IO;
using System.Linq;
using Steamworks;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;

namespace Game.Tests
{
    /// <summary>Leaderboards, achievements, medals and Steam stats, with Steam up.</summary>
    [Collection("Game")]
    public class LeaderboardTests
    {
        private readonly GameFixture _game;

        public LeaderboardTests(GameFixture game)
        {
            _game = game;
        }

        private int LogCount(string text)
        {
            // Counts every log line that contains the text, not only error lines. The shared
            // read/write mode lets the log be read while it is still open for writing.
            using (var stream = new FileStream(Path.Combine(_game.UserDir, "!game_log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split('\n').Count(l => l.Contains(text));
        }

        /// <summary>Runs the action as a Standard profile of the current save version, then puts both back.</summary>
        private void AsCurrentProfile(System.Action action)
        {
            var (version, mode) = _game.Get(() => (GameJnG.SaveGameVersion, GameJnG.GameMode));
            _game.Do(() => { GameJnG.SaveGameVersion = SaveGame.SAVE_GAME_VERSION; GameJnG.GameMode = GameModeEnum.Standard; });
            // The finally block restores version and mode and clears the cheater flag, even when
            // an assertion inside the action throws.
            try { action(); }
            finally { _game.Do(() => { GameJnG.SaveGameVersion = version; GameJnG.GameMode = mode; GameJnG.SetCheater(false); }); }
        }

        [Fact]
        public void WonLevelScoreComesBackOnTheLeaderboardWithItsDetails()
        {
            int errors = _game.ErrorLines().Count;
            AsCurrentProfile(() =>
            {
                // The level-result path of a won level: totals, medals, stats and the top-score upload.
                _game.Do(() => { GameJnG.LevelScore = 4321; GameJnG.ConfirmTakenLevelValues(); GameJnG.ClearLevelAchievedValues(); });
                _game.Frames(3);
                _game.Do(() => Priv.Get<Button>(GameJnG.MainMenu, "_buttonLeaderboards").Click());
                ScreenLeaderboard screen = _game.Get(() => GameJnG.MainMenu.ScreenLeaderboard);
                // Waits up to 300 frames for the screen to be visible and for MyEntry to have the
                // object that the checks below read.
                _game.Until(() => screen.State == ScreenLeaderBoardStateEnum.Visible && screen.MyEntry.MyObject != null, 300);
                _game.Do(() =>
                {
                    Hero hero = GameJnG.HeroList[0];
                    // Single fails unless exactly one row belongs to the current user.
                    LeaderboardEntry entry = screen.EntryList.Single(e => e.IsMyUser);
                    Assert.InRange(screen.EntryList.Count, 1, 10);
                    Assert.Equal(TotalStats.Score, entry.Score);
                    Assert.Equal((GameJnG.PlayerCount, GameJnG.Difficulty, GameJnG.StageNumber), (entry.PlayerCount, entry.Difficulty, entry.StageNumber));
                    Assert.Equal((hero.PlayerName, hero.FaceNumber), (entry.Player1.MyHero.PlayerName, entry.Player1.MyHero.FaceNumber));
                    Assert.NotNull(entry.Player1.MyHero.MyObject);
                    Assert.Equal(entry.Rank, screen.MyEntry.Rank);

                    // The Steam stat must equal the local total of won levels.
                    SteamUserStats.GetStat("STAT_LEVEL_WIN", out int wins);
                    Assert.Equal(TotalStats.LevelWinCount, wins);
                    Priv.Get<Button>(screen, "_buttonExit").Click();
                });
                // Waiting for Hidden returns the game to the main menu before the next test.
                _game.Until(() => screen.State == ScreenLeaderBoardStateEnum.Hidden, 300);
            });
            // Any error line logged during the test fails it.
            Assert.Equal(errors, _game.ErrorLines().Count);
        }

        [Fact]
        public void BoardWithNoEntriesShowsEmpty()
        {
            int errors = _game.ErrorLines().Count;
            AsCurrentProfile(() =>
            {
                ScreenLeaderboard screen = _game.Get(() => GameJnG.MainMenu.ScreenLeaderboard);
                _game.Do(() => Priv.Get<Button>(GameJnG.MainMenu, "_buttonLeaderboards").Click());
                _game.Until(() => screen.State == ScreenLeaderBoardStateEnum.Visible, 300);
                // No test plays Hardcore with two pilots, so that board stays empty.
                _game.Do(() => Priv.Get<Button>(screen, "_buttonHardcore2").Click());
                // Three frames let the board change begin before the wait for Visible starts
                // again.
                _game.Frames(3);
                _game.Until(() => screen.State == ScreenLeaderBoardStateEnum.Visible, 300);
                _game.Do(() =>
                {
                    Assert.Empty(screen.EntryList);
                    Assert.Null(screen.MyEntry.MyObject);
                    Priv.Get<Button>(screen, "_buttonExit").Click();
                });
                _game.Until(() => screen.State == ScreenLeaderBoardStateEnum.Hidden, 300);
            });
            Assert.Equal(errors, _game.ErrorLines().Count);
        }

        [Theory]
        [InlineData("none", 1)]
        [InlineData("cheater", 0)]
        [InlineData("old save", 0)]
        [InlineData("tetrix", 0)]
        public void TopScoreIsUploadedExceptForCheatersOldSavesAndTetrix(string profile, int uploads)
        {
            // The marker text counted in the log; each matching line is taken as one upload.
            const string uploaded = "LeaderboardScoreUploaded]";
            int before = LogCount(uploaded);
            AsCurrentProfile(() =>
            {
                _game.Do(() =>
                {
                    GameJnG.SetCheater(profile == "cheater");
                    // Version 1 makes the save version differ from SAVE_GAME_VERSION.
                    if (profile == "old save") GameJnG.SaveGameVersion = 1;
                    if (profile == "tetrix") GameJnG.GameMode = GameModeEnum.Tetrix;
                    // What a won level and a won hack call once the totals are in.
                    GameCore.SteamManager.SetAndStoreAll();
                });
                _game.Frames(3);
            });
            // Only the none case expects one new marker line; the cheater, old save and Tetrix
            // cases expect none.
            Assert.Equal(before + uploads, LogCount(uploaded));
        }

        [Fact]
        public void SteamStatsOnlyRiseAndTheSteamCommandListsThem()
        {
            int score = _game.Get(() => TotalStats.Score);
            // Stores 777777, then 5, then restores the real score locally. The check below shows
            // that the later, lower value did not replace the higher one.
            _game.Do(() => { TotalStats.Score = 777777; GameCore.SteamManager.SetAndStoreAll(); TotalStats.Score = 5; GameCore.SteamManager.SetAndStoreAll(); TotalStats.Score = score; });
            _game.Frames(3);
            _game.Do(() =>
            {
                SteamUserStats.GetStat("STAT_SCORE", out int stat);
                Assert.True(stat >= 777777, stat.ToString());
                // The steam console command runs as a one-line batch, and its listing is written
                // to the log, where a STAT_SCORE line is searched for.
                GameCore.Console.AddBatchCommand("steam");
                GameCore.Console.DoBatch();
                GameCore.Console.ClearBatch();
            });
            Assert.True(LogCount("  - STAT_SCORE: ") > 0);
        }

        [Fact]
        public void AchievementUnlocksOnceAndIsRefusedForACheaterUnlessMaster()
        {
            var id = GameAchievementEnum.ACH_DRUNKEN_MASTER;
            string stored = $"Steam achievement '{id}' stored.";
            bool master = _game.Get(() => Options.MasterOfTheUniverse);
            // Locking first gives a known starting state, and the count of stored messages is
            // taken after that.
            _game.Do(() => GameJnG.LockAchievement(id));
            _game.Frames(3);
            int storedBefore = LogCount(stored);
            try
            {
                // A cheater without MasterOfTheUniverse is refused, so the achievement stays
                // unset.
                _game.Do(() => { Options.MasterOfTheUniverse = false; GameJnG.SetCheater(true); GameJnG.UnlockAchievement(id); });
                _game.Frames(3);
                Assert.False(_game.Get(() => SteamUserStats.GetAchievement(id.ToString(), out bool a) && a));

                _game.Do(() => { Options.MasterOfTheUniverse = true; GameJnG.UnlockAchievement(id); });
                // There are three unlock calls in all, but only one new stored line is expected,
                // so a repeated unlock is not stored again.
                _game.Do(() => { Options.MasterOfTheUniverse = master; GameJnG.SetCheater(false); GameJnG.UnlockAchievement(id); });
                _game.Frames(3);
                Assert.True(_game.Get(() => SteamUserStats.GetAchievement(id.ToString(), out bool a) && a));
                Assert.Equal(storedBefore + 1, LogCount(stored));
            }
            finally
            {
                // Restores the master option and clears the cheater flag whatever the outcome.
                _game.Do(() => { Options.MasterOfTheUniverse = master; GameJnG.SetCheater(false); });
            }
        }

        [Fact]
        public void AchievementWithSteamOffGoesToTheLocalTableOnly()
        {
            var id = GameAchievementEnum.ACH_CARNAGE_TV_MAX;
            try
            {
                _game.Do(() =>
                {
                    // With UseSteam off, the unlock must set the local table entry and leave the
                    // Steam achievement unset.
                    Options.UseSteam = false;
                    TotalStats.GameAchievementDictionary[id].IsAchieved = false;
                    GameJnG.UnlockAchievement(id);
                    Assert.True(TotalStats.GameAchievementDictionary[id].IsAchieved);
                    Assert.False(SteamUserStats.GetAchievement(id.ToString(), out bool a) && a);
                });
            }
            finally
            {
                // Turns UseSteam back on and resets the entry to not achieved.
                _game.Do(() => { Options.UseSteam = true; TotalStats.GameAchievementDictionary[id].IsAchieved = false; });
            }
        }

        [Fact]
        public void MedalBecomesACargoItemOnceAndIsRefusedForACheater()
        {
            _game.Do(() =>
            {
                var medal = HeroMedalEnum.MEDAL_KILL_MAN_LEVEL;
                // The cargo item id is built from the medal's numeric enum value.
                string itemId = $"medal/medal_{(int)medal}";
                Assert.Equal(0, TotalStats.GetMedalCount(medal));

                GameJnG.SetCheater(true);
                // A medal achieved as a cheater leaves the count at zero.
                GameJnG.AchievementManager.AchieveMedal(medal);
                GameJnG.SetCheater(false);
                Assert.Equal(0, TotalStats.GetMedalCount(medal));

                GameJnG.AchievementManager.AchieveMedal(medal);
                GameJnG.AchievementManager.AchieveMedal(medal);
                Assert.Equal(2, TotalStats.GetMedalCount(medal));
                // Two medals are counted, but there is only one cargo item with that id.
                Assert.Single(GameJnG.Cargo.Items.Values, item => item.Data.Id == itemId);
                GameJnG.ClearLevelAchievedValues();
            });
        }
    }
}
