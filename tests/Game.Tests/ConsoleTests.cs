/*
 * Checks the debug console's answers and effects. Each test feeds lines through Run, which runs
 * them on the game thread through the fixture and collects the answer lines. The test then asserts
 * on that text and on the game state the command changed: cheat flags, cash, options, language
 * texts and screenshots. Tests that change state put it back in a finally block, and some end by
 * checking that no error line was logged after the constructor counted them.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;
using Xunit;

namespace Game.Tests
{
    // The debug console: lines go through the console's own batch entry,
    // the path the ini `console =` lines take, and are parsed as if typed and run with Enter.
    [Collection("Game")]
    public class ConsoleTests
    {
        private readonly GameFixture _game;
        private readonly int _errors;

        public ConsoleTests(GameFixture game)
        {
            _game = game;
            // The fixture's error log is shared across tests, so this count marks where this
            // test's own lines begin. The final checks skip that many lines before asserting that
            // none are left.
            _errors = game.ErrorLines().Count;
        }

        /// <summary>Runs one console line; returns the console's answer lines after its echo.</summary>
        private string[] Run(string line)
        {
            return _game.Get(() =>
            {
                var console = GameCore.Console;
                // The batch is cleared before the line is added and again after it runs, so only
                // this line runs here and nothing stays queued for a later DoBatch.
                console.ClearAll();
                console.ClearBatch();
                console.AddBatchCommand(line);
                console.DoBatch();
                console.ClearBatch();
                // The answers are read by reflection from the console's private message list,
                // taking each message's Text field. Everything up to and including the first line
                // starting with "~ " plus the command is dropped. For example, Run("campaign")
                // drops lines through "~ campaign" and returns the lines after it.
                return Priv.Get<IList>(console, "_messageList").Cast<object>()
                    .Select(m => (string)m.GetType().GetField("Text").GetValue(m))
                    .SkipWhile(t => !t.StartsWith("~ " + line)).Skip(1).ToArray();
            });
        }

        private void Restore(Action action)
        {
            // After the test's own undo, Restore always clears the cheater mark and master mode,
            // since commands such as cheat_no_heat and i_have_the_power set them.
            _game.Do(() => { action(); GameJnG.SetCheater(false); Options.MasterOfTheUniverse = false; });
        }

        [Fact]
        public void CheatSetsItsFlagAndMarksTheCheaterTurningItOffKeepsTheMark()
        {
            try
            {
                Assert.Equal(new[] { "- Cheat no heat = True" }, Run("cheat_no_heat"));
                Assert.True(_game.Get(() => Cheat.NoHeat && GameJnG.IsCheater));

                Assert.Equal(new[] { "- Cheat no heat = False" }, Run("cheat_no_heat 0"));
                Assert.True(_game.Get(() => !Cheat.NoHeat && GameJnG.IsCheater));

                // The short alias needs master mode.
                Run("cheat_no_damage");
                Assert.True(_game.Get(() => Cheat.NoDamage));
                // If "cd 0" ran, it would turn NoDamage off, so the flag still being true shows
                // the alias was refused.
                Assert.StartsWith("! Unknown command", Run("cd 0").Single());
                Assert.True(_game.Get(() => Cheat.NoDamage));
            }
            finally
            {
                Restore(() => { Cheat.NoHeat = false; Cheat.NoDamage = false; });
            }
            Assert.Empty(_game.ErrorLines().Skip(_errors));
        }

        [Fact]
        public void BeRichIsFunnySetsCashAndABadAmountOnlyShowsIt()
        {
            int cash = _game.Get(() => GameJnG.Cash);
            try
            {
                Assert.Equal(new[] { "- be_rich_is_funny = 500" }, Run("be_rich_is_funny 500"));
                Assert.True(_game.Get(() => GameJnG.Cash == 500 && GameJnG.IsCheater));

                // The mark is cleared first so the next check shows that a non-numeric amount does
                // not mark the cheater. The answer still prints the cash of 500 set above.
                _game.Do(() => GameJnG.SetCheater(false));
                Assert.Equal(new[] { "- be_rich_is_funny = 500" }, Run("be_rich_is_funny lots"));
                Assert.False(_game.Get(() => GameJnG.IsCheater));
            }
            finally
            {
                Restore(() => GameJnG.Cash = cash);
            }
        }

        [Fact]
        public void MasterOnlyCommandIsUnknownWithoutMasterModeAndRunsWithIt()
        {
            Color color = _game.Get(() => Options.BgrColor);
            try
            {
                // Without master mode, bgr and campaign both get the unknown-command answer, and
                // the background colour is left as it was.
                Assert.Equal(new[] { "! Unknown command: bgr 10,20,30" }, Run("bgr 10,20,30"));
                Assert.Equal(new[] { "! Unknown command: campaign" }, Run("campaign"));
                Assert.Equal(color, _game.Get(() => Options.BgrColor));

                // This turns master mode on. From then on, bgr parses "10,20,30" into the
                // background colour, and a value with only two parts gets the usage line instead.
                Assert.Equal(new[] { "- I have the POWER!" }, Run("i_have_the_power 1"));
                Assert.Equal(new[] { "- bgr = 10, 20, 30" }, Run("bgr 10,20,30"));
                Assert.Equal(new Color(10, 20, 30), _game.Get(() => Options.BgrColor));
                Assert.Equal(new[] { "- wrong params. Usage: bgr = R,G,B" }, Run("bgr 1,2"));
                // The campaign listing runs on a fresh profile too, before any level stats exist.
                Assert.Contains("- --- CAMPAIGN ---", Run("campaign"));
            }
            finally
            {
                Restore(() => Options.BgrColor = color);
            }
            Assert.Empty(_game.ErrorLines().Skip(_errors));
        }

        [Fact]
        public void LanguageDeGivesAGermanTextForEveryEnglishKey()
        {
            // The private static text dictionary of TextBundle is fetched once by reflection, and
            // its keys are read after switching to de and again after switching to en.
            var texts = (System.Collections.Generic.Dictionary<string, string>)typeof(TextBundle)
                .GetField("_dictionary", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            try
            {
                Run("language de");
                string[] german = _game.Get(() => texts.Keys.ToArray());
                Assert.Equal("Zurueck", _game.Get(() => TextBundle.GetText("button_back")));
                // Only a backslash-u with four hex digits is an escape; other text stays as written.
                Assert.Equal("C:\\users \u00e9", TextBundle.Decoder("C:\\users \\u00e9"));
                Run("language en");
                // After switching back to en, no English key may be missing from the German key
                // set read earlier. This is how the test checks that German covers every English
                // key.
                Assert.Empty(_game.Get(() => texts.Keys.Except(german).ToArray()));
            }
            finally
            {
                // Switching to English again here keeps a failed assertion from leaving later
                // tests with German texts.
                Run("language en");
            }
        }

        [Fact]
        public void UnknownCommandIsAnsweredAsSuch()
        {
            // The answer repeats the line as typed, keeping its case.
            Assert.Equal(new[] { "! Unknown command: Fly_Me 2" }, Run("Fly_Me 2"));
            // "vsync=1" is one word, so it is no command either.
            Assert.Equal(new[] { "! Unknown command: vsync=1" }, Run("vsync=1"));
        }

        [Fact]
        public void IniConsoleLinesAreQueuedAndRunAfterLoading()
        {
            string ini = Path.Combine(_game.UserDir, "console_test.ini");
            File.WriteAllText(ini, "console = i_have_the_power 1\nconsole = hit_effect = 40\n");
            float hitEffect = _game.Get(() => Options.HitEffectFactor);
            try
            {
                _game.Do(() => Options.Load(ini));
                // Loading the ini only queues its console lines, so master mode stays off until
                // DoBatch runs them.
                Assert.False(_game.Get(() => Options.MasterOfTheUniverse));
                _game.Do(() => { GameCore.Console.DoBatch(); GameCore.Console.ClearBatch(); });
                // The ini's hit_effect = 40 ends up as 0.4f, so the value is taken as a
                // percentage.
                Assert.True(_game.Get(() => Options.MasterOfTheUniverse && Options.HitEffectFactor == 0.4f));
            }
            finally
            {
                Restore(() => Options.HitEffectFactor = hitEffect);
                File.Delete(ini);
            }
        }

        [Fact]
        public void ScreenshotKeyWritesTheNumberedPngAndAdvancesTheNumber()
        {
            string dir = Path.Combine(_game.UserDir, "shots");
            Directory.CreateDirectory(dir);
            string oldDir = _game.Get(() => Options.SShotDir);
            // The directory and number are saved here so the finally block can put them back for
            // later tests.
            int oldNumber = _game.Get(() => Options.SShotNumber);
            try
            {
                _game.Do(() => { Options.SShotDir = dir; Options.SShotNumber = 7; });
                _game.Frames(1);
                _game.Do(() => _game.Game.TakeScreenshot());
                // With SShotNumber at 7, the file is named jng_shot_007.png, with the number
                // padded to three digits. Its first four bytes must be 0x89 followed by "PNG", the
                // start of the PNG signature.
                byte[] png = File.ReadAllBytes(Path.Combine(dir, "jng_shot_007.png"));
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
                Assert.Equal(8, _game.Get(() => Options.SShotNumber));
            }
            finally
            {
                _game.Do(() => { Options.SShotDir = oldDir; Options.SShotNumber = oldNumber; });
                Directory.Delete(dir, true);
            }
            Assert.Empty(_game.ErrorLines().Skip(_errors));
        }
    }
}
