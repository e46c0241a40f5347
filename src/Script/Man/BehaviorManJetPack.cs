/*
 * A jetpack soldier. It hovers on random thrust, sometimes hunts toward the nearest hero, and
 * backs away from a hero that is too close. Its arm aims and fires bursts. In eject mode it is
 * immortal and skips all logic until its upward motion ends. Shock hits and damaging hits end it
 * either by switching to an explosion (one in three) or by a salto. JetPackGun and JetPackBazooka
 * only choose the shot part data; the bazooka also sets recoil factor 2.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.Man {
    public class BehaviorManJetPackBase : BehaviorManBase {
        protected PartData _shotData;

        protected FloatRange _fireDelayRange;
        protected float _shotSpeed;

        /// <summary>
        /// Starts at 0, so the first shot drops it to -1 and ends a burst at once: the first volley
        /// is a single shot.
        /// </summary>
        protected int _burstCount;
        protected float _burstTimer;

        protected IntRange _burstCountRange;
        protected FloatRange _burstDelayRange;

        /// <summary>
        /// Scales the impulse opposite to each shot's velocity; it stays 0 unless a subclass sets
        /// it.
        /// </summary>
        protected float _shotBackForceFactor;

        #region State variables
        GameObject _nearestHeroObject;
        Vector2 _thrust;
        float _rotationToHero;
        float _fireTimer;
        GameObject _armObject;

        // firing
        bool _readyToFire = false;

        // eject mode
        bool _ejectMode = false;
        #endregion

        public override void RegisterEvents() {
            MyObject.OnUpdate += OnUpdate;
            MyObject.OnShockHit += OnShockHit;
            MyObject.OnHitBegin += OnHitBegin;
            MyObject.OnAnimEnd += OnAnimEnd;
        }

        public override void Init() {
            base.Init();

            _armObject = MyObject.GetChildByIdFlat("arm");

            _ejectMode = ParamBool("eject_mode");
            // An ejected soldier starts immortal; OnUpdate clears both flags once it stops rising.
            SetImmortal(_ejectMode);

            _burstCountRange = ParamIntRange("burst");
            _burstDelayRange = ParamRange("burst_delay") / 1000f;
            _fireDelayRange = ParamRange("fire_delay") / 1000f;
            _shotSpeed = Param("shot_speed", 700f);


            SetDirectionByFlip();
            SetState(ManStateEnum.JetPackIdle, _direction);

            _fireTimer = _fireDelayRange.GetRandom();
            _stateTimer = Utils.GetRandom(0.2f, 0.35f);

            // The initial thrust has X in -200..200 and a strong negative Y of -900..-1500.
            _thrust = new Vector2(Utils.GetRandom(-200, 200, false), Utils.GetRandom(-900, -1500, false));
        }

        protected override void SetState(ManStateEnum state, ManDirectionEnum direction) {
            base.SetState(state, direction);
            _state = state;
        }

        private void OnAnimEnd() {
            _readyToFire = true;
        }

        /// <summary>
        /// Whenever the arm's rotation lies outside [-2, -0.6), the body faces the hero's side. The
        /// body then tilts by a quarter of the arm's rotation plus 0.6. For example, with arm
        /// rotation -1 and positive scale, the body rotation is 0.6 - 0.25 = 0.35.
        /// </summary>
        private void UpdateArm(float elapsedTime) {
            // set flip
            var rotation = _armObject.Rotation;

            if (rotation < -0.6f && rotation >= -2f) {
                // no flip
            } else {
                if (MyObject.Scale.X < 0) {
                    if (_rotationToHero < 0) {
                        SetDirection(ManDirectionEnum.West);
                    }
                } else {
                    if (_rotationToHero > 0) {
                        SetDirection(ManDirectionEnum.East);
                    }
                }
            }

            if (MyObject.Scale.X < 0) {
                MyObject.Rotation = -0.6f - rotation / 4f;
            } else {
                MyObject.Rotation = 0.6f + rotation / 4f;
            }

            // fire
            if (_readyToFire) {
                // The fire timer counts down only after the burst timer has reached 0, and only
                // while _readyToFire is set.
                if (Utils.ChangeValueToTarget(ref _burstTimer, 0f, elapsedTime)) {
                    _fireTimer -= elapsedTime;
                }
            }

            if (_fireTimer <= 0) {
                _readyToFire = false;
                _armObject.SpriteRenderer.ChangeAnim("fire", _armObject.CurrentState.AnimDuration);
                _armObject.SpriteRenderer.Animator.IsLooped = false;

                // The shot starts 16 units along the arm, shifted by (0, -3). It also receives the
                // layer's scroll velocity, so its speed relative to the scrolling layer is
                // _shotSpeed.
                var shotPosition = _armObject.WorldPosition + Utils.GetVelocityVector2(16f, _armObject.WorldRotation) + new Vector2(0, -3);
                var shotObject = MyObject.MyLayer.CreateObjectByPartData(_shotData, shotPosition, Vector2.One, _armObject.WorldRotation, MyObject.ZOrder - 1, true);
                var shotVelocity = Utils.GetVelocityVector2(_shotSpeed, shotObject.Rotation) + MyLevel.ScrollSpeed * MyLayer.ScrollFactor;
                shotObject.SetVelocity(shotVelocity);

                // apply counter force
                MyObject.ApplyLinearImpulse(shotVelocity * -1 * _shotBackForceFactor);

                // Within a burst, shots are spaced by burst_delay. After the last shot a new count
                // is rolled, and the next burst waits for burst_delay and then fire_delay, because
                // the fire timer is frozen while the burst timer runs.
                _burstCount--;
                if (_burstCount <= 0) {
                    _fireTimer = _fireDelayRange.GetRandom();
                    _burstCount = _burstCountRange.GetRandom();
                    _burstTimer = _burstDelayRange.GetRandom();
                } else {
                    _fireTimer = _burstDelayRange.GetRandom();
                    _burstTimer = 0f;
                }
            }
        }

        protected void OnUpdate(float elapsedTime) {
            // hero
            _nearestHeroObject = MyObject.FindNearestHeroObject(0);
            _rotationToHero = MyObject.GetRotationToTarget(_nearestHeroObject);

            // eject mode
            if (_ejectMode) {
                // While Y velocity is negative, everything else is skipped. Once Y velocity is 0
                // or more, eject mode ends for good and the soldier becomes mortal.
                if (MyObject.Velocity.Y >= 0) {
                    _ejectMode = false;
                    SetImmortal(false);
                } else {
                    return;
                }
            }

            // arm
            UpdateArm(elapsedTime);

            // state timer
            _stateTimer -= elapsedTime;

            // state machine
            {
                switch (_state) {
                    // Idle rerolls its thrust every 0.2–0.5 s and enters Hunt when GetRandom(3)
                    // returns 0. Hunt then lasts for the timer that was just rolled.
                    case ManStateEnum.JetPackIdle:
                        if (_stateTimer <= 0) {
                            _thrust = new Vector2(Utils.GetRandom(-350, 350, false), Utils.GetRandom(-400, -930, false));
                            _stateTimer = Utils.GetRandom(0.2f, 0.5f);

                            if (Utils.GetRandom(3) == 0) {
                                SetState(ManStateEnum.JetPackHunt, _direction);
                            }
                        }
                        break;

                    // Hunt pushes toward the hero at 1000 and upward by 800 every frame; when its
                    // timer expires, Idle resumes with a longer 0.5–1.5 s timer.
                    case ManStateEnum.JetPackHunt:
                        if (_stateTimer <= 0) {
                            _stateTimer = Utils.GetRandom(0.5f, 1.5f);
                            SetState(ManStateEnum.JetPackIdle, _direction);
                        }

                        _thrust = Utils.GetVelocityVector2(1000, _rotationToHero) + new Vector2(0, -800);
                        break;
                }
            }

            // update velocity
            {
                // hero
                if (_nearestHeroObject != null) {
                    // Inside 300 units, the thrust points away from the hero with strength (300 -
                    // dist) * 4, plus 600 upward. For example, at distance 100 the push is 800
                    // away.
                    var dist = Utils.GetDistance(MyObject.WorldPosition, _nearestHeroObject.WorldPosition);
                    if (dist < 300f) {
                        _thrust = Utils.GetVelocityVector2(Math.Max(0f, 300f - dist) * 4f, _rotationToHero + (float)Math.PI) + new Vector2(0, -600);
                    }
                }
                MyObject.ApplyForce(_thrust.X, _thrust.Y);

                // max speed
                var scrollVelocity = MyLevel.ScrollSpeed * MyLayer.ScrollFactor;
                MyObject.SetVelocity(Utils.Clamp(
                    MyObject.Velocity - scrollVelocity,
                    new Vector2(-200, -150),
                    new Vector2(200, 100)
                    ) + scrollVelocity);
            }
        }

        /// <summary>
        /// Ignored in eject mode. The salto strength is the larger force component, capped at 1000.
        /// In one case out of three the soldier becomes an explosion; otherwise it saltos with a
        /// vector built from physForce.X/4..physForce.X and -strength/2..-strength, then is killed.
        /// </summary>
        protected void OnShockHit(DamageTypeEnum damageType, Vector2 physForce, GameObject hittingObject) {
            if (_ejectMode) return;

            // get salto force
            var strength = Math.Max(Math.Abs(physForce.X), Math.Abs(physForce.Y));
            if (strength > 1000) {
                strength = 1000;
            }

            var switchMode = Utils.GetRandom(3);
            if (switchMode == 0) {
                MyObject.SwitchToObject("man_death_explo", true, _switchOffset, SwitchObjectKillModeEnum.Kill);
            } else {
                TurnToSalto(
                    Utils.GetRandomVector2(physForce.X / 4f, -strength / 2f, physForce.X, -strength),
                    true);
                MyObject.Kill();
            }
        }

        protected void OnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject) {
            // The ejected soldier is immortal, so its damage is zeroed.
            if (_ejectMode) {
                damage = 0f;
                return;
            }
            // Hits with no positive damage leave the soldier untouched.
            if (damage <= 0) return;

            var switchMode = Utils.GetRandom(3);
            if (switchMode == 0) {
                MyObject.SwitchToObject("man_death_explo", true, _switchOffset, SwitchObjectKillModeEnum.None);
            } else {
                hittingObject.Velocity.Normalize();
                // The salto's horizontal direction follows the sign of the hitter's X velocity:
                // 100..600 that way, with a Y of -100..-600.
                TurnToSalto(new Vector2(Utils.GetRandom(100, 600, false) * (hittingObject.Velocity.X >= 0 ? 1 : -1), Utils.GetRandom(-100, -600, false)), true);
            }
        }
    }

    public class JetPackGun : BehaviorManJetPackBase {
        public override void Init() {
            base.Init();

            _shotData = GameCore.GetPartData("man_gun_shot");
        }
    }

    public class JetPackBazooka : BehaviorManJetPackBase {
        public override void Init() {
            base.Init();

            _shotData = GameCore.GetPartData("man_bazooka_missile");
            // Bazooka shots push the soldier back with twice the shot velocity; the gun keeps a
            // factor of 0 and has no recoil.
            _shotBackForceFactor = 2f;
        }
    }

}
