/*
 * Triggers the inherited quake effect on every collision of this object, with no filtering by the
 * other object, speed or contact.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class OnCollisionQuake : BehaviorQuakeBase
    {
        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }        

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            Quake();
        }
    }
}
