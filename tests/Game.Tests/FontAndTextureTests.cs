/*
 * Runs on the game thread through DoWithoutErrors. It tests the bitmap font loader against a small
 * test font (metadata, glyph bounds, kerning, page texture and text measuring). It also tests word
 * wrapping of an over-long word, and a texture cache of capacity two that hands back shared
 * textures and disposes the ones it drops. TestData adds the error-checking wrapper over the
 * fixture and resolves data files relative to the calling source file.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.Font.BMFont;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class FontAndTextureTests
    {
        private readonly GameFixture _game;

        public FontAndTextureTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void BMFontLoadsCharactersKerningAndPageAndMeasuresText()
        {
            _game.DoWithoutErrors(() =>
            {
                var font = new BMFont();
                font.LoadFromFile(TestData.Path("font/test.fnt"));
                Assert.Equal("Test Face", font.FamilyName);
                Assert.Equal(2, font.Characters.Count);
                Assert.Equal(new Rectangle(10, 0, 10, 12), font['V'].Bounds);
                Assert.Equal(-2, font.GetKerning('A', 'V'));
                // Kerning goes one way only: the pair A then V has -2, and the reverse pair has
                // none.
                Assert.Equal(0, font.GetKerning('V', 'A'));
                // The page file is taken relative to the .fnt's folder and loaded.
                Assert.Equal(TestData.Path("font/test_0.png"), font.Pages[0].FileName);
                Assert.Equal(32, Assert.Single(font.TextureList).Width);
                // A = 11, V = 10, kerned A-V -2; a line is lineHeight (18) high.
                Assert.Equal(new Vector2(19, 18), font.MeasureFont("AV"));
                // V then A has no kerning, so the first line is 10 + 11 = 21 wide. The second
                // line, A, is 11 wide, and two lines make 2 × 18 = 36.
                Assert.Equal(new Vector2(21, 36), font.MeasureFont("VA\nA"));
            });
        }

        [Fact]
        public void WrapWriteWritesAWordWiderThanTheLineOnALineOfItsOwn()
        {
            _game.DoWithoutErrors(() =>
            {
                var font = new BMFont();
                font.LoadFromFile(TestData.Path("font/test.fnt"));
                using (var batch = new SpriteBatch(GameCore.GraphicsDeviceStatic))
                {
                    batch.Begin();
                    // "AAAA" is 44 pixels wide, more than the 20-pixel line.
                    var lines = Task.Run(() => font.WrapWrite(batch, "AAAA", 0, 0, 20, Vector2.One));
                    Assert.True(lines.Wait(5000));
                    Assert.Equal(1, lines.Result);
                    batch.End();
                }
            });
        }

        [Fact]
        public void TextureCacheSharesALoadedTextureAndDropsTheLeastRecentlyUsed()
        {
            _game.DoWithoutErrors(() =>
            {
                var cache = new TextureCache(2);
                var a = cache.Load(TestData.Path("tex/a.png"));
                var b = cache.Load(TestData.Path("tex/b.png"));
                Assert.Same(a, cache.Load(TestData.Path("tex/a.png")));
                // b is now the oldest, so a third texture drops and disposes it.
                var c = cache.Load(TestData.Path("tex/c.png"));
                Assert.True(b.IsDisposed);
                Assert.False(a.IsDisposed);
                // The cache order is now a, then c, so reloading b makes a new texture and drops
                // a, the oldest.
                var b2 = cache.Load(TestData.Path("tex/b.png"));
                Assert.NotSame(b, b2);
                Assert.True(a.IsDisposed);
                Assert.Same(c, cache.Load(TestData.Path("tex/c.png")));
                // Clear disposes every texture still held.
                cache.Clear();
                Assert.True(c.IsDisposed && b2.IsDisposed);
            });
        }
    }

    internal static class TestData
    {
        /// <summary>Runs on the game thread; fails on a new error line in the log but expected ones.</summary>
        public static void DoWithoutErrors(this GameFixture game, Action action, string expected = null)
        {
            // Counting first means error lines from startup or earlier tests are not charged to
            // this action.
            int before = game.ErrorLines().Count;
            game.Do(action);
            // With expected null, any new error line fails the test; otherwise lines that contain
            // that text are allowed.
            Assert.Empty(game.ErrorLines().Skip(before).Where(l => expected == null || !l.Contains(expected)));
        }

        /// <summary>A test data file under tests/Game.Tests/Data, by path from the source tree.</summary>
        public static string Path(string name, [CallerFilePath] string source = "")
        {
            // The compiler fills in source with the caller's file path, so the name resolves under
            // a Data folder beside the calling test file.
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source), "Data", name));
        }
    }
}
