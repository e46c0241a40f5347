/*
 * Pushes dynamic bodies away from this object when they are first touched, including those already
 * within a small radius when events are registered. Each object is handled at most once per
 * registration. CheckFirstHit builds the contact list from a range query, and OnCollision adds and
 * hits only objects not yet in it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Script
{
    public class OnSensorCollisionForceHit : BehaviorScript
    {
        /// <summary>
        /// Search radius passed to the range query in CheckFirstHit.
        /// </summary>
        private float _firstHitRadius = 10;
        private List<GameObject> _contactList;
        private float _physForce;
        private DamageTypeEnum _damageType;

        public override void RegisterEvents()
        {            
            MyObject.OnCollision += OnCollision;

            // CheckFirstHit replaces _contactList, so OnCollision does nothing until events are
            // registered.
            CheckFirstHit();
        }

        public override void Init()
        {
            string damageType = ParamString("damage_type", null);
            if (damageType != null)
            {
                _damageType = DataUtils.GetDamageTypeByString(damageType);
            }
            else
            {
                _damageType = MyObject.DamageType;
            }

            _physForce = Param("phys_force", 0);
        }

        private void CheckFirstHit()
        {
            _contactList = MyLevel.GetPhysPartsInRangeInAllPhsLayers(MyObject.WorldPosition, TargetClass.Hero | TargetClass.Obstacle | TargetClass.Entity, _firstHitRadius, null, false);
            foreach (GameObject go in _contactList)
            {
                DoHit(go);
            }
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if(_contactList != null)
            {
                if(!_contactList.Contains(collisionObject))
                {
                    _contactList.Add(collisionObject);
                    DoHit(collisionObject);
                }
            }
        }

        private void DoHit(GameObject go)
        {
            // Only dynamic bodies are pushed, and only with a positive phys_force. Bodies already
            // moving at 500 or faster, or flagged to ignore shock, are skipped entirely, including
            // the shock notification.
            if ( go.IsDynamic && _physForce > 0)
            {
                if(go.Velocity.Length() < 500 && !go.PartData.IgnoreShock)
                {
                    Vector2 hitDir = go.RigidBody.WorldCenter - MyObject.WorldPosition;
                    // The push points from this object to the body's centre with length
                    // phys_force. If the two positions coincide, a random direction is used
                    // instead.
                    if ( hitDir != Vector2.Zero)
                    {
                        hitDir = Vector2.Normalize(hitDir) * _physForce;
                    }
                    else
                    {
                        hitDir = Utils.GetVelocityVector2( _physForce, Utils.GetRandom(0f, MathHelper.TwoPi));
                    }

                    go.RigidBody.ApplyLinearImpulse(hitDir);

                    // apply angular impulse only if it is already low
                    if (go.RigidBody.AngularVelocity > -40 && go.RigidBody.AngularVelocity < 40)
                    {
                        float rotation = Utils.GetRotationFromZero(hitDir);
                        float mass = go.RigidBody.Mass;
                        // The spin impulse equals the body's mass, signed by the angle of the push
                        // direction; for example, a push at -1 radian with mass 3 gives -3.
                        if(rotation < 0)
                        {
                            mass *= -1;
                        }
                        go.RigidBody.ApplyAngularImpulse(mass);

                        // Afterwards the spin is clamped to ±20, so 27 becomes 20.
                        if (go.RigidBody.AngularVelocity > 20)
                        {
                            go.RigidBody.AngularVelocity = 20;
                        }
                        else if(go.RigidBody.AngularVelocity < -20)
                        {
                            go.RigidBody.AngularVelocity = -20;
                        }

                       
                    }


                    go.DoOnShockHit(_damageType, hitDir, MyObject);
                }
                
            }
        }
    }
}
