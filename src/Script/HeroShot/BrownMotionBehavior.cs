/*
 * Makes a hero shot jitter. After a first delay of 0.3–0.5 s, it gets a new velocity every
 * 0.05–0.15 s, with both X and Y random in 200..1300, so its direction stays within one quadrant.
 * The emitter fires at Init, once more after 0.05 s, and on every velocity change.
 */
using SyreVel.Script;

namespace SyreVel.Script.HeroShot
{
    public class BrownMotionBehavior : BehaviorScript
    {
        float moveTimer;
        bool bFirstEmitt;
        
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
        }

        public override void Init()
        {
            moveTimer = Utils.GetRandom(0.3f, 0.5f);
            if (MyObject.Emitter != null)
                MyObject.Emitter.Emit(false);
        }

        public void Update(float elapsedTime)
        {
            // bFirstEmitt limits this extra emission to a single time, the first update at or
            // after 0.05 s of lifetime.
            if (!bFirstEmitt && MyObject.Timer >= 0.05f && MyObject.Emitter != null)
                    {
                        
                        MyObject.Emitter.Emit(false);
                        bFirstEmitt = true;
                    }

            moveTimer -= elapsedTime;
            if (moveTimer <= 0) {
                if (MyObject.Emitter != null)
                    MyObject.Emitter.Emit(false);
                moveTimer = Utils.GetRandom(0.05f, 0.15f);

                MyObject.SetVelocity(Utils.GetRandom(200, 1300), Utils.GetRandom(200, 1300));
            }

        }

    }
}
