/*
 * Checks that the game starts at the visible main menu, with Options and Quit among at least six
 * visible button captions and no startup errors. It also provides Priv, the reflection helper the
 * tests use to read private fields.
 */
using System.Collections.Generic;
using System.Linq;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture _game;

        public StartTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void StartsToTheMainMenuWithItsButtonsAndNoErrors()
        {
            _game.Do(() =>
            {
                Assert.Equal(MainMenuStateEnum.Visible, GameJnG.MainMenu.State);
                // The main menu does not expose its buttons, so the private list is read by
                // reflection.
                var buttons = Priv.Get<List<Button>>(GameJnG.MainMenu, "_buttonList");
                var captions = buttons.Where(b => b.IsVisible).Select(b => b.Caption).ToList();
                Assert.Contains(TextBundle.GetText("button_options"), captions);
                Assert.Contains(TextBundle.GetText("button_quit_game"), captions);
                // If the check fails, the joined captions become the failure message.
                Assert.True(captions.Count >= 6, string.Join(", ", captions));
            });
            Assert.Empty(_game.StartupErrors);
        }
    }

    internal static class Priv
    {
        /// <summary>
        /// When given a Type, reads a static field. Otherwise it walks from the object's type up
        /// through its base types, public and non-public. It throws MissingFieldException when no
        /// type in the chain declares the field.
        /// </summary>
        public static T Get<T>(object target, string field)
        {
            var type = target as System.Type ?? target.GetType();
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
            for (; type != null; type = type.BaseType)
            {
                var f = type.GetField(field, flags);
                if (f != null)
                    return (T)f.GetValue(target is System.Type ? null : target);
            }
            throw new System.MissingFieldException(field);
        }
    }
}
