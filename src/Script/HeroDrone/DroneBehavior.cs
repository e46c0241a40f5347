/*
 * Base script for hero drones. Init reads the hero_rotation flag and records the starting part
 * state for subclasses. RegisterEvents switches a "buzzsaw" descendant to its active state when
 * the hero has buzzsaw enabled. Update is virtual and is not subscribed to any event here; it
 * keeps the drone near the camera.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using SyreVel.Script;

namespace SyreVel.Script.HeroDrone
{
    public class DroneBehavior : BehaviorScript
    {
        protected float _hitTimer;
        protected float _hitDelay;
        protected bool _rotateWithHero;
        protected PartState _initState;

        public override void Init()
        {
            base.Init();

            _rotateWithHero = ParamBool("hero_rotation");
            _initState = MyObject.CurrentState;
        }

        public override void RegisterEvents()
        {
            if (MyObject.MyHero != null && MyObject.MyHero.IsBuzzsawEnabled) {
                // The child is looked up recursively and used directly, so drones spawned for a
                // buzzsaw-enabled hero need a "buzzsaw" descendant.
                MyObject.GetChildByIdDeep("buzzsaw").ChangePartState("active");
            }
        }

        protected virtual void Update(float elapsedTime)
        {
            // dont touch in level autopilot mode
            if (!IsHeroInLevelAutopilotMode) {
                // kill offscreen on left
                if (MyObject.VirtualScreenPosition.X < -50f) {
                    // Outside autopilot, a drone more than 50 units left of the virtual screen is
                    // killed. A drone beyond camera X + 1920 is pulled back to that X and keeps
                    // its Y.
                    MyObject.Kill();
                } else if (MyObject.WorldPosition.X > MyLevel.Camera.Position.X + 1920f) {
                    // do not goes too far away to right
                    MyObject.SetPosition(MyLevel.Camera.Position.X + 1920f, MyObject.WorldPosition.Y);
                }
            }
        }
    }
}
