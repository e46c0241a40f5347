/*
 * Checks plain helpers and enum orderings that need no running game: number and price formatting,
 * stepping an angle or a value toward a target, the hero shot's collision mask, and the order of
 * the mission screen states. The class takes no GameFixture.
 */
using SyreVel;
using SyreVel.JnG;
using Xunit;

namespace Game.Tests
{
    // Rules of the helpers and enum values that the shop, the HUD and the level loop rest on.
    public class RulesTests
    {
        [Fact]
        public void MoneyAndNumberFormats()
        {
            Assert.Equal("1 234 567", Utils.FormatMoney(1234567));
            // The bool changes only the two-character prefix before the ✐ sign: \\9 for true and
            // \\1 for false. The price itself is grouped like money.
            Assert.Equal("\\9✐ 1 500", Utils.FormatPrice(1500, true));
            Assert.Equal("\\1✐ 1 500", Utils.FormatPrice(1500, false));
            // 1234567 becomes 1.23M, with two decimals. FormatFloat4 rounds to four places, so
            // 0.123456 becomes 0.1235.
            Assert.Equal("1.23M", Utils.FormatBigNumber(1234567));
            Assert.Equal("0.1235", Utils.FormatFloat4(0.123456f));
            Assert.Equal("12.0", Utils.FormatDecimal1(12f));
        }

        [Fact]
        public void AngleTurnsTheShortWayAndWraps()
        {
            float angle = 170f;
            // From 170 to -170, the short way goes up through 180. One step of 15 gives 185, which
            // wraps to -175, and the call returns false because the target is not reached. The
            // next step would pass -170, so it stops there and returns true.
            Assert.False(angle.ChangeAngleToTarget(-170f, 15f));
            Assert.Equal(-175f, angle);
            Assert.True(angle.ChangeAngleToTarget(-170f, 15f));
            Assert.Equal(-170f, angle);

            float value = 0f;
            // The value moves at most 0.4 toward 1 and returns false until it gets there.
            Assert.False(value.ChangeValueToTarget(1f, 0.4f));
            Assert.Equal(0.4f, value, 3);
            Assert.Equal(5, Utils.Clamp(9, 0, 5));
            Assert.Equal(0f, Utils.Clamp(-1f, 0f, 1f));
        }

        [Fact]
        public void HeroShotMaskHitsEnemiesAndTheGroundButNotHeroes()
        {
            PhysClass hitTo = RigidBody.GetHitToByPhysClass(PhysClass.ShotHero);
            Assert.NotEqual(PhysClass.None, hitTo & PhysClass.EnemyAir);
            Assert.NotEqual(PhysClass.None, hitTo & PhysClass.Wall);
            Assert.Equal(PhysClass.None, hitTo & PhysClass.Hero);
            // Script groups are made of existing bits, so a mask built from them meets real classes.
            Assert.Equal(PhysClass.None, PhysClass.Enemy & ~(PhysClass.EnemyGround | PhysClass.EnemyAir | PhysClass.EnemyBack));
        }

        [Fact]
        public void LevelRunsOnlyUntilTheFailureScreenStartsShowing()
        {
            // GameCore updates and draws the level while MissionFailedScreen.State <= ShowingFromHiden.
            Assert.True(MissionScreenStateEnum.Hidden <= MissionScreenStateEnum.ShowingFromHiden);
            // These comparisons depend on the enum's numeric order. A new state placed before
            // ShowingFromHiden would also let the level keep running.
            Assert.True(MissionScreenStateEnum.FlashToWhite <= MissionScreenStateEnum.ShowingFromHiden);
            Assert.True(MissionScreenStateEnum.Showing > MissionScreenStateEnum.ShowingFromHiden);
            Assert.True(MissionScreenStateEnum.Visible > MissionScreenStateEnum.ShowingFromHiden);
        }
    }
}
