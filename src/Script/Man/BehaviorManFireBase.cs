/*
 * Drives a man who draws a weapon, aims his arm child at the nearest hero and fires bursts. It
 * runs as a small state machine: WeaponShow on the first update, Idle while aiming and waiting out
 * the fire delay, Fire once per shot, then Idle again or WeaponHide. Animation ends move the show
 * and hide states on, and the end of the hide animation swaps the object back to a plain 'man'.
 * Subclass Init must set _showHideAtlas, _shotData, _hideWeaponProbability and _jetpackId after
 * calling this Init, because the states read them.
 */
using System;
using SyreVel;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.Man
{
    /// <summary>
    /// BehaviorKillableMan
    /// </summary>
    public class BehaviorManFireBase : BehaviorKillableMan
    {
        /// <summary>
        /// The child named 'arm'. Every state and the kill handler use it, so the object must have
        /// one.
        /// </summary>
        protected GameObject _armObject;
        protected SpriteAtlas _showHideAtlas;
        protected SpriteAtlas _stanceAtlas;

        /// <summary>
        /// Aim angle toward the hero, as last computed by AimToHero and already mirrored for a
        /// flipped man.
        /// </summary>
        protected float _targetArmRotation;
        
        protected float _fireTimer;

        /// <summary>
        /// Shots still to fire after the current one; it drops below zero once the burst is done.
        /// </summary>
        protected int _burstCount;
        protected float _burstTimer;
        protected IntRange _burstCountRange;
        protected FloatRange _burstDelayRange;

        protected PartData _shotData;

        protected FloatRange _fireDelayRange;
        protected float _shotSpeed;

        protected int _hideWeaponProbability;
        protected string _jetpackId;

        public override void RegisterEvents()
        {
            base.RegisterEvents();

            MyObject.OnUpdate += Update;
            MyObject.OnKill += OnKill;
            MyObject.OnAnimEnd += OnAnimEnd;
        }

        public override void Init()
        {
            base.Init();

            _stanceAtlas = GameCore.GetSpriteAtlas("man_fire_stance");
            _armObject = MyObject.GetChildByIdFlat("arm");

            _shotSpeed = Param("shot_speed", 700f);
            _burstCountRange = ParamIntRange("burst", 0);
            // Both delays are read in milliseconds and stored in seconds, so 500 becomes 0.5.
            _burstDelayRange = ParamRange("burst_delay", 0f) / 1000f;// ms
            _fireDelayRange = ParamRange("fire_delay", 0f) / 1000f;// ms
        }

        /// <summary>
        /// Unlike the ground behavior, this always re-enters the state. Calling SetState(Fire)
        /// while firing therefore fires again, and each shot in a burst depends on that.
        /// </summary>
        protected override void SetState(ManStateEnum state, ManDirectionEnum direction)
        {
            base.SetState(state, direction);

            _state = state;

            switch(state)
            {
                case ManStateEnum.WeaponShow:
                    MyObject.SpriteRenderer.Atlas = _showHideAtlas;
                    MyObject.SpriteRenderer.ChangeAnim("show", 0.75f);
                    MyObject.SpriteRenderer.Animator.IsLooped = false;

                    // The arm starts pointing straight up (-90 degrees) and stays hidden until
                    // Idle.
                    _armObject.SetRotation(MathHelper.ToRadians(-90f));
                    _armObject.IsEnabled = false;
                    break;

                case ManStateEnum.WeaponHide:
                    MyObject.SpriteRenderer.Atlas = _showHideAtlas;
                    MyObject.SpriteRenderer.ChangeAnim("hide", 0.75f);
                    MyObject.SpriteRenderer.Animator.IsLooped = false;
                    _armObject.IsEnabled = false;
                    break;

                case ManStateEnum.Idle:
                    MyObject.SpriteRenderer.Atlas = _stanceAtlas;
                    MyObject.SpriteRenderer.ChangeAnim("idle", 0.5f);
                    _armObject.IsEnabled = true;
                    _armObject.SpriteRenderer.ChangeAnim("aim", 0.4f);
                    _fireTimer = _fireDelayRange.GetRandom();
                    // Entering Fire produces the first shot, so one is subtracted here. A burst of
                    // 3 gives three shots, and a burst of 0 still gives one.
                    _burstCount = _burstCountRange.GetRandom() - 1;
                    break;

                case ManStateEnum.Fire:
                    // Plays the fire animation once, over the arm's current animation duration.
                    _armObject.SpriteRenderer.ChangeAnim("fire", _armObject.CurrentState.AnimDuration);
                    _armObject.SpriteRenderer.Animator.IsLooped = false;

                    // The shot spawns 20 units ahead of the arm along its world rotation, one Z
                    // order behind the man, and flies at _shotSpeed along the same angle.
                    Vector2 velToAdd = Utils.GetVelocityVector2(20f, _armObject.WorldRotation);

                    GameObject newObject = MyObject.MyLayer.CreateObjectByPartData(_shotData, new Vector2(_armObject.WorldPosition.X, _armObject.WorldPosition.Y) + velToAdd, Vector2.One, _armObject.WorldRotation, MyObject.ZOrder - 1);

                    newObject.SetVelocity(Utils.GetVelocityVector2(_shotSpeed, _armObject.WorldRotation));

                    _burstTimer = _burstDelayRange.GetRandom();
                    break;
            }
        }

        /// <summary>
        /// Turns the arm toward the nearest hero at up to 5 radians per second, limited to ±120
        /// degrees, and faces the body toward the target's side. The target is negated when the
        /// man's X scale is negative, to match the mirrored arm. Returns the rotation actually
        /// applied; Update compares it with _targetArmRotation to tell whether the aim has caught
        /// up.
        /// </summary>
        private float AimToHero(float elapsedTime)
        {
            _targetArmRotation = _armObject.GetRotationToNearestHero();

            float nowRotation = _armObject.Rotation;

            if(MyObject.Scale.X < 0f)
            {
                _targetArmRotation *= -1f;
            }

            Utils.ChangeValueToTarget(ref nowRotation, _targetArmRotation, 5f * elapsedTime);

            if(nowRotation < MathHelper.ToRadians(-120f))
            {
                nowRotation = MathHelper.ToRadians(-120f);
            }
            else if (nowRotation > MathHelper.ToRadians(120f))
            {
                nowRotation = MathHelper.ToRadians(120f);
            }

            // A positive target with a positive arm angle faces East when unmirrored and West when
            // mirrored. A negative target gives the opposite sides.
            if (nowRotation > 0f && _targetArmRotation > 0f)
            {
                if (MyObject.Scale.X < 0f)
                {
                    SetDirection(ManDirectionEnum.West);
                }
                else
                {
                    SetDirection(ManDirectionEnum.East);
                }
            }
            else if(_targetArmRotation < 0f)
            {
                if (MyObject.Scale.X < 0f)
                {
                    SetDirection(ManDirectionEnum.East);
                }
                else
                {
                    SetDirection(ManDirectionEnum.West);
                }
            }

            _armObject.SetRotation(nowRotation);

            return nowRotation;
        }

        protected void OnAnimEnd()
        {
            switch (_state)
            {
                case ManStateEnum.WeaponShow:
                    // After the weapon is drawn, a roll of 0 swaps the man for the jetpack object,
                    // lifted 16 units. Otherwise he starts aiming.
                    if (Utils.GetRandom(5) == 0)
                    {
                        var jetObject = MyObject.SwitchToObject(_jetpackId, true, _switchOffset, SwitchObjectKillModeEnum.Destroy);
                        if (jetObject != null)
                            jetObject.Position.Y -= 16f;
                        return;
                    }
                    else
                    {
                        SetState(ManStateEnum.Idle, _direction);
                    }
                    break;

                case ManStateEnum.WeaponHide:
                    // Putting the weapon away replaces this object with a plain 'man'.
                    MyObject.SwitchToObject("man", true, _switchOffset, SwitchObjectKillModeEnum.Destroy);
                    break;
            }
        }

        protected override void Update(float elapsedTime)
        {
            // On the first update, facing comes from the placed object's flip and the man starts
            // drawing his weapon.
            if (!_isInitialized)
            {
                SetDirectionByFlip();
                SetState(ManStateEnum.WeaponShow, _direction);
                _isInitialized = true;
            }

            switch (_state)
            {
                case ManStateEnum.Idle:
                    _stateTimer -= elapsedTime;

                    float targetArmRotation = AimToHero(elapsedTime);

                    _fireTimer -= elapsedTime;

                    // Once the delay has passed, he fires only when the arm is within 1 radian of
                    // the target. Until then the timer stays expired, so he fires on the first
                    // aligned frame.
                    if (_fireTimer <= 0f)
                    {
                        if (Math.Abs(_targetArmRotation - targetArmRotation) < 1f)
                        {
                            SetState(ManStateEnum.Fire, _direction);
                        }
                    }
                    break;

                case ManStateEnum.Fire:
                    AimToHero(elapsedTime);

                    // When the burst delay runs out, either the next shot fires or the burst ends.
                    if (Utils.ChangeValueToTarget(ref _burstTimer, 0f, elapsedTime))
                    {
                        if (_burstCount-- <= 0)
                        {
                            // At the end of a burst, a roll below _hideWeaponProbability puts the
                            // weapon away. Otherwise a new Idle round starts with a fresh delay
                            // and burst.
                            if (Utils.GetRandom(99) < _hideWeaponProbability)
                            {
                                SetState(ManStateEnum.WeaponHide, _direction);
                                return;
                            }
                            else
                            {
                                SetState(ManStateEnum.Idle, _direction);
                            }
                        }
                        else
                        {
                            SetState(ManStateEnum.Fire, _direction);
                        }
                    }
                    break;
            }

        }

        protected void OnKill()
        {
            // The arm is destroyed together with the man.
            _armObject.Destroy();
        }
    }
}
