/*
 * GravityHole pulls nearby shot enemies toward its object and kills them on contact, and
 * HeroDeviceGravityHole spawns that hole while the slot button is held. Every 0.1 seconds the hole
 * rescans for live ShotEnemy targets within gravity_radius and adds them to its list. Each frame
 * it turns every listed target's heading toward the hole at up to 300 degrees per second, keeps
 * the target's speed, and kills it inside kill_radius. The device places the hole 190 units from
 * the hero each frame and drains mana per second. On release, or when mana runs out, it replaces
 * the hole with a blast object and unsubscribes its own update handler.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class GravityHole : BehaviorScript
    {
        List<GameObject> _targetList;
        float _targetTimer = 0;

        float _gravityRadius;
        float _killRadiusSq;

        PartData _killEffectData;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
        }

        public override void Init()
        {
            base.Init();

            _targetList = GameCore.Allocator.GetGameObjectList();

            _gravityRadius = Param("gravity_radius", 190);
            _killRadiusSq = Param("kill_radius", 60);
            // Only the squared radius is kept, so the per-target test can use DistanceSquared; the
            // default 60 becomes 3600.
            _killRadiusSq *= _killRadiusSq;

            _killEffectData = GameCore.GetPartData("gravity_hole_kill_effect");
        }

        void OnUpdate(float elapsedTime)
        {
            if (Utils.ChangeValueToTarget(ref _targetTimer, 0, elapsedTime))
            {
                // Reset to 0.1, so the range query runs about ten times a second rather than every
                // frame.
                _targetTimer = .1f;

                List<GameObject> list = MyObject.MyLevel.GetVisibleObjectsInRangeInAllPhysLayers(MyObject.WorldPosition,
                                                                                                 TargetClass.ShotEnemy,
                                                                                                 _gravityRadius,
                                                                                                 _targetList);
                int len = list.Count;
                for (int i = 0; i < len; i++)
                {
                    var gameObject = list[i];
                    // Targets that are already destroyed or killed when found are not added, so
                    // the list starts with live targets only.
                    if (!gameObject.IsDestroyed &&
                        !gameObject.IsKilled)
                        _targetList.Add(gameObject);
                }
                GameCore.Allocator.DeleteAliasingGameObjectList(list);
            }

            // Iterates backwards so that RemoveAt on the current index leaves the lower, unvisited
            // indices in place.
            for (int i = _targetList.Count - 1; i >= 0; i--)
            {
                var target = _targetList[i];
                if (target.IsDestroyed ||
                    target.IsKilled)
                    _targetList.RemoveAt(i);
                else
                {
                    float rotation = MathHelper.ToDegrees(target.Rotation);
                    float targetRotation = MathHelper.ToDegrees(target.GetRotationToTarget(MyObject, target.Rotation));
                    // Angles are compared in degrees; back tells ChangeAngleToTarget which way to
                    // turn, chosen by whether the current heading is numerically above the target
                    // heading.
                    bool back = rotation > targetRotation;

                    Utils.ChangeAngleToTarget(ref rotation, targetRotation, 300 * elapsedTime, back);

                    if (Vector2.DistanceSquared(MyObject.WorldPosition, target.WorldPosition) <= _killRadiusSq)
                    {
                        // A target killed here still has its rotation and velocity set below,
                        // after it is removed from the list.
                        target.Kill();
                        target.MyLayer.CreateObjectByPartData(_killEffectData,
                                                              target.Position,
                                                              Vector2.One,
                                                              0,
                                                              target.ZOrder,
                                                              false);

                        _targetList.RemoveAt(i);
                    }

                    target.SetRotation(MathHelper.ToRadians(rotation));
                    // Velocity is rebuilt from the old speed and the new heading, so the pull
                    // bends the target's path while keeping its speed magnitude.
                    target.SetVelocity(Utils.GetVelocityVector2(target.Velocity.Length(), target.Rotation));
                }
            }
        }
    }

    public class HeroDeviceGravityHole : ItemBehaviorScript
    {
        GameObject _holeObject;
        PartData _holeData;
        PartData _blastData;

        Vector2 _offset;
        
        float _manaPerSec;

        bool _isActivated;

        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
        }

        public override void Init()
        {
            base.Init();

            _holeData = GameCore.GetPartData("gravity_hole");
            _blastData = GameCore.GetPartData("gravity_hole_blast");

            _manaPerSec = Param("mana", 0);
            // A fixed 190-unit offset from the hero's world position, applied without rotation.
            _offset = new Vector2(190, 0);
        }

        public override void StartInSlot()
        {
            base.StartInSlot();            
        }

        void OnActivated()
        {
            // Subscribes only when not already running; OnUpdate sets the flag on its first held
            // frame and unsubscribes itself on release.
            if (!_isActivated)
            {
                MyObject.OnUpdate += OnUpdate;
            }
        }

        void ShotBlast()
        {
            _holeObject.MyLayer.CreateObjectByPartData(_blastData,
                                                       _holeObject.WorldPosition,
                                                       _holeObject.Scale,
                                                       0,
                                                       _holeObject.ZOrder);
            // Once the blast replaces the hole, the hole is destroyed and the reference cleared,
            // so the next press creates a new hole.
            _holeObject.Destroy();
            _holeObject = null;
        }

        void OnUpdate(float elapsedTime)
        {
            // The hole lives only while the button is held and the hero has any mana left.
            if (MySlot.IsButtonDown &&
                MyHero.ManaPercent > 0)
            {
                if (_holeObject == null)
                    _holeObject = MyObject.MyLayer.CreateObjectByPartData(_holeData,
                                                                          MyHero.MyObject.WorldPosition,
                                                                          Vector2.One,
                                                                          0,
                                                                          MyHero.MyObject.ZOrder + 1);
                if (_holeObject != null)
                    _holeObject.Position = MyHero.MyObject.WorldPosition + _offset;

                // The mana parameter is a per-second rate: with mana 30 and a 0.02-second frame,
                // 0.6 mana is spent.
                MyHero.UseMana(_manaPerSec * elapsedTime);

                _isActivated = true;
            }
            else
            {
                if (_holeObject != null)
                    ShotBlast();

                _isActivated = false;
                MyObject.OnUpdate -= OnUpdate;
            }
        }
    }
}
