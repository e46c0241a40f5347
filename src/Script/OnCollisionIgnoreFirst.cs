/*
 * Lets this object pass through what it touches while its Timer is below 0.2, and reacts only to
 * its very first collision.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnCollisionIgnoreFirst : BehaviorScript
    {
        public override void RegisterEvents()
        {           
            MyObject.OnCollision += OnCollision;
        }

        protected void OnCollision(GameObject myObject, GameObject collisionObject, Vector2  contactPoint, Vector2  normal)
        {
            if ( MyObject.Timer < 0.2)
            {
                MyObject.IgnoreCollisionWith(collisionObject);
                MyObject.IgnoreCollisionMode = 2;
            }
            // The handler unsubscribes and marks the script done whether or not the collision was
            // ignored.
            MyObject.OnCollision -= OnCollision;
            IsDone = true;
        }
    }
}
