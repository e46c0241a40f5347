/*
 * After each collision, this object ignores further collisions with that same object; nothing else
 * is done.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnceCollision : BehaviorScript
    {
        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            MyObject.IgnoreCollisionWith(collisionObject);
        }
    }
}
