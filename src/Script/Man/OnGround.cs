/*
 * Drives a man on the ground through idle, walk, run, command, jump and fall states, chosen by
 * timers and random rolls. On the first frame, Update picks the starting state. Each frame it
 * checks vertical speed for jump and fall, may swap the man for a bazooka or gun user once the
 * state timer has expired, then runs the per-state update and the base speed clamp. Collisions end
 * a jump or turn a fall into an impact object, and block links from the main part turn the man
 * around.
 */
using System;
using Microsoft.Xna.Framework;

namespace SyreVel.Script.Man
{
    /// <summary>
    /// BehaviorKillableMan
    /// </summary>
    public class OnGround : BehaviorKillableMan
    {
        /// <summary>
        /// Set from the 'start_state' parameter. Values other than 1-3 leave it at its default.
        /// </summary>
        private ManStateEnum _startState;
        private bool _no_weapons;
        /// <summary>
        /// Y velocity at or above which the man counts as falling. The default is 450.
        /// </summary>
        protected float _fall_speed;
        /// <summary>
        /// Y velocity at or above which he counts as jumping. It is also the limit for the landing
        /// bounce.
        /// </summary>
        protected float _jump_speed = 200f;

        public override void Init()
        {
            base.Init();

            // The horizontal speed at spawn becomes the X bound that the jump and fall states
            // keep.
            _maxSpeed.X = Math.Abs(MyObject.Velocity.X);

            _fall_speed = Param("fall_speed", 450f);
            
            //Start State
            switch (ParamInt("start_state", 0))
            {
                case 1: _startState = ManStateEnum.Walk; break;
                case 2: _startState = ManStateEnum.Run; break;
                case 3: _startState = ManStateEnum.Jump; break;
            }

            _no_weapons = ParamBool("no_weapons", false);
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();

            MyObject.OnUpdate += Update;
            MyObject.OnCollision += OnCollision;
            MyObject.OnAnimEnd += OnAnimEnd;
            
            MyObject.GetMainPart().OnLink += OnLink;
        }

        /// <summary>
        /// A state is re-entered only when it changes. Requesting the same state again applies only
        /// the new facing and keeps the timer and animation. So a Walk-to-Walk roll turns him
        /// without resetting the expired timer, and he rolls again next frame.
        /// </summary>
        protected override void SetState(ManStateEnum state, ManDirectionEnum direction)
        {
            base.SetState(state, direction);

            if (_state != state)
            {
                _state = state;

                switch (_state)
                {
                    case ManStateEnum.Idle:
                        MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_idle");
                        MyObject.SpriteRenderer.ChangeAnim("idle", Utils.GetRandom(0.4f,0.7f));
                        // Idle stops horizontal motion, and its X bound of 0 keeps the clamp
                        // holding him still.
                        MyObject.SetVelocity(0f, MyObject.VelocityY);
                        _stateTimer = Utils.GetRandom(0.75f, 3f);
                        _maxSpeed = new Vector2(0f, 999f);
                        break;

                    case ManStateEnum.Walk:
                        MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_walk");
                        MyObject.SpriteRenderer.ChangeAnim("walk", 0.4f);
                        _stateTimer = Utils.GetRandom(1.75f, 3f);
                        _maxSpeed = new Vector2(80f, 999f);
                        break;

                    case ManStateEnum.Run:
                        MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_run");
                        MyObject.SpriteRenderer.ChangeAnim("run", 0.5f);
                        _stateTimer = Utils.GetRandom(1.75f, 3f);
                        _maxSpeed = new Vector2(200f, 999f);
                        break;

                    case ManStateEnum.Command:
                        MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_command_gogo");
                        MyObject.SpriteRenderer.ChangeAnim("command", 0.5f);
                        // A long timer; Command normally ends through OnAnimEnd.
                        _stateTimer = 10f;
                        _maxSpeed = new Vector2(0f, 999f);
                        MyObject.PlaySound("man_command_" + Utils.GetRandom(3));
                        break;

                    case ManStateEnum.Jump:
                        MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_jump");
                        MyObject.SpriteRenderer.ChangeAnim("jump", 0.4f);
                        _maxSpeed = new Vector2(_maxSpeed.X, 999f);
                        break;

                    case ManStateEnum.Fall:
                        MyObject.SpriteRenderer.Atlas = GameCore.GetSpriteAtlas("man_fall");
                        MyObject.SpriteRenderer.ChangeAnim("fall", 0.4f);
                        _maxSpeed = new Vector2(_maxSpeed.X, 999f);
                        MyObject.PlaySound("man_fall_" + Utils.GetRandom(4));
                        // A falling man no longer reacts to animation ends.
                        MyObject.OnAnimEnd -= OnAnimEnd;
                        break;

                }
            }
        }

        private void UpdateIdle(float elapsedTime)
        {
            if (_stateTimer <= 0f)
            {
                // Results 0 and 1 pick Run and Command; any other result walks.
                switch(Utils.GetRandom(3))
                {
                    case 0: SetState(ManStateEnum.Run, GetRandomDirection()); break;
                    case 1: SetState(ManStateEnum.Command, GetRandomDirection()); break;
                    default: SetState(ManStateEnum.Walk, GetRandomDirection()); break;
                }
            }
        }

