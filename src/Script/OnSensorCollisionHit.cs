/*
 * Damages every object in contact with this sensor at a fixed interval, and can spawn effect
 * objects and play sounds on each hit. OnCollision records new contacts and may spawn at the
 * contact. OnSeparation queues departures. Update, once the hit timer has run out, computes the
 * damage, applies the queued removals and hits all remaining contacts before restarting the timer.
 * The contact lists come from the allocator and are cleared on every RegisterEvents.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
using System.Collections.Generic;

namespace SyreVel.Script
{
    public class OnSensorCollisionHit : BehaviorScript
    {
        private float _hitTimer;
        private float _hitDelay;
        private bool _dpsMode;
        private bool _useScaleToDamage;
        private List<GameObject> _contactList;
        private List<GameObject> _removeFromContactList;
        private List<PartData> _partDataList;
        private bool _onContact;
        private bool _parentScale;

        private string[] _soundIdArray;

        /// <summary>
        /// Offset of the last recorded contact from this object's position; periodic hits spawn
        /// their objects there.
        /// </summary>
        private Vector2 _lastHitOffset;
        private float _damage;
        private float _parentDamageFactor;

        public override void Init()
        {
            _contactList = GameCore.Allocator.GetGameObjectList();
            _removeFromContactList = GameCore.Allocator.GetGameObjectList();
            // Divided by 1000, so the default of 1000 gives an interval of 1 in elapsedTime units.
            _hitDelay = Param("hit_delay", 1000) / 1000;
            _dpsMode = ParamBool("dps_mode", false);
            _soundIdArray = ParamStringArray("sound_id");

            // A non-negative damage is used as is. A negative one is a percentage of the object's
            // damage, so the default -100 means all of it.
            _damage = Param("damage", -100f);
            // parent_damage is also a percentage, so 50 gives a factor of 0.5 of the parent's
            // damage.
            _parentDamageFactor = Param("parent_damage", 0f)/100;
            _useScaleToDamage = ParamBool("scale_damage", false);
            _parentScale = ParamBool("parent_scale", true);
            _onContact = ParamBool("on_contact", true);

            string[] objectIds = ParamStringArray("object_id");
            if ( objectIds != null)
            {
                _partDataList = new List<PartData>();
                foreach (string objectId in objectIds)
                {
                    PartData pd = GameCore.GetPartData(objectId);
                    if ( pd != null)
                    {
                        _partDataList.Add(pd);
                    }
                }
            }
        }

        public override void RegisterEvents()
        {            
            MyObject.OnUpdate += Update;
            MyObject.OnCollision += OnCollision;
            MyObject.OnSeparation += OnSeparation;
            _contactList.Clear();
            _removeFromContactList.Clear();
        }

        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            if ( !_contactList.Contains(collisionObject))
            {
                _contactList.Add(collisionObject);
                MyObject.IgnoreCollisionMode = 3;

                if(_onContact)
                {
                    // A new contact spawns an object here only while the timer has already
                    // expired.
                    if ( _hitTimer <= 0)
                    {
                        CreateObject(contactPoint);
                    }

                    // A zero contact point yields a zero offset, so later spawns fall on this
                    // object's position.
                    if ( contactPoint != Vector2.Zero)
                    {
                        _lastHitOffset = contactPoint - MyObject.WorldPosition;
                    }
                    else
                    {
                        _lastHitOffset = Vector2.Zero;
                    }
                }
                else
                {
                    if (_hitTimer <= 0)
                    {
                        CreateObject(MyObject.WorldPosition);
                        _lastHitOffset = Vector2.Zero;
                    }
                }
            }
            else
            {
                // A contact already in the list only sets the collision mode.
                MyObject.IgnoreCollisionMode = 2;
            }
        }

        private void CreateObject(Vector2 position)
        {
            if (_partDataList != null && _partDataList.Count > 0)
            {
                MyLayer.CreateObjectByPartData(Utils.GetRandomItem(_partDataList), position,
                    _parentScale ? MyObject.WorldScale: Vector2.One, 0, MyObject.ZOrder, true);
            }
        }

        public void OnSeparation(GameObject gameObject)
        {
            if (_contactList != null && _contactList.Contains(gameObject))
            {
                _removeFromContactList.Add(gameObject);
            }
        }


        public void Update(float elapsedTime)
        {
            MyObject.IgnoreCollisionMode = 0;

            // The timer starts at 0, so a first contact is hit in the next update rather than in
            // OnCollision.
            _hitTimer -= elapsedTime;
            if (_contactList.Count > 0 && _hitTimer <= 0)
            {
                float damage;
                if (_parentDamageFactor > 0 && MyObject.ParentObject != null)
                {                    
                    damage = MyObject.ParentObject.Damage * _parentDamageFactor;                    
                }
                else
                {
                     // For example, object damage 40 with damage -50 gives 20. With dps_mode and a
                     // delay of 0.5 that becomes 10, and scale_damage then multiplies it by the
                     // main part's X scale.
                     damage = _damage >= 0 ? _damage : ( MyObject.Damage * (_damage / -100f));                    
                }

                if (_dpsMode)
                {
                    damage *= _hitDelay;
                }

                if( _useScaleToDamage)
                {
                    damage *= MyObject.GetMainPart().WorldScale.X;
                }

                // Queued removals are applied only in an update that hits, so a contact that
                // separated before it is not hit.
                foreach (GameObject go in _removeFromContactList)
                {
                    _contactList.Remove(go);
                }
                _removeFromContactList.Clear();

                // Walking backwards lets RemoveAt drop entries without skipping the ones not yet
                // visited.
                for (int i = _contactList.Count - 1; i >= 0; i--)
                {
                    GameObject go;
                    try
                    {
                        go = _contactList[i];
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if ( go.IsDestroyed)
                    {
                        _contactList.RemoveAt(i);
                    }
                    else
                    {
                        // An immortal contact is removed from the list but still receives the hit
                        // in this pass.
                        if (go.IsImmortal)
                        {
                            _contactList.RemoveAt(i);
                        }

                        if( MyObject.MyItem != null)
                        {
                            MyObject.MyItem.DoOnHitCollision(MyObject, go,  MyObject.WorldPosition, new Vector2( 0, -1), damage);
                        }

                        go.Hit(damage, MyObject.DamageType, MyObject);                  
                        // Each target gets its own spawn, all at the same offset position, while
                        // the sound plays from the target.
                        CreateObject(MyObject.WorldPosition + _lastHitOffset);                        
                        if (_soundIdArray != null)
                        {
                            go.PlaySound(Utils.GetRandomItem(_soundIdArray), 100, false);
                        }
                    }
                }

                // The timer restarts only after a hit pass; with no contacts, it keeps counting
                // down below 0.
                _hitTimer = _hitDelay;
            }
        }
    }
}
