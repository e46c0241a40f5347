/*
 * Parachuting soldier scripts that share their death handling. Immortal soldiers ignore shock hits
 * and have hit damage zeroed. Otherwise a shock, or a hit with positive damage, either switches to
 * an explosion (one in three) or saltos. ParachuteOpen falls and, once descending, opens its
 * canopy and switches to "man_parachute". FallToJetpack switches to "man_jetpack_gun" once
 * descending. Parachute sways and, on landing, switches to "man" and drops its canopy as a
 * separate object.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.Man {
    public class BehaviorManParachuteBase : BehaviorManBase {
        public override void RegisterEvents() {
            MyObject.OnShockHit += OnShockHit;
            MyObject.OnHitBegin += OnHitBegin;
        }

        /// <summary>
        /// Virtual so Parachute can add dropping its canopy; the one-in-three explosion switch uses
        /// kill mode None.
        /// </summary>
        protected virtual void KillMe(Vector2 physForce) {
            var switchMode = Utils.GetRandom(3);
            if (switchMode == 0) {
                MyObject.SwitchToObject("man_death_explo", true, _switchOffset, SwitchObjectKillModeEnum.None);
            } else {
                TurnToSalto(
                    physForce,
                    true);
            }
        }

        protected void OnShockHit(DamageTypeEnum damageType, Vector2 physForce, GameObject hittingObject) {
            if (_isImmortal) return;

            // get salto force
            var strength = Math.Max(Math.Abs(physForce.X), Math.Abs(physForce.Y));
            if (strength > 1000) {
                strength = 1000;
            }

            KillMe(Utils.GetRandomVector2(physForce.X / 4f, -strength / 2f, physForce.X, -strength));
            // Shock hits always end with Kill after KillMe, whereas OnHitBegin relies on KillMe
            // alone.
            MyObject.Kill();
        }

        protected void OnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject) {
            if (_isImmortal) {
                damage = 0;
                return;
            }
            if (damage <= 0) return;

            // For example, a hitter moving right sends the soldier 100..600 to the right with a Y
            // of -100..-600.
            KillMe(new Vector2(Utils.GetRandom(100, 600, false) * (hittingObject.Velocity.X >= 0 ? 1 : -1), Utils.GetRandom(-100, -600, false)));
        }
    }

    public class ParachuteOpen : BehaviorManParachuteBase {
        public override void RegisterEvents() {
            base.RegisterEvents();

            MyObject.OnUpdate += OnUpdate;
            MyObject.OnAnimEnd += OnAnimEnd;
        }

        public override void Init() {
            base.Init();

            SetState(ManStateEnum.Fall, _direction);
            // This delay counts down only while the soldier descends, which is also when
            // immortality ends.
            _stateTimer = Utils.GetRandom(0.4f, 0.6f);
            SetImmortal(true);
        }

        protected override void SetState(ManStateEnum state, ManDirectionEnum direction) {
            base.SetState(state, direction);
            _state = state;
        }

        protected void OnAnimEnd() {
            if (_state == ManStateEnum.ParachuteOpen) {
                // The switch offset is (0, -70). The new object keeps 80% of the X velocity and a
                // third of the Y velocity, and ?. skips this when no object is returned.
                _switchOffset = new Vector2(0, -70);
                MyObject.SwitchToObject("man_parachute", true, _switchOffset, SwitchObjectKillModeEnum.Destroy)?.SetVelocity(
                    MyObject.VelocityX * 0.8f,
                    MyObject.VelocityY / 3f);
            }
        }

        protected void OnUpdate(float elapsedTime) {
            if (!_isInitialized) {
                SetDirectionByFlip();
                _isInitialized = true;
            }

            if (_state == ManStateEnum.Fall) {
                // A Y velocity of 0 or more marks the descent.
                if (MyObject.VelocityY >= 0) {
                    _stateTimer -= elapsedTime;
                    SetImmortal(false);
                }

                if (_stateTimer < 0f) {
                    // Leaving Fall stops this block. The non-looping "open" animation then leads
                    // OnAnimEnd to do the switch while the state is ParachuteOpen.
                    SetState(ManStateEnum.ParachuteOpen, _direction);
                    MyObject.SpriteRenderer.ChangeAnim("open", 0.4f);
                    MyObject.PlaySound("man_para_open_0");
                    MyObject.SpriteRenderer.Animator.IsLooped = false;
                }
            }
        }
    }

    public class FallToJetpack : BehaviorManParachuteBase {
        public override void RegisterEvents() {
            base.RegisterEvents();

            MyObject.OnUpdate += OnUpdate;
        }

        public override void Init() {
            base.Init();

            SetState(ManStateEnum.Fall, _direction);
            SetImmortal(true);
        }

        protected override void SetState(ManStateEnum state, ManDirectionEnum direction) {
            base.SetState(state, direction);
            _state = state;
        }

        protected void OnUpdate(float elapsedTime) {
            if (!_isInitialized) {
                SetDirectionByFlip();
                _isInitialized = true;
            }

            if (_state == ManStateEnum.Fall) {
                if (MyObject.VelocityY >= 0) {
                    // The switch happens on the first update with non-negative Y velocity, keeping
                    // 80% of both velocity components.
                    MyObject.SwitchToObject("man_jetpack_gun", true, _switchOffset, SwitchObjectKillModeEnum.Destroy)?.SetVelocity(
                        MyObject.VelocityX * 0.8f,
                        MyObject.VelocityY * 0.8f);
                }
            }
        }
    }

    public class Parachute : BehaviorManParachuteBase {
        float _currRotation;

        public override void RegisterEvents() {
            base.RegisterEvents();

            MyObject.OnUpdate += OnUpdate;
            MyObject.OnCollision += OnCollision;
            // The starting world rotation that OnUpdate eases back to 0.
            _currRotation = MyObject.WorldRotation;
        }

        public override void Init() {
            base.Init();

            SetDirectionByFlip();
            // This offset is the reverse of ParachuteOpen's (0, -70).
            _switchOffset = new Vector2(0, 70);
        }

        protected void OnUpdate(float elapsedTime) {
            if (!_isInitialized) {
                _isInitialized = true;
            }

            // rotation
            if (Utils.ChangeValueToTarget(ref _currRotation, 0f, 2f * elapsedTime)) {
                _stateTimer += elapsedTime;
                MyObject.SetRotation((float)(Math.Sin(_stateTimer * 5) * Math.PI / 30d));
            } else {
                MyObject.SetRotation(_currRotation);
            }

            // A Y velocity of exactly 0 counts as landed.
            if (MyObject.VelocityY == 0) {
                MyObject.SwitchToObject("man", true, _switchOffset, SwitchObjectKillModeEnum.Destroy);
                DropParachute();
            }
        }

        protected void DropParachute() {
            var parachuteObject = MyObject.MyLayer.CreateObjectByPartData("man_parachute_drop", MyObject.WorldPosition, MyObject.WorldScale, MyObject.Rotation, MyObject.ZOrder - 1, true);
            // The canopy keeps 80% of the X velocity, and its Y velocity is capped at 90.
            parachuteObject.SetVelocity(MyObject.Velocity.X * 0.8f, Math.Min(90, MyObject.VelocityY));
            parachuteObject.RotationSpeed = Utils.GetRandom(-0.5f, 0.5f);
        }

        protected void OnCollision(GameObject shotObject, GameObject targetObject, Vector2 contactPoint, Vector2 normal) {
            var rotation = Utils.GetRotationFromZero(normal);
            // Only contacts whose normal, as measured by GetRotationFromZero, lies strictly
            // between -1 and 1 rad trigger landing.
            if (rotation > -1f && rotation < 1f) {
                MyObject.SwitchToObject("man", true, _switchOffset, SwitchObjectKillModeEnum.Destroy);
                DropParachute();
            }            
        }

        protected override void KillMe(Vector2 physForce) {
            base.KillMe(physForce);
            DropParachute();
        }
    }

}
