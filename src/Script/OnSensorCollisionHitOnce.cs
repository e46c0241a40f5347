/*
 * Hits each object that touches this one once, with this object's own damage and damage type, and
 * resets its rigid body's dynamics when events are registered.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnSensorCollisionHitOnce : BehaviorScript
    { 
        private System.Collections.Generic.List<GameObject> _contactList;

        public override void Init()
        {
            _contactList = GameCore.Allocator.GetGameObjectList();
        }

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;

            if( MyObject.RigidBody != null)
            {
                MyObject.RigidBody.ResetDynamics();
            }
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if (_contactList != null)
            {
                // The contact list is never cleared, so an object already hit stays excluded even
                // after events are registered again.
                if (!_contactList.Contains(collisionObject))
                {
                    _contactList.Add(collisionObject);
                    collisionObject.Hit(MyObject.Damage, MyObject.DamageType, MyObject);                    
                }
            }
        }
    }
}
