/*
 * Applies a single-target shock hit to each object that touches this one, once per object for the
 * life of the script, using the damage, target class, damage type and force fields inherited from
 * ShockBehavior.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Script
{
    public class OnSensorCollisionShock : ShockBehavior
    { 
        List<GameObject> _hittedList;

        public override void RegisterEvents()
        {
            MyObject.OnCollision += OnCollision;
        }

        public override void Init()
        {
            base.Init();

            _hittedList = new List<GameObject>();
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if( !_hittedList.Contains(collisionObject))
            {
                _hittedList.Add(collisionObject);

                float damage = _damage;
                // A negative _damage is a percentage of the object's damage: -50 with damage 40
                // gives 40 * -50 / -100 = 20.
                if (_damage < 0)
                {
                    damage = MyObject.Damage * _damage / -100;
                }

                MyLevel.ShockHit(MyObject, new List<GameObject>() { collisionObject },
                      MyObject.WorldPosition, _targetClass, _damageType, damage, _physForce);

            }   
        }
    }
}
