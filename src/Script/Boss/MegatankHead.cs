/*
 * Base for a head of the Megatank boss: it holds the head's object, its owning Megatank and its
 * heart child, and runs a move state machine that lifts the head off its parent, flies it across
 * the screen and brings it back down onto the parent. SetState picks the high-level mode:
 * MoveOnScreen starts the move sequence and Idle resets it. Update advances UpdateMove each frame,
 * but only after Activate and only when elapsed time is nonzero. Subclasses supply SetPhase and
 * extend SetMoveState and UpdateMove with their own parts, screen targets and drift.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SyreVel.JnG;


namespace SyreVel.Script.Boss
{
    public abstract class MegatankHead
    {
        public GameObject MyObject;
        public Megatank MyMegatank;

        public MegatankHeadMoveStateEnum MoveState { get; private set; }

        public bool IsOnPosition;

        protected GameObject _heartObject;
        protected float _moveTimer;
        protected MegatankHeadStateEnum _state;
        protected Vector2 _targetPosition;
        protected Vector2 _currentWorldPosition;
        protected float _moveSpeed = 300f;
        protected MegatankPhaseEnum _phase;

        protected bool _isActivated;
        protected GameObject _sideGunObject;

        /// <summary>
        /// Captured in the constructor so that the None move state can reattach the head after
        /// Start has detached it.
        /// </summary>
        private Transformation _parentTrasformation;

        public MegatankHead(GameObject go, Megatank megatank)
        {
            MyObject = go;
            MyMegatank = megatank;
            _heartObject = go.GetChildByIdDeep("heart");
            _parentTrasformation = MyObject.ParentTransformation;
        }

        public virtual void RegisterEvents() {}

        public virtual void Activate()
        {
            _isActivated = true;
        }

        public virtual void ActivateSideGun()
        {
            _sideGunObject.ChangePartState("activate");
        }

        public virtual void SetMoveState(MegatankHeadMoveStateEnum moveState)
        {
            MoveState = moveState;
            // Every move-state change clears IsOnPosition, so it reads true only after the current
            // landing state has reached its target.
            IsOnPosition = false;
            switch(MoveState)
            {
                case MegatankHeadMoveStateEnum.None:
                    if (MyObject.ParentTransformation != _parentTrasformation)
                        MyObject.ChangeParentTransformation(_parentTrasformation);
                break;
                case MegatankHeadMoveStateEnum.StartPrepare:
                    // StartPrepare lasts 0.75 s, after which UpdateMove switches to Start.
                    _moveTimer = 0.75f;
                break;
                case MegatankHeadMoveStateEnum.Start:
                    // Detaching leaves the head with no parent transformation; its world position
                    // is captured next and from then on UpdateMove drives it directly.
                    if(MyObject.ParentTransformation != null)
                        MyObject.ChangeParentTransformation(null);
                    
                    _currentWorldPosition = MyObject.WorldPosition;
                    // The rise target is 300 units away along negative Y, e.g. a head at (800,
                    // 600) heads for (800, 300).
                    _targetPosition = _currentWorldPosition + new Vector2(0f, -300f);
                break;
                case MegatankHeadMoveStateEnum.MoveWait:
                    // MoveWait lasts at most 1 s, and UpdateMove ends it early once the head's
                    // virtual screen X is 200 or less.
                    _moveTimer = 1f;
                break;
            }
        }

        public virtual void SetState(MegatankHeadStateEnum state)
        {
            _state = state;
            switch(_state)
            {
                case MegatankHeadStateEnum.Idle:
                    // Idle returns the head to None, which reattaches it. MoveOnScreen starts the
                    // sequence only from None, so repeating it mid-flight does not restart the
                    // flight.
                    if (MoveState != MegatankHeadMoveStateEnum.None)
                        SetMoveState(MegatankHeadMoveStateEnum.None);
                break;

                case MegatankHeadStateEnum.MoveOnScreen:
                    if (MoveState == MegatankHeadMoveStateEnum.None)
                        SetMoveState(MegatankHeadMoveStateEnum.StartPrepare);
                break;
            }
        }


        public virtual void UpdateMove(float elapsedTime)
        {
            // The timer counts down in every move state, but only StartPrepare and MoveWait read
            // it.
            _moveTimer -= elapsedTime;
            switch(MoveState)
            {
                case MegatankHeadMoveStateEnum.StartPrepare:
                    if (_moveTimer <= 0f)
                        SetMoveState(MegatankHeadMoveStateEnum.Start);
                break;

                case MegatankHeadMoveStateEnum.Start:
                    // Speed eases with distance at 20 plus the distance capped at 300, so a head
                    // 300 or more away moves at 320 per second and one 10 away moves at 30.
                    _moveSpeed = 20f + Math.Min(300f, (_currentWorldPosition - _targetPosition).Length());
                    if(Utils.ChangeValueToTarget(ref _currentWorldPosition, _targetPosition, _moveSpeed * elapsedTime))
                        SetMoveState(MegatankHeadMoveStateEnum.MoveWait);
                   
                    MyObject.SetPosition(_currentWorldPosition);
                break;

                case MegatankHeadMoveStateEnum.MoveWait:
                     if (_moveTimer <= 0f || MyObject.VirtualScreenPosition.X <= 200f)
                        SetMoveState(MegatankHeadMoveStateEnum.MoveToScreenX);
                    MyObject.SetPosition(_currentWorldPosition);
                break;

                case MegatankHeadMoveStateEnum.MoveToScreenX:
                    // Only the X of the subclass's screen target is converted to the current
                    // layer; the Y component is taken from _targetPosition unchanged.
                    Vector2 worldPosition = MyObject.MyLayer.MyLevel.Camera.ScreenPosToCurrentLayer(_targetPosition);
                    if(Utils.ChangeValueToTarget(ref _currentWorldPosition, new Vector2(worldPosition.X, _targetPosition.Y), _moveSpeed * elapsedTime))
                        SetMoveState(MegatankHeadMoveStateEnum.LandPrepare);
                    
                    MyObject.SetPosition(_currentWorldPosition);
                break;

                 case MegatankHeadMoveStateEnum.LandPrepare:
                    // The approach point is 200 units above the parent's current world position
                    // and is recomputed each frame, so it follows the moving parent; the
                    // scroll-speed step is also passed to ChangeValueToTarget.
                    _targetPosition = new Vector2(MyObject.ParentObject.WorldPosition.X, MyObject.ParentObject.WorldPosition.Y - 200f);
                    _moveSpeed = 20f + Math.Min(300f, (_currentWorldPosition - _targetPosition).Length());
                    Utils.ChangeValueToTarget(ref _currentWorldPosition, _targetPosition, _moveSpeed * elapsedTime, MyObject.MyLayer.MyLevel.ScrollSpeed  * elapsedTime);
                    // Within 1 unit the head counts as on position, and IsOnPosition stays true
                    // until the next SetMoveState.
                    if( (_currentWorldPosition - _targetPosition).Length() < 1f)
                    {
                        MyObject.SetPosition(_targetPosition);
                        IsOnPosition = true;
                    }
                    
                    MyObject.SetPosition(_currentWorldPosition);
                break;

                case MegatankHeadMoveStateEnum.Land:
                    // The final landing aims at the parent's world position itself and snaps onto
                    // it once within 1 unit.
                    _targetPosition = new Vector2(MyObject.ParentObject.WorldPosition.X, MyObject.ParentObject.WorldPosition.Y);
                    _moveSpeed = 20f + Math.Min(300f, (_currentWorldPosition - _targetPosition).Length());
                    Utils.ChangeValueToTarget(ref _currentWorldPosition, _targetPosition, _moveSpeed * elapsedTime, MyObject.MyLayer.MyLevel.ScrollSpeed  * elapsedTime);
                    if( (_currentWorldPosition - _targetPosition).Length() < 1f)
                    {
                        MyObject.SetPosition(_targetPosition);
                        IsOnPosition = true;
                    }
                    else
                    {
                        MyObject.SetPosition(_currentWorldPosition);
                    }
                break;
            }
        }

        public abstract void SetPhase(MegatankPhaseEnum phase);

        public virtual void Update(float elapsedTime)
        {
            // Nothing moves while elapsed time is zero or before Activate, and only the
            // MoveOnScreen state drives movement.
            if(elapsedTime == 0f || !_isActivated)
                return;

            switch(_state)
            {
                case MegatankHeadStateEnum.MoveOnScreen:
                    UpdateMove(elapsedTime);
                break;
            }
        }
    }
}
