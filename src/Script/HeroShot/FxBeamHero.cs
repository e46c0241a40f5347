/*
 * A hero beam that also launches effect children that travel along the beam. Init reads fx_id,
 * fx_speed (default 1000) and fx_delay in milliseconds, converted to seconds. Effects run only if
 * part data was found for fx_id. OnUpdate spawns a child each time the timer runs down and places
 * every child from its age. A child that reaches the beam's length fires its collision on the
 * beam's target and is removed.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using SyreVel.JnG;

namespace SyreVel.Script.HeroShot {
    public class FxBeamHero : BeamHero {
        PartData _fxObjectData;
        List<GameObject> _fxObjectList;
        FloatRange _fxDelayRange;
        float _fxSpeed;
        float _fxTimer;

        public override void Init() {
            base.Init();

            var id = ParamString("fx_id");
            if (id != null) {
                _fxObjectData = GameCore.GetPartData(id);
                if (_fxObjectData != null) {
                    // The list is created only when part data exists; OnUpdate touches it only
                    // under the same _fxObjectData check.
                    _fxObjectList = GameCore.Allocator.GetGameObjectList();
                }
            }

            _fxSpeed = Param("fx_speed", 1000f);
            _fxDelayRange = ParamRange("fx_delay", 1000f) / 1000f;
        }

        protected override void OnUpdate(float elapsedTime) {
            base.OnUpdate(elapsedTime);

            if (_fxObjectData != null) {
                // _fxTimer starts at 0, so the first effect spawns on the first update; later
                // spawns are spaced by a random value from fx_delay.
                if (Utils.ChangeValueToTarget(ref _fxTimer, 0f, elapsedTime)) {
                    _fxTimer = _fxDelayRange.GetRandom();

                    var o = MyObject.CreateChildByPartData(_fxObjectData);
                    o.SetVelocity(0f, _fxSpeed);
                    _fxObjectList.Add(o);
                }

                if (_startParticle != null && _endParticle != null) {
                    var rotation = GetRotation();
                    var dist = Utils.GetDistance(_startParticle.WorldPosition, _endParticle.WorldPosition);
                    var endpoint = Utils.GetVelocityVector2(dist, rotation);

                    // update fx object
                    for (int i = _fxObjectList.Count - 1; i >= 0; i--) {
                        var o = _fxObjectList[i];
                        o.SetVelocity(0f, _fxSpeed);
                        // The position comes from the child's age rather than from integrating its
                        // velocity. For example, at speed 1000 and age 0.3 s the position is (0,
                        // -300), which ends the child on a beam 250 long.
                        var pos = new Vector2(0, -_fxSpeed * o.Timer);

                        if (pos.Length() >= dist) {
                            o.Destroy();
                            // The child is snapped to the exact beam end before DoOnCollision,
                            // using the beam's target, end particle position and collision normal.
                            o.SetPosition(0, -dist);
                            o.DoOnCollision(_targetObject, _endParticle.WorldPosition, _collisionNormal);
                            _fxObjectList.RemoveAt(i);
                        } else {
                            o.SetPosition(pos);
                        }
                    }
                }
            }
        }
    }
}
