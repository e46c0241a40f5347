/*
 * Damages this object once per hit delay while it touches other objects, and starts its exit after
 * a configured number of hits. OnCollision records each new contact and hits at once. OnSeparation
 * only queues the object for removal. Update applies the queued removals, drops destroyed contacts
 * and repeats a hit when the timer runs out. Both contact lists come from the shared allocator and
 * are cleared on every RegisterEvents.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Script
{
    public class OnCollisionHitCountExit : ExitStateBehavior
    {
        private float _hitTimer;
        private float _hitDelay;
        private int _hitCount;
        private int _exitHitCount;
        private List<GameObject> _contactList;
        private List<GameObject> _removeFromContactList;
        private List<PhysClass> _ignorePhysClassList;

        public override void Init()
        {
            base.Init();

            _contactList = GameCore.Allocator.GetGameObjectList();
            _removeFromContactList = GameCore.Allocator.GetGameObjectList();
            // The parameter is divided by 1000 before use, so the default of 1000 gives a delay of
            // 1 in elapsedTime units.
            _hitDelay = Param("hit_delay", 1000) / 1000;
            _exitHitCount = ParamInt("hit_count", 1);

            string[] ignorePhysClassNames = ParamStringArray("ignore_phys_class");
            if ( ignorePhysClassNames != null)
            {
                foreach(string name in ignorePhysClassNames)
                {
                    PhysClass physClass = DataUtils.GetPhysClassByString(name);
                    // Names that resolve to PhysClass.Undefined are skipped, and the list stays
                    // null when none resolve.
                    if( physClass != PhysClass.Undefined)
                    {
                        if( _ignorePhysClassList == null)
                        {
                            _ignorePhysClassList = new List<PhysClass>();
                        }
                        _ignorePhysClassList.Add(physClass);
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
            // Contacts of an ignored physics class are neither recorded nor counted.
            if( _ignorePhysClassList != null && _ignorePhysClassList.Contains(collisionObject.PhysClass))
            {
                MyObject.IgnoreCollisionMode = 2;
            }
            else if (!_contactList.Contains(collisionObject))
            {
                _contactList.Add(collisionObject);
                MyObject.IgnoreCollisionMode = 3;                

                DoHit(collisionObject);
            }
            else
            {
                MyObject.IgnoreCollisionMode = 2;
            }
        }

        public void OnSeparation(GameObject gameObject)
        {
            if (_contactList != null && _contactList.Contains(gameObject))
            {
                // Removal waits for the next Update in which the hit timer has expired, and
                // happens before that update's hit.
                _removeFromContactList.Add(gameObject);
            }
        }

        private void DoHit( GameObject collisionObject)
        {
            // StartExit runs before MyObject.Hit, so the hit that reaches the count still applies
            // its damage of 1. With hit_count 3, the first contact is hit 1 and two later timed
            // hits reach 3.
            _hitCount++;
            _hitTimer = _hitDelay;
            if ( _hitCount >= _exitHitCount)
            {
                StartExit();
            }

            MyObject.Hit(1, DamageTypeEnum.Collision, collisionObject);
        }

        public void Update(float elapsedTime)
        {
            MyObject.IgnoreCollisionMode = 0;

            _hitTimer -= elapsedTime;
            if (_contactList.Count > 0 && _hitTimer <= 0)
            {               

                foreach (GameObject go in _removeFromContactList)
                {
                    _contactList.Remove(go);
                }
                _removeFromContactList.Clear();

                // Iterating backwards keeps RemoveAt from shifting entries not yet visited.
                for (int i = _contactList.Count - 1; i >= 0; i--)
                {
                    if (_contactList[i].IsDestroyed)
                    {
                        _contactList.RemoveAt(i);
                    }
                }

                if (_contactList.Count > 0)
                {
                    // Only the first remaining contact is hit, so several contacts at once still
                    // add one hit per delay.
                    DoHit(_contactList[0]);
                }
            }
        }
    }
}
