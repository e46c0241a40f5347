/*
 * Draws a beam from the object's world position 2000 units along its world rotation, using the
 * ends of an emitted particle strip. Each update it clips the far end to the camera's horizontal
 * view and the level's vertical bounds, stretches an optional light child to the beam length, and
 * on each hit tick casts parallel rays across the beam width so every touched target is damaged
 * once. RegisterEvents divides by _hitDelay, which Init sets, to split the object's Damage into
 * ticks. The hero subclass only chooses which physics classes the rays test.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyreVel.Script
{
    public class BehaviorBeamPearcingBase : BehaviorScript
    {

        /// <summary>
        /// Countdown to the next hit tick, reduced by elapsedTime and reloaded from _hitDelay or
        /// from a share of LifeTime.
        /// </summary>
        protected float _hitTimer;
        /// <summary>
        /// Half the beam width in world units, e.g. width 20 at X scale 1.5 gives 15; it pads the
        /// clip bounds and sets the ray sweep.
        /// </summary>
        protected float _widthHalf;
        /// <summary>
        /// Seconds between ticks, from the hit_delay parameter in milliseconds (default 1000 gives
        /// 1.0).
        /// </summary>
        protected float _hitDelay;

        protected PhysClass _hitTo;

        protected GameObject _lightPart;

        protected Particle _startParticle;
        protected Particle _midParticle;
        protected Particle _endParticle;

        protected bool _isHitReady;
        protected bool _isLifeTimeHit;
        protected int _currHitCount;
        protected int _wantedHitCount;
        protected float _hitDamage;
        protected GameObject _lastChanceMainPart;

        /// <summary>
        /// Alpha of the first strip particle as emitted, later scaled by the object's own alpha.
        /// </summary>
        protected byte _startupAlpha;

        public override void RegisterEvents()
        {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnEditorUpdate += OnUpdate;
            MyObject.OnDestroy += OnDestroy;
            MyObject.OnDisable += OnDestroy;
            MyObject.OnDeactivate += OnDestroy;

            // Starting with the timer at zero and the hit ready makes the first update cast rays
            // at once.
            _currHitCount = 0;
            _hitTimer = 0;
            _isHitReady = true;


            // A LifeTime under 9999 is treated as finite, so Damage is a total split over the
            // ticks: LifeTime 2.5 and delay 1 give 3 ticks, and Damage 90 gives 30 per tick.
            if (MyObject.LifeTime < 9999)
            {
                _wantedHitCount = (int)(MyObject.LifeTime / _hitDelay) + 1;
                _hitDamage = (float)MyObject.Damage / _wantedHitCount;
                _isLifeTimeHit = true;
            }
            else
            {
                // Otherwise Damage is treated as a per-second rate scaled to one tick: Damage 40
                // with delay 0.5 gives 20 per tick.
                _wantedHitCount = 0;
                _hitDamage = MyObject.Damage * _hitDelay;
                _isLifeTimeHit = false;
            }
        }

        public override void Init()
        {
            if (MyObject.Emitter != null)
            {
                MyObject.Emitter.IsEmitedByBehavior = true;
            }
            _widthHalf = Param("width", 10) / 2 * MyObject.Scale.X;
            _hitDelay = Param("hit_delay", 1000) / 1000.0f;
            _lightPart = MyObject.GetChildByIdDeep("beam_light");
            
        }

        protected void OnDestroy()
        {
            // The null-conditional calls skip particles that were never assigned.
            _startParticle?.Destroy();
            _endParticle?.Destroy();
            _midParticle?.Destroy();
        }

        protected float GetRotation()
        {
            // Angle from the start particle to the end particle, so both must already be assigned.
            return Utils.GetRotationTo(_startParticle.WorldPosition, _endParticle.WorldPosition);
        }

        protected virtual void OnUpdate(float elapsedTime)
        {
            if (!MyObject.IsVisible || MyObject.IsDestroyed)
            {
                OnDestroy();
                return;
            }


            if (MyObject.Emitter != null)
            {
                // A missing strip, or one with fewer than two particles, is emitted again and its
                // ends are picked up: first is start, last is end, and the one before last is the
                // mid particle only when there are more than two.
                if (MyObject.Emitter.StripLine == null || MyObject.Emitter.StripLine.ParticleList.Count<2)
                {
                    MyObject.Emitter.Reset();
                    MyObject.Emitter.Emit(true);
                    MyObject.Emitter.StripLine.ParentTransformation = null;
                    _startParticle = MyObject.Emitter.StripLine.ParticleList[0];
                    _endParticle = MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - 1];
                    if (MyObject.Emitter.StripLine.ParticleList.Count > 2)
                    {
                        _midParticle = MyObject.Emitter.StripLine.ParticleList[MyObject.Emitter.StripLine.ParticleList.Count - 2];
                    }
                    _startupAlpha = _startParticle.Color.A;
                }
            }
            else
            {
                // Without an emitter, fresh unattached particles are made each frame so the
                // geometry and hit code below still have both ends.
                _startParticle = new Particle();
                _endParticle = new Particle();
            }
            _startParticle.Position = MyObject.WorldPosition;
            var c = _endParticle.SpriteColor;
            // RGB comes from the end particle and alpha is the startup alpha scaled by the
            // object's alpha, e.g. 200 * 128 / 255 gives 100.
            _startParticle.SpriteColor = new Color(c.R, c.G, c.B, (byte)(((float)_startupAlpha * MyObject.Color.A) / 255f));
            // With a mid particle the beam keeps full colour up to it and fades to zero alpha at
            // the end; otherwise both ends share one colour.
            if (_midParticle != null)
            {
                _midParticle.SpriteColor = _startParticle.SpriteColor;
                _endParticle.SpriteColor = new Color(_startParticle.SpriteColor, 0);
            }
            else
            {
                _endParticle.SpriteColor = _startParticle.SpriteColor;
            }

            _endParticle.Position = MyObject.WorldPosition + Utils.GetVelocityVector2(2000, MyObject.WorldRotation);

            

            //Collisions with cam
            
            
            int hitCount; // This variable stores how many times this beam will hit. It is used for devide damage by times
            // X is clipped against the camera view and Y against the level size, each widened by
            // half the beam width. When the start is inside, the end slides back along the line by
            // similar triangles: start (0,0), end (2000,1000), bound 1500 gives end (1500,750).
            // When the start is outside too, the beam collapses to zero length.
            if (_endParticle.Position.X > MyLevel.Camera.ViewBottomRightInWorld.X+_widthHalf)
            {
                if (_startParticle.Position.X < MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf)
                {
                    var x = MyLevel.Camera.ViewBottomRightInWorld.X + _widthHalf;
                    _endParticle.Position.Y -= (_endParticle.Position.Y - _startParticle.Position.Y) * (_endParticle.Position.X - x) / (_endParticle.Position.X - _startParticle.Position.X);
                    _endParticle.Position.X = x;
                }
                else
                {
                    _endParticle.Position = _startParticle.Position;
                }
            }
            else if (_endParticle.Position.X < MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf)
            {
                if (_startParticle.Position.X > MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf)
                {
                    var x = MyLevel.Camera.ViewTopLeftInWorld.X - _widthHalf;
                    _endParticle.Position.Y -= (_endParticle.Position.Y - _startParticle.Position.Y) * (_endParticle.Position.X - x) / (_endParticle.Position.X - _startParticle.Position.X);
                    _endParticle.Position.X = x;
                }
                else
                {
                    _endParticle.Position = _startParticle.Position;
                }
            } 
            if (_endParticle.Position.Y > MyLevel.Size.Y + _widthHalf)
            {
                if (_startParticle.Position.Y < MyLevel.Size.Y + _widthHalf)
                {
                    var y = MyLevel.Size.Y + _widthHalf;
                    _endParticle.Position.X -=  (_endParticle.Position.X - _startParticle.Position.X) * (_endParticle.Position.Y - y) / (_endParticle.Position.Y - _startParticle.Position.Y);
                    _endParticle.Position.Y = y;
                }
                else
                {
                    _endParticle.Position = _startParticle.Position;
                }
            }
            else if (_endParticle.Position.Y < -_widthHalf)
            {
                if (_startParticle.Position.Y > -_widthHalf)
                {
                    var y = -_widthHalf;
                    _endParticle.Position.X -= (_endParticle.Position.X - _startParticle.Position.X) * (_endParticle.Position.Y - y) / (_endParticle.Position.Y - _startParticle.Position.Y);
                    _endParticle.Position.Y = y;
                }
                else
                {
                    _endParticle.Position = _startParticle.Position;
                }
            }
            if (_midParticle != null)
            {
                // The mid particle sits 50 units back from the end, toward the start, so the fade
                // covers only the last stretch.
                _midParticle.Position = _endParticle.Position - Utils.GetVelocityVector2(50, Utils.GetRotationTo(_startParticle.WorldPosition, _endParticle.WorldPosition));
            }
            
            if (_lightPart != null)
            {
                // The light is placed at -len/2 on local Y and stretched so its frame height
                // covers len; with len 600, frame height 100 and world Y scale 2, it gets Y
                // position -150 and Y scale 3.
                Vector2 vec = _endParticle.WorldPosition - _startParticle.WorldPosition;
                var len = vec.Length();
                _lightPart.SetPosition(0, -len / 2f / MyObject.WorldScale.Y);
                _lightPart.SetScale(_lightPart.Scale.X, len / (_lightPart.FrameRectangle.Height * MyObject.WorldScale.Y));
            }
            
            // Hit controller
            if (_isLifeTimeHit)
            {
                // Hits still owed; each expiry counts one and spreads the rest over LifeTime, e.g.
                // LifeTime 1.5 with 3 owed sets the next tick 0.5 away.
                hitCount = _wantedHitCount-_currHitCount;
                
                if (hitCount > 0)
                {
                    _hitTimer -= elapsedTime;
                    if (_hitTimer <= 0)
                    {
                        _currHitCount++;
                        _hitTimer = MyObject.LifeTime / hitCount;
                        _isHitReady = true;
                    }
                }
            }
            else
            {
                // Continuous mode never multiplies damage and simply reloads the fixed delay.
                hitCount = 1;
                _hitTimer -= elapsedTime;
                if (_hitTimer <= 0)
                {
                    _hitTimer = _hitDelay;
                    _isHitReady = true;
                }
            }
            if (_isHitReady)
            {
                List<RayCastResult> hitList = new List<RayCastResult>();
                // Offsets run from -half width in steps of at most 10: half width 25 gives -25,
                // -15, -5, 5, 15, and half width 0 casts no ray at all.
                for (float i = -_widthHalf; i < _widthHalf; i += Math.Min(_widthHalf, 10)) 
                {
                    var list = MyObject.MyLevel.GetRayCastResultList(Utils.GetParallelPoint(_startParticle.Position, MyObject.WorldRotation, i), Utils.GetParallelPoint(_endParticle.Position, MyObject.WorldRotation, i), _hitTo);
                    foreach (var newHit in list)
                    {
                        // A target found by several rays is kept once, with the result from the
                        // earliest ray.
                        if (hitList.Where(rr => rr.TargetObject == newHit.TargetObject).Count() == 0)
                        {
                            hitList.Add(newHit);
                        }
                    }
                }
                
                foreach (var hit in hitList)
                {
                    var rot = GetRotation();
                    var obj = hit.TargetObject;
                    float dmg = _hitDamage;
                    // The flag is cleared only when a target is found, so a tick that finds
                    // nothing casts again on later frames.
                    _isHitReady = false;
                    // When LifeTime is no more than this frame's time, the tick also carries the
                    // hits still owed: 30 per hit with 2 owed deals 60.
                    if (MyObject.LifeTime <= elapsedTime)
                    {
                        dmg *= hitCount;
                        
                    }


                    if (obj.HitOnCollision && !obj.IsImmortal)
                    {
                        obj.Hit(dmg, MyObject.DamageType, MyObject);
                    }
                    if (obj.IsAlive)
                    {
                        obj.DoOnCollision(MyObject, hit.CollisionPosition, hit.CollisionNormal); // Even there is immortal, colider will check if it still touch object
                    }
                }
            }
        }
    }
    public class BeamPearcingHero : BehaviorBeamPearcingBase
    {
        public override void Init()
        {
            base.Init();
            // Rays from the hero beam test enemies, heroes, bosses and level geometry.
            _hitTo = (PhysClass)(PhysClass.Enemy | PhysClass.Hero | PhysClass.Boss | PhysClass.Level);
        }

    }
}
