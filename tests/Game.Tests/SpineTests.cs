using SyreVel;
using Xunit;

namespace Game.Tests
{
    // Spine skeletons through SpineData, SpineRenderer and the game's scripts (Data/spine/).
    [Collection("Game")]
    public class SpineTests
    {
        // Every load of the test skeleton logs the renaming of its duplicate bone.
        private const string Renamed = "Duplicity spine bone name arm = arm";
        private readonly GameFixture _game;

        public SpineTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void SkeletonLoadsItsBonesAndRenamesADuplicateBoneName()
        {
            _game.DoWithoutErrors(() =>
            {
                var spine = new TestLevel("spine/spine.txt").Level.Content.GetSpineData("test_spine");
                Assert.True(spine.IsInitialized);
                var bones = spine.SkeletonData.Bones;
                Assert.Equal(new[] { "root", "arm", "arm_duplicate_0" }, new[] { bones.Items[0].Name, bones.Items[1].Name, bones.Items[2].Name });
                Assert.Equal(10f, bones.Items[1].X);
                Assert.Equal(20f, bones.Items[2].Y);
                Assert.Same(bones.Items[0], bones.Items[2].Parent);
                Assert.NotNull(spine.SkeletonData.FindAnimation("wave"));
            }, Renamed);
        }

        [Fact]
        public void NonLoopingAnimationCompletionChangesTheObjectsState()
        {
            _game.DoWithoutErrors(() =>
            {
                var level = new TestLevel("spine/spine.txt");
                var go = level.Place("test_spine_anim", 0, 0);
                level.Run(0.3f);
                Assert.Equal("wave", go.CurrentState.Id);
                // "wave" lasts 0.5 s; OnStateSpineAnim then exits to "done".
                level.Run(0.4f);
                Assert.Equal("done", go.CurrentState.Id);
            }, Renamed);
        }

        [Fact]
        public void SpineEventReachesOnSpineEventScript()
        {
            _game.DoWithoutErrors(() =>
            {
                var level = new TestLevel("spine/spine.txt");
                var go = level.Place("test_spine_event", 0, 0);
                // "step" at 0.1 s is not the script's event; "boom" at 0.3 s kills the part.
                level.Run(0.2f);
                Assert.False(go.IsKilled);
                level.Run(0.2f);
                Assert.True(go.IsKilled);
            }, Renamed);
        }
    }
}
