/*
 * Spawns a ring of balls that circle the hero as drones. When the slot start ends, Deploy creates
 * ball_count balls and registers them with the hero as drones. In mode 0 the ring grows from
 * radius 0 to the radius parameter while the balls scale up and spin faster. In mode 1 it spins at
 * full speed around the drone centre. When every ball is gone, a one-second timer runs and Deploy
 * builds a fresh ring.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;
using System;

namespace SyreVel.Script
{
    public class HeroEquipmentCirculus : ItemBehaviorScript
    {
        /// <summary>
        /// Entries are set to null when their ball is destroyed, so the count stays fixed and the
        /// angular spacing does not shift.
        /// </summary>
        List<GameObject> _ballList;
        int _ballCount = 1;
        int _mode = 0;
        float _rotation;

        float _maxRadius;
        float _radius;

        float _orbitOffset;

        float _rotationSpeed;
        float _collisionDPS;

        float _deployTimer;

        PartData _ballData;

        public override void RecalculateParams()
        {
            base.RecalculateParams();
            
            _collisionDPS = Param("collision_dps", 0);
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            MyItem.OnStartInSlotEnd += OnStartInSlotEnd;
        }

        public float GetFinalCollisionDPS()
        {
            // Collision damage scales with the hero's drone factor: 20 DPS with a factor of 1.5
            // gives 30.
            if (MyHero != null)
                return _collisionDPS * MyHero.DroneCollisionDamageFactor;

            return _collisionDPS;
        }

        public override bool TryGetParamSummary(string name, out float value, out float finalValue)
        {
            // Only collision_dps_per_drone is answered here, with the base and scaled DPS; other
            // names go to the base class.
            if (Utils.Equals(name, "collision_dps_per_drone"))
            {
                value = _collisionDPS;
                finalValue = GetFinalCollisionDPS();
            }
            else return base.TryGetParamSummary(name, out value, out finalValue);
            return true;
        }

        protected virtual void OnStartInSlotEnd()
        {
            if (GameCore.IsMainMenuEnabled)
                return;

            _orbitOffset = 0;

            _maxRadius = Param("radius", 0);
            _ballCount = ParamInt("ball_count", 1);
            _ballData = GameCore.GetPartData("hero_drone_circulus_ball");

            // Higher item levels spin slower, from 7.25 radians per second at level 0 down to 6 at
            // level 3 and above.
            switch (MyItem.Level)
            {
                case 0:
                    _rotationSpeed = 7.25f;
                    break;

                case 1:
                    _rotationSpeed = 7f;
                    break;

                case 2:
                    _rotationSpeed = 6.5f;
                    break;

                default:
                    _rotationSpeed = 6f;
                    break;
            }

            _deployTimer = 0;
            Deploy();
        }

        private void Deploy()
        {
            // The previous list goes to DeleteAliasingGameObjectList before a new list sized for
            // _ballCount is fetched.
            GameCore.Allocator.DeleteAliasingGameObjectList(_ballList);
            _ballList = GameCore.Allocator.GetGameObjectList(_ballCount);

            MyObject.IsRotationFixed = true;
            // The group starts back at the hero origin so growth positions carry the drone
            // centre offset only once.
            MyObject.SetPosition(Vector2.Zero);

            for (int i = 0; i < _ballCount; i++)
            {
                var ball = MyObject.CreateChildByPartData(_ballData);

                // Damage is fixed at deployment, so later changes to the drone factor apply from
                // the next Deploy.
                ball.Damage = GetFinalCollisionDPS();
                ball.SetScale(.01f);
                ball.Activate();
                ball.MyItem = MyItem;

                MyHero.RegisterDrone(ball);
                _ballList.Add(ball);
            }

            _radius = 0;
            _mode = 0;
        }

        public override void Update(float elapsedTime)
        {
            if (elapsedTime == 0)
                return;

            if (_ballList != null)
            {
                int droneDestroyCount = 0;

                if (_mode == 0)
                {
                    // Growth speed is 80 times the rotation speed. At level 0 that is 580 units
                    // per second, so a radius of 116 is reached in 0.2 seconds.
                    if (Utils.ChangeValueToTarget(ref _radius, _maxRadius, 80 * _rotationSpeed * elapsedTime))
                        _mode = 1;

                    // Spin and scale follow the grown fraction: halfway out, the ring turns at
                    // half speed and each ball is at scale 0.5.
                    _rotation += _radius / _maxRadius * _rotationSpeed * elapsedTime;
                    _orbitOffset = _radius / _maxRadius * 40;

                    for (int b = 0; b < _ballList.Count; b++)
                    {
                        if (_ballList[b] == null || _ballList[b].IsDestroyed)
                        {
                            _ballList[b] = null;
                            droneDestroyCount++;
                        }
                        else
                        {
                            // In this mode the group sits at the origin, so each ball carries the
                            // drone centre offset itself. Spacing the angles by 2π divided by the
                            // list count puts 4 balls 90 degrees apart.
                            _ballList[b].SetPosition(MyHero.DroneCenterOffset + Utils.GetVelocityVector2(_radius * MyHero.DroneRadiusFactor,
                                                                                                         _rotation + MathHelper.TwoPi / _ballList.Count * b));
                            _ballList[b].SetScale(_orbitOffset / 40);
                        }
                    }
                }
                else if (_mode == 1)
                {
                    _rotation += _rotationSpeed * elapsedTime;

                    // In mode 1 the group object carries the centre offset, rotated by the hero's
                    // rotation, and the balls are placed relative to it.
                    MyObject.SetPosition(Utils.RotateVector2(MyHero.DroneCenterOffset, MyHero.MyObject.WorldRotation));

                    for (int b = 0; b < _ballList.Count; b++)
                    {
                        if (_ballList[b] == null || _ballList[b].IsDestroyed)
                        {
                            _ballList[b] = null;
                            droneDestroyCount++;
                        }
                        else
                        {
                            _ballList[b].OldPosition = _ballList[b].Position;
                            _ballList[b].SetPosition(Utils.GetVelocityVector2(_radius * MyHero.DroneRadiusFactor,
                                                                              _rotation + MathHelper.TwoPi / _ballList.Count * b));
                        }
                    }
                }

                // The timer starts only when every slot is empty and no countdown is running, so
                // later frames do not restart it.
                if (droneDestroyCount >= _ballList.Count &&
                    _deployTimer <= 0)
                    _deployTimer = 1;

                if (_deployTimer > 0 &&
                    Utils.ChangeValueToTarget(ref _deployTimer, 0, elapsedTime))                
                    Deploy();
            }
        }
    }
}
