using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;
using Xunit;

namespace Game.Tests
{
    // Physics through the game's own parts, rigid bodies and level loop (Data/phys/parts.txt).
    [Collection("Game")]
    public class PhysicsTests
    {
        private readonly GameFixture _game;

        public PhysicsTests(GameFixture game)
        {
            _game = game;
        }

        // A ground floor whose top is at y = 180, and an enemy_ground block (top at y = 90) over it.
        private static TestLevel BuildLevel()
        {
            var level = new TestLevel("phys/parts.txt");
            level.Place("test_floor", 0, 200);
            level.Place("test_block", 300, 100);
            return level;
        }

        [Fact]
        public void DynamicBodyFallsUnderTheLevelsGravityAndStopsOnTheGround()
        {
            _game.DoWithoutErrors(() =>
            {
                var level = BuildLevel();
                var box = level.Place("test_box", 0, 0);
                level.Run(0.2f);
                Assert.InRange(box.WorldPosition.Y, 5f, 150f);
                level.Run(2f);
                Assert.InRange(box.WorldPosition.Y, 158f, 162f);
                Assert.InRange(box.RigidBody.PhysBody.LinearVelocity.Length(), 0f, 0.05f);
            });
        }

        [Fact]
        public void CollisionReachesOnCollisionOnlyWhereBothMasksAllowIt()
        {
            _game.DoWithoutErrors(() =>
            {
                var level = BuildLevel();
                var ghost = level.Place("test_ghost", 300, 0);
                var hits = new List<string>();
                // Scripts' handlers are set again on each state; outside ones hook in as CarnageTV does.
                ghost.OnReRegisterEvents += go => go.OnCollision += (me, other, point, normal) => hits.Add(other.PartData.Id);
                level.Run(2f);
                // A ghost collides with ground only: it falls through the block onto the floor.
                Assert.Contains("test_floor", hits);
                Assert.DoesNotContain("test_block", hits);
                Assert.InRange(ghost.WorldPosition.Y, 158f, 162f);
            });
        }

        [Fact]
        public void RayCastHitsTheFirstBodyOfTheAskedClasses()
        {
            _game.DoWithoutErrors(() =>
            {
                var level = BuildLevel().Level;
                // Straight down (pi: the helper takes radians, as its callers pass).
                var result = level.GetRayCastResult(new Vector2(300, -100), MathHelper.Pi, 1000f, PhysClass.Ground | PhysClass.EnemyGround);
                Assert.Equal("test_block", result.TargetObject.PartData.Id);
                Assert.Equal(90f, result.CollisionPosition.Y, 1);
                result = level.GetRayCastResult(new Vector2(300, -100), MathHelper.Pi, 1000f, PhysClass.Ground);
                Assert.Equal("test_floor", result.TargetObject.PartData.Id);
                Assert.Equal(180f, result.CollisionPosition.Y, 1);
            });
        }
    }

    /// <summary>
    /// A level of a test's own, on the game thread: the parts of a test data file and one main
    /// layer with physics. While it loads or runs it is the game's level, as the shop's preview
    /// level is; the main menu's level is put back after.
    /// </summary>
    internal sealed class TestLevel
    {
        public readonly GameLevel Level = new GameLevel();

        public TestLevel(string dataFile)
        {
            Level.Init();
            // What a level file and its loading give: a size, and a camera on the screen.
            Level.Size = new Vector2(1920, 1080);
            Level.Camera.SetViewPort(GameCore.GraphicsDeviceStatic.Viewport);
            Level.MainLayer = Level.CreateLayer("main");
            Level.MainLayer.UsePhysics = true;
            Level.MainLayer.Init();
            In(() =>
            {
                DataLoader.LoadDataFile(TestData.Path(dataFile), Level.Content);
                Level.Content.Init();
            });
        }

        /// <summary>Creates a part's object in the main layer and brings it into action.</summary>
        public GameObject Place(string partId, float x, float y)
        {
            var go = Level.MainLayer.CreateObjectByPartData(Level.Content.GetPartData(partId), new Vector2(x, y), Vector2.One, 0);
            go.Activate();
            return go;
        }

        /// <summary>Steps the level's own update (physics and objects) at 60 frames a second.</summary>
        public void Run(float seconds)
        {
            In(() =>
            {
                for (float t = 0; t < seconds; t += 1 / 60f)
                    Level.Update(1 / 60f);
            });
        }

        private void In(Action action)
        {
            var game = GameCore.GameLevel;
            var current = GameCore.CurrentLevel;
            GameCore.GameLevel = GameCore.CurrentLevel = Level;
            try
            {
                action();
            }
            finally
            {
                GameCore.GameLevel = game;
                GameCore.CurrentLevel = current;
            }
        }
    }
}
