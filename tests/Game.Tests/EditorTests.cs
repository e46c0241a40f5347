/*
 * Tests the level editor end to end on a scratch copy of the editor test data. Each test opens the
 * editor through console commands and F12, then feeds it made-up keyboard and mouse frames: it
 * writes GameInput's private state through reflection and calls Editor.Update directly. Leaving
 * with F12 saves and reloads the level. Assertions check both the saved loader file and the
 * objects of the reloaded level. All game work runs on the fixture's game thread through Do or
 * DoWithoutErrors, and the final cleanup returns the shared game to the main menu with master mode
 * off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SyreVel;
using SyreVel.Editor;
using SyreVel.JnG;
using Xunit;

namespace Game.Tests
{
    // The level editor on a copy of Data/editor: opened with F12 in master mode,
    // driven by the keys and mouse clicks GameInput reads, one editor update per input frame.
    [Collection("Game")]
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Binding flags for GameInput's private static input fields, written by Input.
        /// </summary>
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
        private readonly GameFixture _game;
        private readonly string _dir;

        public EditorTests(GameFixture game)
        {
            _game = game;
            // A new GUID folder per test instance, so edits and saves of one test never reach
            // another; Dispose deletes it with everything saved into it.
            _dir = Path.Combine(Path.GetTempPath(), "syrevel-editor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            // Directory.GetFiles copies only the top-level files of the editor data, not
            // subfolders.
            foreach (string file in Directory.GetFiles(TestData.Path("editor")))
                File.Copy(file, Path.Combine(_dir, Path.GetFileName(file)));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static SyreVel.Editor.Editor Ed => GameCore.Editor;

        private string Loader => Path.Combine(_dir, "loader.jnl");

        /// <summary>Loads the copy with the console's level command, then F12 opens the editor.</summary>
        private void Open()
        {
            _game.Do(() =>
            {
                // Each command runs as its own one-line batch and is cleared, so the level command
                // does not run the power command a second time.
                foreach (string line in new[] { "i_have_the_power 1", "level " + _dir })
                {
                    GameCore.Console.AddBatchCommand(line);
                    GameCore.Console.DoBatch();
                    GameCore.Console.ClearBatch();
                }
                F12();
                // SaveLevelOnHide must hold here, or the F12 at the end of InEditor would leave
                // without writing the level that the checks read.
                Assert.True(GameCore.IsEditorEnabled && Ed.SaveLevelOnHide);
            });
            // Frames is called outside the Do action because it enqueues onto the same game
            // thread; calling it from inside would wait on itself.
            _game.Frames(2);
        }

        /// <summary>
        /// Opens the editor, runs the test, then F12 leaves it (saving and reloading the level), the
        /// reloaded level is checked, and the game goes back to the main menu.
        /// </summary>
        private void InEditor(Action test, Action checkReloaded = null)
        {
            // The finally leaves the editor even when the test's own assertions throw, so a failed
            // test does not leave the shared game in the editor.
            try
            {
                Open();
                test();
            }
            finally
            {
                _game.Do(() =>
                {
                    // F1 comes before F12 because tests may end in other F-key modes of the editor
                    // (F2, F3, F4).
                    Key(Keys.F1);
                    F12();
                    try
                    {
                        Assert.False(GameCore.IsEditorEnabled);
                        checkReloaded?.Invoke();
                    }
                    finally
                    {
                        // These resets run in an inner finally, so they happen even when the
                        // reloaded-level checks fail.
                        GameCore.GameLevel.ClearAll();
                        GameJnG.MainMenu.Show();
                        Options.MasterOfTheUniverse = false;
                    }
                });
            }
        }

        private void F12()
        {
            Input(0, 0, false, false, Keys.F12);
            // ParseDebugInput is private, so it is found by reflection; it reads the F12 frame
            // that Input has just written.
            typeof(GameCore).GetMethod("ParseDebugInput", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_game.Game, null);
        }

        /// <summary>This frame's keyboard and mouse as GameInput reads them.</summary>
        private static void Input(int x, int y, bool down, bool wasDown, params Keys[] keys)
        {
            Type input = typeof(GameInput);
            // An empty last keyboard state makes every listed key count as newly pressed in this
            // frame.
            input.GetField("_lastKeyboardState", Static).SetValue(null, new KeyboardState());
            input.GetField("_keyboardState", Static).SetValue(null, new KeyboardState(keys));
            input.GetField("_keyboardKeys", Static).SetValue(null, keys);
            // Only the left Control and Shift keys set the modifier flags, and Alt is always off.
            input.GetProperty("ControlDown").SetValue(null, keys.Contains(Keys.LeftControl));
            input.GetProperty("ShiftDown").SetValue(null, keys.Contains(Keys.LeftShift));
            input.GetProperty("AltDown").SetValue(null, false);
            // Current and last mouse states come from down and wasDown: true/false is a press,
            // true/true a hold, false/true a release.
            input.GetField("_mouseState", Static).SetValue(null, Mouse(x, y, down));
            input.GetField("_lastMouseState", Static).SetValue(null, Mouse(x, y, wasDown));
        }

        private static MouseState Mouse(int x, int y, bool down)
        {
            ButtonState left = down ? ButtonState.Pressed : ButtonState.Released;
            return new MouseState(x, y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        private static void Step(int x, int y, bool down, bool wasDown, params Keys[] keys)
        {
            Input(x, y, down, wasDown, keys);
            // Each step advances the editor by a fixed 1/60 s.
            Ed.Update(1 / 60f);
        }

        /// <summary>A key with the mouse on an empty spot of the level (or at x, y).</summary>
        private static void Key(Keys key, bool ctrl = false, int x = 1800, int y = 150)
        {
            Step(x, y, false, false, ctrl ? new[] { key, Keys.LeftControl } : new[] { key });
        }

        private static void Click(int x, int y)
        {
            // A click is two editor updates: a press frame, then a release frame at the same spot.
            Step(x, y, true, false);
            Step(x, y, false, true);
        }

        private static void Drag(int x, int y, int toX, int toY)
        {
            // A press at the start, two held frames at the target, then a release there.
            Step(x, y, true, false);
            Step(toX, toY, true, true);
            Step(toX, toY, true, true);
            Step(toX, toY, false, true);
        }

        /// <summary>A click on a part in the part list: the editor then places it on the next click.</summary>
        private static void Pick(string partId)
        {
            object panel = Priv.Get<object>(Ed, "_panelPartDataList");
            int index = Priv.Get<List<PartData>>(panel, "_itemList").FindIndex(p => p.Id == partId);
            // OnItemClick takes the index in the panel's item list, the mouse button and a flag,
            // as if the list item had been clicked.
            Call(panel, "OnItemClick", index, GameInput.MouseButton.Left, false);
        }

        private static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static List<Vector2> Boxes()
        {
            // The test data already holds one et_box at (600, 500), which is why counts below
            // start at one more than the boxes placed.
            return GameCore.GameLevel.MainLayer.GameObjectList.Where(o => o.Id == "et_box").Select(o => o.Position).ToList();
        }

        [Fact]
        public void PlacedObjectsAreInTheReloadedLevelWhereTheyWerePutAndUndoPutsAMovedOneBack()
        {
            // Positions are taken from the editor's selected object after each placement, not from
            // the click points.
            Vector2 first = default, second = default;
            InEditor(() =>
            {
                _game.DoWithoutErrors(() =>
                {
                    Pick("et_box");
                    Click(1300, 300);
                    first = Ed.CurrentObject.Position;
                    Pick("et_box");
                    Click(1500, 700);
                    second = Ed.CurrentObject.Position;
                    // Three boxes: the one from the data plus the two placed.
                    Assert.Equal(3, Boxes().Count);
                    // Ctrl+S saves; the backup loader_back.jnl checked below comes from the saves.
                    Key(Keys.S, true);

                    // Dragging the second box by (100, 100) moves it; Ctrl+Z must bring it back to
                    // the exact saved position.
                    Drag(1500, 700, 1600, 800);
                    Assert.DoesNotContain(second, Boxes());
                    Key(Keys.Z, true);
                    Assert.Contains(second, Boxes());
                    Assert.Equal(3, Boxes().Count);
                    Key(Keys.S, true);
                });
                Assert.True(File.Exists(Path.Combine(_dir, "loader_back.jnl")));
                // Saved object lines carry the position as whole numbers after '=', so the float
                // position is cast to int for the match.
                Assert.Contains(File.ReadAllLines(Loader), l => l.StartsWith("p.et_box,") && l.Contains($"={(int)second.X},{(int)second.Y},"));
            }, () =>
            {
                Assert.Equal(3, Boxes().Count);
                // Except leaves nothing only when every reloaded box sits at one of the three
                // known positions.
                Assert.Empty(Boxes().Except(new[] { new Vector2(600, 500), first, second }));
            });
        }

        [Fact]
        public void ACloneThatIsDeletedStaysDeletedAfterUndoAndRedoAndIsNotSaved()
        {
            InEditor(() =>
            {
                _game.DoWithoutErrors(() =>
                {
                    Click(600, 500);
                    // Ctrl+C with the original selected and the mouse at (1300, 300) makes a clone
                    // there, which the next click selects.
                    Key(Keys.C, true, 1300, 300);
                    Assert.Equal(2, Boxes().Count);
                    Click(1300, 300);
                    Key(Keys.Delete);
                    Key(Keys.Z, true);
                    // After Delete then Ctrl+Z the clone is back, giving two boxes; Ctrl+Y then
                    // repeats the delete before the save.
                    Assert.Equal(2, Boxes().Count);
                    Key(Keys.Y, true);
                    Key(Keys.S, true);
                });
                Assert.Equal(2, File.ReadAllLines(Loader).Count(l => l.StartsWith("p.et_box,")));
            }, () => Assert.Equal(new[] { new Vector2(600, 500) }, Boxes()));
        }

        [Fact]
        public void AVertexPairAddedToAPolygonAPathDrawnForAnObjectAndAnEdgeChainAreSavedAndLoadedBack()
        {
            // Appends a three-vertex edge chain to the loader, its last point marked by edg.end;
            // the reload check expects it on the et_sparks object with three edge vertices.
            File.WriteAllLines(Loader, File.ReadAllLines(Loader).Concat(new[] { "edg=0,0", "edg=200,0", "edg.end=200,100" }));
            InEditor(() =>
            {
                _game.DoWithoutErrors(() =>
                {
                    Click(1000, 800);
                    Key(Keys.F2);
                    // In F2 mode V adds a vertex pair at the mouse, so et_poly goes from four
                    // vertices to six, the saved vx line gaining the pair at x = 600.
                    Key(Keys.V, false, 1200, 700);
                    Assert.Equal(6, Ed.CurrentObject.PolygonRenderer.VertexList.Count);

                    Key(Keys.F1);
                    Click(600, 500);
                    Key(Keys.F3);
                    // In F3 mode each Insert adds a path point at the mouse, giving the selected
                    // box a path.
                    Key(Keys.Insert, false, 800, 250);
                    Key(Keys.Insert, false, 1100, 450);
                    Assert.NotNull(Ed.CurrentObject.MyPath);
                    Key(Keys.S, true);
                });
                string[] lines = File.ReadAllLines(Loader);
                Assert.Contains("vx=0,0,0,200,300,0,300,200,600,0,600,200", lines);
                // The whole file is the failure message, so a missing path line can be seen in the
                // output.
                Assert.True(lines.Count(l => l.StartsWith(" lp=")) >= 4, string.Join("\n", lines));
                Assert.Contains("edg.end=200,100", lines);
            }, () =>
            {
                var objects = GameCore.GameLevel.MainLayer.GameObjectList;
                Assert.Equal(3, objects.Single(o => o.Id == "et_sparks" && o.HasEdge).RigidBody.GetEdgeVertexList().Count);
                Assert.Equal(6, objects.Single(o => o.Id == "et_poly").PolygonRenderer.VertexList.Count);
                Assert.NotNull(objects.Single(o => o.Id == "et_box").MyPath);
            });
        }

        [Fact]
        public void AnEmittersSaveRewritesOnlyItsOwnSectionOfItsDataFile()
        {
            InEditor(() =>
            {
                _game.DoWithoutErrors(() =>
                {
                    // (1400, 400) must hit et_sparks, which the next assertion confirms before the
                    // emitter panel is used.
                    Click(1400, 400);
                    Assert.Equal("et_sparks", Ed.CurrentObject.Id);
                    Key(Keys.F4);
                    Step(1800, 150, false, false);
                    object panel = Priv.Get<object>(Ed, "_panelEmitter");
                    Priv.Get<TextField>(panel, "_textFieldCountFrom").SetStringValue("8");
                    Priv.Get<TextField>(panel, "_textFieldCountTo").SetStringValue("8");
                    // The save button's Click is called through reflection, writing the emitter
                    // with counts 8 to 8.
                    Call(Priv.Get<object>(panel, "_buttonSaveEmitter"), "Click");
                });
                // Carriage returns are removed so the "\n"-joined expectation below matches files
                // with either line ending.
                string text = File.ReadAllText(Path.Combine(_dir, "editor_test.txt")).Replace("\r", "");
                Assert.Contains("[emt=et_sparks]", text);
                // The emitter's section is rewritten in the [emt=...] form, the old [emitter =
                // et_sparks] header is gone, and the et_poly section keeps its own spacing.
                Assert.Contains("cnt=8,8,0.05,0.05,9999,9999", text);
                Assert.DoesNotContain("[emitter = et_sparks]", text);
                Assert.Contains("[main = et_poly]\npoly = 0,0, 0,200, 300,0, 300,200", text);
            });
        }
    }
}
