/*
 * Extends FxBeamHero so that hits by the item's shots can spawn a "thrower" object at the contact
 * point. OnHitCollision is subscribed on the owning item. It fires only against mortal, living
 * targets with MaxHP above 0. Two timers limit it: an initial delay since creation and a cooldown
 * between throws. OnUpdate counts both timers down.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script.HeroShot {
    public class FxBeamHeroHitThrower : FxBeamHero {
        FloatRange _throwerDelayRange;
        float _throwerTimer;
        float _throwerBeginTimer;
        PartData _throwerData;

        public override void Init() {
            base.Init();

            // The default id is "undefined"; when GetPartData returns null, the null check in
            // OnHitCollision turns throwing off.
            _throwerData = GameCore.GetPartData(ParamString("thrower_id", "undefined"));
            _throwerDelayRange = ParamRange("thrower_delay", 100f) / 1000f;
            // Read in milliseconds and converted to seconds. _throwerTimer starts at 0, so the
            // first eligible hit after this delay can throw.
            _throwerBeginTimer = ParamRandom("thrower_begin_timer") / 1000f;
        }

        public override void RegisterEvents() {
            base.RegisterEvents();

            if (MyObject.MyItem != null) {
                MyObject.MyItem.OnHitCollision += OnHitCollision;
            }
        }

        protected override void OnUpdate(float elapsedTime) {
            base.OnUpdate(elapsedTime);

            _throwerBeginTimer -= elapsedTime;
            _throwerTimer -= elapsedTime;
        }

        void OnHitCollision(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal, float damage) {
            if (_throwerData != null && shotObject.MyItem != null
                && !targetObject.IsImmortal
                && targetObject.MaxHP > 0
                && targetObject.IsAlive
                && _throwerBeginTimer <= 0f
                && _throwerTimer <= 0f
                ) {
                // The thrower is created on the target's layer, rotated to the item slot's world
                // rotation. The cooldown is then rerolled; for example, 100..300 ms becomes
                // 0.1..0.3 s.
                targetObject.MyLayer.CreateObjectByPartData(
                    _throwerData,
                    contactPoint,
                    Vector2.One,
                    shotObject.MyItem.MySlot.WorldRotation);
                _throwerTimer = _throwerDelayRange.GetRandom();
            }
        }
    }
}
