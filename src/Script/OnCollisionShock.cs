/*
 * Produces a shock on each collision, centred either on the contact point or on this object, and
 * can leave out the object it hit. An attached item is told about the collision, with the shock
 * damage, before the shock is applied.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System.Collections.Generic;

namespace SyreVel.Script
{
    public class OnCollisionShock : ShockBehavior
    {
        private bool _bIgnoreCollisionObject;
        private bool _bOnContact;


        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public override void Init()
        {
            base.Init();

            _bIgnoreCollisionObject = ParamBool("ignore_collision_object", false);
            _bOnContact = ParamBool("on_contact", false);
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            List<GameObject> ignoreList = null;

            if (_bIgnoreCollisionObject)
            {
                // The ignore list is borrowed from the allocator and handed back after the shock.
                // It stays null when the collision object is not left out.
                ignoreList = GameCore.Allocator.GetGameObjectList();
                ignoreList.Add(collisionObject);
            }

            if(MyObject.MyItem != null)
            {
                MyObject.MyItem.DoOnHitCollision(myObject, collisionObject, contactPoint, normal, GetShockDamage());
            }
            

            if (_bOnContact)
            {
                Shock(contactPoint,ignoreList);
            }
            else
            {
                Shock(MyObject.WorldPosition, ignoreList);
            }

            GameCore.Allocator.DeleteAliasingGameObjectList(ignoreList);
        }
    }
}
