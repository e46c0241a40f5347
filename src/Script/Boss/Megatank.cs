/*
 * Drives a tank boss through three state machines updated every frame. The phase moves from Intro
 * to Basic to FlyingHeads, driven by timers, link events and part kills. The action cycles between
 * idling, opening and closing the head, and flying the heads. The move eases velocity toward a
 * target while the tank shuttles between screen X 600 and 1420. The class owns two head
 * controllers, forwards phase, state and updates to them, and drops each one once its object is
 * destroyed or killed. Init must run before RegisterEvents.
 */
using System;
using System.Linq;
using Spine;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script.Boss
{
    public class Megatank : BehaviorScript
    {
        /// <summary>
        /// Spine track used for the head open and close animations, separate from track 0 where
        /// Basic loops the run animation.
        /// </summary>
        private const int ANIM_TRACK_HEAD = 2;

        public int HeartKillCount;
        public int PartKillCount;

        MegatankPhaseEnum _phase;
        MegatankActionEnum _action;
        MegatankMoveEnum _move;
        float _targetVelocityX;
        /// <summary>
        /// Countdown for the current action; it is only decremented once the heads have been
        /// activated.
        /// </summary>
        float _stateTimer;
        float _moveTimer;
        /// <summary>
        /// Seconds left before HeadOpen may be chosen; Update counts it down only in the Basic
        /// phase.
        /// </summary>
        float _startHeadOpeningTimer;
        float _introTimer;

        MegatankHead _headFront;
        MegatankHead _headBack;

        GameObject _launcherObject;
        GameObject _frontGearObject;
        GameObject _wheelDustFrontObject;
        GameObject _wheelDustBackObject;
        GameObject _exhaustObject;
        GameObject _exhaustSmokeObject;
        GameObject _skullObject;
        GameObject _droneStarterObject;
        GameObject _doorObject;
        GameObject _frontTowerObject;
        GameObject _backTowerObject;

        bool _isActivated;
        bool _isSkullActivated;

        


        public Megatank() { }
        /// <summary>
        /// _launcherObject and _exhaustObject are dereferenced here, so Init must have looked them
        /// up first.
        /// </summary>
        public override void RegisterEvents()
        {
            MyObject.OnUpdate += Update;
            MyObject.OnSpineAnimEnd += OnSpineAnimEnd;
            MyObject.OnLink += OnLink;

            _launcherObject.OnReRegisterEvents += OnReRegisterEventsKillCounter;
            _exhaustObject.OnReRegisterEvents += OnReRegisterEventsKillCounter;

            _headFront?.RegisterEvents();
            _headBack?.RegisterEvents();
        }
        /// <summary>
        /// Subscribes the kill counter again each time a tracked part re-registers its events.
        /// </summary>
        public void OnReRegisterEventsKillCounter(GameObject go)
        {
            go.OnKill += RaisePartKillCount;
        }

        public void RaisePartKillCount()
        {
            PartKillCount++;
            // At exactly 2 kills, both remaining heads arm their side guns. At exactly 4 kills,
            // the boss enters FlyingHeads unless it is already there or in the Skull phase.
            if (PartKillCount == 2)
            {
                _headFront?.ActivateSideGun();
                _headBack?.ActivateSideGun();
            }
            if (PartKillCount == 4 && _phase != MegatankPhaseEnum.Skull && _phase != MegatankPhaseEnum.FlyingHeads)
                SetPhase(MegatankPhaseEnum.FlyingHeads);
        }

        /// <summary>
        /// SetAction and SetMove run before the lookups because their Idle and Left cases touch no
        /// child objects. SetPhase(Intro) runs last because it changes the tower and launcher part
        /// states and forwards to the heads, all of which are obtained just above.
        /// </summary>
        public override void Init()
        {
            SetAction(MegatankActionEnum.Idle);
            SetMove(MegatankMoveEnum.Left);
            // The parameter is in milliseconds, so the default of 3000 gives 3 seconds.
            _introTimer = Param("intro_timer", 3000f) / 1000f;
            _frontTowerObject = MyObject.GetChildByIdDeep("tower_front");
            _backTowerObject = MyObject.GetChildByIdDeep("tower_back");
            _launcherObject = MyObject.GetChildByIdDeep("launcher_front");
            _exhaustObject = MyObject.GetChildByIdDeep("ex");
            _exhaustSmokeObject = MyObject.GetChildByIdDeep("ex_smoke");
            _skullObject = MyObject.GetChildByIdDeep("megatank_skull");
            _droneStarterObject = MyObject.GetChildByIdDeep("drone_starter");
            _doorObject = MyObject.GetChildByIdDeep("door");
            _wheelDustFrontObject = MyObject.GetChildByIdDeep("wheel_dust_front");
            _wheelDustBackObject = MyObject.GetChildByIdDeep("wheel_dust_back");
            _frontGearObject = MyObject.GetChildByIdDeep("front_gear_coli");

            GameObject headObject = MyObject.GetChildByIdDeep("megatank_head_front");
            _headFront = new MegatankHeadFront(headObject, this);
            headObject = MyObject.GetChildByIdDeep("megatank_head_back");
            _headBack = new MegatankHeadBack(headObject, this);
            SetPhase(MegatankPhaseEnum.Intro);
        }

        private void OnLink(GameObject senderobject, string eventName, int value)
        {
            // Only link events from the tank's own object count; "end_intro" ends the intro before
            // _introTimer runs out.
            if (senderobject == MyObject)
            {
                if (Utils.Equals(eventName, "end_intro"))
                    SetPhase(MegatankPhaseEnum.Basic);
            }
        }
        private void SetPhase(MegatankPhaseEnum phase)
        {
            switch (phase)
            {
                case MegatankPhaseEnum.Intro:
                    // A huge value keeps HeadOpen from being chosen. Update does not count this
                    // timer down outside Basic anyway.
                    _startHeadOpeningTimer = 9999f;
                    _frontTowerObject.ChangePartStateToAll("inactive");
                    _backTowerObject.ChangePartStateToAll("inactive");
                    _launcherObject.ChangePartStateToAll("inactive");
                    break;
                case MegatankPhaseEnum.Basic:
                    _startHeadOpeningTimer = 10f;
                    MyObject.SetSpineAnimation(0, "run", true);
                    _frontTowerObject.ChangePartStateToAll("inactive");
                    _backTowerObject.ChangePartStateToAll("inactive");
                    if (_launcherObject.IsAlive)
                        _launcherObject.ChangePartStateToAll("idle");
                    break;
                case MegatankPhaseEnum.FlyingHeads:
                    _frontTowerObject.ChangePartState("activate");
                    _backTowerObject.ChangePartState("activate");
                    // _phase still holds the previous phase here, so the launcher is reset to idle
                    // only when entering from a phase other than FlyingHeads or Basic.
                    if (_launcherObject.IsAlive && _phase != MegatankPhaseEnum.FlyingHeads && _phase != MegatankPhaseEnum.Basic)
                        _launcherObject.ChangePartStateToAll("idle");
                    break;
            }
            
            _headFront?.SetPhase(phase);
            _headBack?.SetPhase(phase);
            // Assigned last so the checks above compare against the old phase.
            _phase = phase;
        }
        
        private void SetAction(MegatankActionEnum action)
        {
            _action = action;
            switch (_action)
            {
                case MegatankActionEnum.HeadFly:
                    _headFront?.SetState(MegatankHeadStateEnum.MoveOnScreen);
                    _headBack?.SetState(MegatankHeadStateEnum.MoveOnScreen);
                    break;
                case MegatankActionEnum.Idle:
                    // Idle waits a random 1 to 2 seconds before Update rolls the next action.
                    _stateTimer = Utils.GetRandom(1, 2, false);
                    break;
                case MegatankActionEnum.HeadOpen:
                    _stateTimer = Utils.GetRandom(2, 3, false);
                    MyObject.SetSpineAnimation(ANIM_TRACK_HEAD, "head_open", false);
                    _headFront?.SetMoveState(MegatankHeadMoveStateEnum.Open);
                    _headBack?.SetMoveState(MegatankHeadMoveStateEnum.Open);
                    // Drones are started only while the tank is right of X 960 on the virtual
                    // screen and the drone starter is still alive.
                    if (MyObject.VirtualScreenPosition.X > 960f && _droneStarterObject.IsAlive)
                        _droneStarterObject.ChangePartState("loop_1");
                    break;
                case MegatankActionEnum.HeadClose:
                    _stateTimer = Utils.GetRandom(2, 3, false);
                    MyObject.SetSpineAnimation(ANIM_TRACK_HEAD, "head_close", false);
                    _headFront?.SetMoveState(MegatankHeadMoveStateEnum.Close);
                    _headBack?.SetMoveState(MegatankHeadMoveStateEnum.Close);
                    _droneStarterObject.ChangePartState("inactive");
                    break;
            }
        }

        private void OnSpineAnimEnd(int trackIndex)
        {
            // Once the close animation on the head track finishes, the heads' move state returns
            // to None.
            if (trackIndex == ANIM_TRACK_HEAD && _action == MegatankActionEnum.HeadClose)
            {
                _headFront?.SetMoveState(MegatankHeadMoveStateEnum.None);
                _headBack?.SetMoveState(MegatankHeadMoveStateEnum.None);
            }
        }

        private void ActivateSkull()
        {
            // The flag stops Update from calling this again and stops the Idle action from rolling
            // new actions, so the boss stays Idle and moves Right.
            _isSkullActivated = true;
            _skullObject.ChangePartState("activate");
            _doorObject.ChangePartState("idle");
            _droneStarterObject.ChangePartState("inactive");
            SetAction(MegatankActionEnum.Idle);
            SetMove(MegatankMoveEnum.Right);
        }

        private void SetMove(MegatankMoveEnum move)
        {
            _move = move;
            switch (_move)
            {
                case MegatankMoveEnum.Stay:
                    // Stay and StayOnScreen match the layer's scroll speed; Stay also arms a 1.5
                    // to 3 second timer before the next move is chosen.
                    _targetVelocityX = MyLayer.ScrollSpeed.X;
                    _moveTimer = Utils.GetRandom(1.5f, 3f);
                    break;
                case MegatankMoveEnum.StayOnScreen:
                    _targetVelocityX = MyLayer.ScrollSpeed.X;
                    break;
                case MegatankMoveEnum.Left:
                    _targetVelocityX = 0f;
                    break;
                case MegatankMoveEnum.Right:
                    // Right adds 300 on top of the scroll speed, while Left targets 0.
                    _targetVelocityX = 300f + MyLayer.ScrollSpeed.X;
                    break;
            }
        }

        private void UpdateDust(float elapsedTime)
        {
            // Dust alpha grows with horizontal speed and caps at 120: a still tank gives 0, a
            // speed of 50 gives 60, and 100 or more gives 120. Both wheels share the front dust's
            // RGB.
            Microsoft.Xna.Framework.Color c = new Microsoft.Xna.Framework.Color(_wheelDustFrontObject.Color.R, _wheelDustFrontObject.Color.G,
                _wheelDustFrontObject.Color.B, (byte)Math.Min(Math.Abs(MyObject.Velocity.X) / 100f * 120f, 120));
            _wheelDustFrontObject.Color = c;
            _wheelDustBackObject.Color = c;
        }

        private void UpdateMove(float elapsedTime)
        {
            // Movement is left untouched while the object follows a path.
            if (MyObject.MyPath != null)
                return;

            _moveTimer -= elapsedTime;

            switch (_move)
            {
                case MegatankMoveEnum.Stay:
                    if (_moveTimer <= 0)
                    {
                        // When the Stay timer ends, the tank heads right if it is at or left of X
                        // 600 and left otherwise. Left and Right then run until X 600 or 1420
                        // before staying again.
                        if (MyObject.VirtualScreenPosition.X <= 600f)
                            SetMove(MegatankMoveEnum.Right);
                        else SetMove(MegatankMoveEnum.Left);
                    }
                    break;
                case MegatankMoveEnum.Left:
                    if (MyObject.VirtualScreenPosition.X <= 600f)
                        SetMove(MegatankMoveEnum.Stay);
                    break;
                case MegatankMoveEnum.Right:
                    if (MyObject.VirtualScreenPosition.X >= 1420f)
                        SetMove(MegatankMoveEnum.Stay);
                    break;
            }

            float v = MyObject.VelocityX;
            // Velocity moves toward the target by a step of 180 per second, and vertical velocity
            // is always set to 0.
            Utils.ChangeValueToTarget(ref v, _targetVelocityX, 180f * elapsedTime);
            MyObject.SetVelocity(v, 0f);
            // Smoke scale is 1 + clamp(|v| / 300, 0.5, 1.5), giving 1.5 at rest, 2 at 300 and 2.5
            // from 450 up.
            float exSmokeScale = 1 + MathHelper.Clamp(Math.Abs(v) / 300f, 0.5f, 1.5f);
            _exhaustSmokeObject.ChildObjectListFront?.ForEach(child => child.SetScale(exSmokeScale));
        }

        private void UpdateFrontHead(float elapsedTime)
        {
            _headFront.Update(elapsedTime);
        }

        protected void Update(float elapsedTime)
        {
            //Update move
            UpdateMove(elapsedTime);
            UpdateDust(elapsedTime);
            //Check heads
            if (_headFront != null)
                if (_headFront.MyObject.IsDestroyed || _headFront.MyObject.IsKilled)
                {
                    // A head whose object is destroyed or killed is destroyed and dropped. Later
                    // forwards skip null heads, and once both are gone the skull activates once.
                    _headFront.MyObject.Destroy();
                    _headFront = null;
                }

            if (_headBack != null)
                if (_headBack.MyObject.IsDestroyed || _headBack.MyObject.IsKilled)
                {
                    _headBack.MyObject.Destroy();
                    _headBack = null;
                }
            if (_headFront == null && _headBack == null && !_isSkullActivated)
                ActivateSkull();

            // Action timers run only after activation, which happens once MyObject.Timer reaches 2
            // and wakes both heads.
            if (_isActivated)
                _stateTimer -= elapsedTime;
            else if (MyObject.Timer >= 2f)
            {
                _headFront?.Activate();
                _headBack?.Activate();
                _isActivated = true;
            }

            if (_headFront != null)
                UpdateFrontHead(elapsedTime);
            _headBack?.Update(elapsedTime);


            switch (_phase)
            {
                case MegatankPhaseEnum.Intro:
                    _introTimer -= elapsedTime;
                    if (_introTimer <= 0f)
                        SetPhase(MegatankPhaseEnum.Basic);
                    break;
                case MegatankPhaseEnum.Basic:
                    _startHeadOpeningTimer -= elapsedTime;
                    break;
            }

            //Update state.

            switch (_action)
            {
                case MegatankActionEnum.HeadFly:
                    // Switches to StayOnScreen when the front head is preparing to land, or when
                    // the back head is preparing to land or gone.
                    if ((_headFront != null && _headFront.MoveState == MegatankHeadMoveStateEnum.LandPrepare) ||
                        (_headBack == null || _headBack.MoveState == MegatankHeadMoveStateEnum.LandPrepare))
                    {
                        SetMove(MegatankMoveEnum.StayOnScreen);
                    }
                    // When every remaining head is in LandPrepare and on position, the heads are
                    // told to Land. The break defers the landed check to the next frame.
                    if ((_headBack == null || (_headBack.MoveState == MegatankHeadMoveStateEnum.LandPrepare && _headBack.IsOnPosition)) &&
                        (_headFront == null || (_headFront.IsOnPosition && _headFront.MoveState == MegatankHeadMoveStateEnum.LandPrepare)))
                    {
                        _headFront?.SetMoveState(MegatankHeadMoveStateEnum.Land);
                        _headBack?.SetMoveState(MegatankHeadMoveStateEnum.Land);
                        break;
                    }

                    // Once every remaining head has landed on position, the cycle ends: the heads
                    // go Idle and the tank Stays with _moveTimer at 0, so the next UpdateMove
                    // picks Left or Right at once.
                    if ((_headBack == null || (_headBack.MoveState == MegatankHeadMoveStateEnum.Land && _headBack.IsOnPosition)) &&
                        (_headFront == null || (_headFront.MoveState == MegatankHeadMoveStateEnum.Land && _headFront.IsOnPosition)))
                    {
                        _headFront?.SetState(MegatankHeadStateEnum.Idle);
                        _headBack?.SetState(MegatankHeadStateEnum.Idle);
                        SetAction(MegatankActionEnum.Idle);
                        SetMove(MegatankMoveEnum.Stay);
                        _moveTimer = 0f;
                    }
                    break;
                case MegatankActionEnum.Idle:
                    if (_stateTimer <= 0f && !_isSkullActivated)
                    {
                        // Only results 0 and 1 are handled. If the chosen branch's condition
                        // fails, the action stays Idle with an expired timer, so a new roll
                        // happens next frame.
                        switch (Utils.GetRandom(1))
                        {
                            case 0:
                                if (_phase == MegatankPhaseEnum.FlyingHeads && !_isSkullActivated)
                                    SetAction(MegatankActionEnum.HeadFly);
                                return;
                            case 1:
                                if (_startHeadOpeningTimer <= 0)
                                    SetAction(MegatankActionEnum.HeadOpen);
                                return;
                        }
                    }
                    break;
                case MegatankActionEnum.HeadOpen:
                    // Head open and head close each last their random 2 to 3 second timer before
                    // moving on.
                    if (_stateTimer <= 0)
                        SetAction(MegatankActionEnum.HeadClose);
                    break;
                case MegatankActionEnum.HeadClose:
                    if (_stateTimer <= 0)
                        SetAction(MegatankActionEnum.Idle);
                    break;
            }
        }
    }
}
