/*
 * Draws a plain white sprite through the shared light effect after it has been set up for a layer,
 * and checks the colour that comes out against the layer's ambient colour and the hit factor.
 * DrawLit builds a fresh level and layer on each call, draws into a small off-screen target and
 * reads one pixel back. AssertNear compares colours with a small tolerance per channel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Xunit;

namespace Game.Tests
{
    // The light shader (game/shader/EffectLight_GL.mgfxo) as the game sets it for a layer.
    [Collection("Game")]
    public class EffectTests
    {
        private readonly GameFixture _game;

        public EffectTests(GameFixture game)
        {
            _game = game;
        }

        // Draws a white sprite through EffectLight into a 4x4 target after LayerBeginDraw for a
        // layer of the given ambient colour, and reads back its colour.
        private static Color DrawLit(Color ambient, float hitFactor)
        {
            var device = GameCore.GraphicsDeviceStatic;
            var level = new GameLevel();
            level.Init();
            level.AmbientFactor = Vector3.One;
            var layer = level.CreateLayer("test", 1f, 1f, ambient);
            // A 4x4 target holds 16 pixels. Index 5, read at the end, is row 1, column 1: a pixel
            // inside the drawn area, away from the edges.
            var pixels = new Color[16];
            using (var target = new RenderTarget2D(device, 4, 4))
            using (var white = new Texture2D(device, 1, 1))
            using (var batch = new SpriteBatch(device))
            {
                white.SetData(new[] { Color.White });
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                GameCore.EffectLight.LayerBeginDraw(layer);
                GameCore.EffectLight.SetHitFactor(hitFactor);
                batch.Begin(effect: GameCore.EffectLight.MyEffect);
                batch.Draw(white, new Rectangle(0, 0, 4, 4), Color.White);
                batch.End();
                device.SetRenderTarget(null);
                // The effect is a shared static, so its hit factor is set back to zero before
                // returning and later draws are left unaffected.
                GameCore.EffectLight.SetHitFactor(0f);
                target.GetData(pixels);
            }
            return pixels[5];
        }

        private static void AssertNear(Color expected, Color actual)
        {
            // Alpha is not compared, and each of R, G and B may differ by up to 2 to allow for
            // rounding.
            Assert.True(System.Math.Abs(expected.R - actual.R) <= 2 && System.Math.Abs(expected.G - actual.G) <= 2
                && System.Math.Abs(expected.B - actual.B) <= 2, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void SpriteColourFollowsTheLayersAmbientLightAndHitFactor()
        {
            _game.DoWithoutErrors(() =>
            {
                AssertNear(new Color(255, 128, 64), DrawLit(new Color(255, 128, 64), 0f));
                AssertNear(new Color(64, 64, 64), DrawLit(new Color(64, 64, 64), 0f));
                // The hit factor pushes the lit colour towards white.
                AssertNear(new Color(160, 160, 160), DrawLit(new Color(64, 64, 64), 0.5f));
                // With a hit factor of 1 the expected colour is full white. At 0.5 the expected
                // 160 matches 64 + (255 − 64) × 0.5 = 159.5.
                AssertNear(Color.White, DrawLit(new Color(64, 64, 64), 1f));
            });
        }
    }
}
