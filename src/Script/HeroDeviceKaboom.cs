/*
 * Activating the device detonates the hero's position and then each drone in turn. The first blast
 * hits everything of the listed target classes within radius of the hero. After a 0.1-second
 * delay, OnUpdate detonates and destroys the first drone in its cloned list every 0.05 seconds
 * until no drones remain. It then unsubscribes and allows the next activation. Each blast deals
 * the hero's total DPS scaled by total_dps_percent, and mana is spent once per activation.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
    public class HeroDeviceKaboom : ItemBehaviorScript
    {
        TargetClass _targetClass = TargetClass.ShotEnemy | TargetClass.DroneEnemy| TargetClass.Asteroid |
                                  TargetClass.UnderWaterMineBomb | TargetClass.EnemyProjectile;
        float _mana;
        float _radius;
        float _physForce;
        
        float _totalDPSFactor;
        float _exploTimer;

        PartData _exploData;
        PartData _hitEffectData;

        List<GameObject> _droneList;

        bool _isActivated;

        public override void RegisterEvents()
        {
            MyItem.OnActivated += OnActivated;
            _isActivated = false;
        }

        public override void RecalculateParams()
        {
            base.RecalculateParams();

            _mana = Param("mana", 100);
            _radius = Param("radius", 0);
            _totalDPSFactor = Param("total_dps_percent", 100);
            // Stored as a fraction: total_dps_percent 150 gives 1.5, so a hero with 200 total DPS
            // deals 300 per blast.
            _totalDPSFactor /= 100;

            _exploData = GameCore.GetPartData("explo_item_device_kaboom");
            _hitEffectData = GameCore.GetPartData("hit_item_device_kaboom");
            
            _physForce = Param("force", 0);
        }

        void OnActivated()
        {
            // _isActivated blocks a second chain while drones from the first are still being
            // detonated.
            if (!_isActivated)
            {
                MyObject.OnUpdate += OnUpdate;

                // Works on a clone, so the removals below affect only this list and not
                // MyHero.DroneList.
                _droneList = GameCore.Allocator.CloneGameObjectList(MyHero.DroneList);

                MyHero.MyObject.MyLayer.CreateObjectByPartData(_exploData,
                                                               MyHero.MyObject.WorldPosition,
                                                               Vector2.One,
                                                               0,
                                                               MyHero.MyObject.ZOrder);

                MyHero.MyObject.MyLevel.ShockHit(MyHero.MyObject,
                                                    MyHero.MyObject.WorldPosition,
                                                    _radius,
                                                    _targetClass, DamageTypeEnum.Explosion,
                                                    MyHero.GetTotalDPS() * _totalDPSFactor,
                                                    _physForce);

                _exploTimer = .1f;

                MyHero.UseMana(_mana);

                _isActivated = true;
            }
        }

        void OnUpdate(float elepsedTime)
        {
            // Drones destroyed in the previous frame, including the one detonated last, are
            // dropped here first, so index 0 is a live drone when the timer fires.
            for (int i = _droneList.Count - 1; i >= 0; i--)
                if (_droneList[i].IsDestroyed) 
                    _droneList.RemoveAt(i);

            if (_droneList.Count <= 0)
            {
                MyObject.OnUpdate -= OnUpdate;
                _isActivated = false;
            }
            else
            {
                if (Utils.ChangeValueToTarget(ref _exploTimer, 0, elepsedTime))
                {
                    // With 4 drones, detonations occur about 0.1, 0.15, 0.2 and 0.25 seconds after
                    // activation, and the chain ends on the frame after the last one.
                    _exploTimer = .05f;

                    int index = 0;
                    var dropObject = _droneList[index];

                    var explo = dropObject.MyLayer.CreateObjectByPartData(_exploData,
                                                                           dropObject.WorldPosition,
                                                                           Vector2.One,
                                                                           0,
                                                                           dropObject.ZOrder);

                    // The explosion is given the layer's scroll speed as its velocity.
                    explo.SetVelocity(explo.MyLayer.ScrollSpeed);

                    dropObject.MyLevel.ShockHit(MyHero.MyObject, 
                                                dropObject.WorldPosition,
                                                _radius,
                                                _targetClass, DamageTypeEnum.Explosion,
                                                MyHero.GetTotalDPS() * _totalDPSFactor,
                                                _physForce);

                    dropObject.Destroy();
                }
            }
        }
    }
}
