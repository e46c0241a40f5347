/*
 * Starts the exit-state transition when this object collides while moving at least a minimum
 * speed, listening either to the regular or to the after-collision event.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionExit : ExitStateBehavior
    {
        private bool _doAfter;
        private float _minVelocity;

        public override void RegisterEvents()
        {
            // _doAfter is set in Init, so Init must run before RegisterEvents, or the regular
            // collision event is used.
            if (_doAfter)
            {
                MyObject.OnAfterCollision += OnCollision;
            }
            else
            {
                MyObject.OnCollision += OnCollision;
            }
        }

        public override void Init()
        {
            base.Init();

            _minVelocity = Param("min_speed", 0f);
            _doAfter = ParamBool("after", false);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            // With the default min_speed of 0 every collision qualifies, since a length is never
            // negative.
            if (MyObject.Velocity.Length() >= _minVelocity)
            {

                StartExit();

            }
        }
    }
}