        private void UpdateWalk(float elapsedTime)
        {
            if (_stateTimer <= 0f)
            {
                switch (Utils.GetRandom(3))
                {
                    case 0: SetState(ManStateEnum.Idle, _direction); break;
                    case 1: SetState(ManStateEnum.Walk, GetRandomDirection()); break;
                    case 2: SetState(ManStateEnum.Run, GetRandomDirection()); break;
                    case 3: SetState(ManStateEnum.Command, GetRandomDirection()); break;
                }
            }

            // Walking pushes with 500 against an X bound of 80. Results outside 0-3 keep him
            // walking with the timer still expired.
            ApplyDirectionForceX(500f);
        }

        private void UpdateRun(float elapsedTime)
        {
            if (_stateTimer <= 0f)
            {
                switch (Utils.GetRandom(3))
                {
                    case 0: SetState(ManStateEnum.Idle, _direction); break;
                    case 1: SetState(ManStateEnum.Walk, _direction); break;
                    case 2: SetState(ManStateEnum.Run, GetRandomDirection()); break;
                    case 3: SetState(ManStateEnum.Command, GetRandomDirection()); break;
                }
            }

            // Running pushes with 1500 against an X bound of 200.
            ApplyDirectionForceX(1500f);
        }

        protected void OnAnimEnd()
        {
            if (_state == ManStateEnum.Command)
            {
                int r = Utils.GetRandom(5);

                if (r == 0)
                {
                    // Clearing the state forces SetState to re-enter Command, which replays its
                    // animation, timer and sound.
                    _state = ManStateEnum.Undefined;
                    SetState(ManStateEnum.Command, _direction);
                }
                else
                {
                    SetState(ManStateEnum.Run, _direction);
                }
            }
        }

        private void OnLink(GameObject senderobject, string eventName, int value)
        {
            // Block links turn the man around only when he faces the blocked side.
            if (Utils.Equals(eventName, "block_west"))
            {
                if (_direction == ManDirectionEnum.West)
                {
                    SwitchDirection();
                    return;
                }
            }
            else if (Utils.Equals(eventName, "block_east"))
            {
                if (_direction == ManDirectionEnum.East)
                {
                    SwitchDirection();
                }
            }
        }

        protected override void Update(float elapsedTime)
        {
            // The timer runs down before anything else, even on the first frame.
            _stateTimer -= elapsedTime;

            if (!_isInitialized)
            {
                //Random start state
                if (_startState == ManStateEnum.Undefined)
                {
                    // Without a start state, he begins walking or running in a random direction.
                    switch (Utils.GetRandom(1))
                    {
                        case 0: SetState(ManStateEnum.Walk, GetRandomDirection()); break;
                        case 1: SetState(ManStateEnum.Run, GetRandomDirection()); break;
                    }
                }
                else
                {
                    SetDirectionByFlip();
                    SetState(_startState, _direction);
                }

                _isInitialized = true;
            }
            
            // With the defaults, a Y velocity of 300 starts Jump and 460 starts Fall. A fall never
            // drops back to a jump.
            if (_state != ManStateEnum.Fall && MyObject.VelocityY >= _fall_speed)
            {
                SetState(ManStateEnum.Fall, _direction);
            }
            else if(_state != ManStateEnum.Jump && _state != ManStateEnum.Fall && MyObject.VelocityY >= _jump_speed)
            {
                SetState(ManStateEnum.Jump, _direction);
            }

            // While the state timer is expired in a ground state, a roll of 0 or 1 swaps him for a
            // bazooka or gun user and ends this update. Other results carry on.
            if (!_no_weapons && _stateTimer < 0f)
            {
                if (_state == ManStateEnum.Walk || _state == ManStateEnum.Run || _state == ManStateEnum.Idle)
                {
                    switch (Utils.GetRandom(6))
                    {
                        case 0: MyObject.SwitchToObject("man_bazooka", true, _switchOffset, SwitchObjectKillModeEnum.Destroy); return;
                        case 1: MyObject.SwitchToObject("man_gun", true, _switchOffset, SwitchObjectKillModeEnum.Destroy); return;
                    }
                }
            }

            // Jump and Fall have no per-frame logic and end through OnCollision.
            switch (_state)
            {
                case ManStateEnum.Idle: UpdateIdle(elapsedTime); break;
                case ManStateEnum.Walk: UpdateWalk(elapsedTime); break;
                case ManStateEnum.Run: UpdateRun(elapsedTime); break;
                    //Jump and fall on next update to set default states.
            }

            base.Update(elapsedTime);
        }

        /// <summary>
        /// Landing from a jump goes to Walk or Run. If he is still moving at jump speed or more, Y
        /// velocity is cut to half of it (100 with the default). A collision while falling replaces
        /// him with an impact object.
        /// </summary>
        public void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
        {
            switch (_state)
            {
                case ManStateEnum.Jump:
                    switch (Utils.GetRandom(1))
                    {
                        case 0: SetState(ManStateEnum.Walk, _direction); break;
                        case 1: SetState(ManStateEnum.Run, _direction); break;
                    }

                    //Bounce inverted velocity Y
                    if (MyObject.VelocityY >= _jump_speed)
                    {
                        MyObject.VelocityY = _jump_speed/2f;
                    }
                    break;

                case ManStateEnum.Fall:
                    MyObject.SwitchToObject("man_impact", true, _switchOffset);
                    break;
            }
        }
    }
}
