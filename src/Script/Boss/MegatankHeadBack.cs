/*
 * Back head of the Megatank: it finds its minigun, side gun and launcher children, reports minigun
 * and launcher re-registration to the Megatank's kill counter, and switches these parts and the
 * heart between part states as the boss phase and the head's move state change. It also sets its
 * own screen target for the cross-screen move, adds a drift while waiting and ramps its speed
 * during the cross.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;


namespace SyreVel.Script.Boss
{
    public class MegatankHeadBack : MegatankHead
    {
        private GameObject _miniGunObject;
        private GameObject _launcherObject;

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            // Kill counting lives in the Megatank; this head only forwards the re-registration
            // events of its two weapons.
            _miniGunObject.OnReRegisterEvents += MyMegatank.OnReRegisterEventsKillCounter;
            _launcherObject.OnReRegisterEvents += MyMegatank.OnReRegisterEventsKillCounter;
        }

        public MegatankHeadBack(GameObject go, Megatank megatank) : base(go, megatank)
        {
            _miniGunObject = MyObject.GetChildByIdDeep("minigun");
            // The side gun fills the base class field that ActivateSideGun uses.
            _sideGunObject = MyObject.GetChildByIdDeep("side_gun");
            _launcherObject = MyObject.GetChildByIdDeep("launcher");
            
        }


        /// <summary>
        /// The branches compare against _phase, which is the phase being left and is stored only at
        /// the end. Entering Basic from Intro wakes the launcher; entering Basic from any other
        /// phase turns off the side gun and, if alive, the minigun.
        /// </summary>
        public override void SetPhase(MegatankPhaseEnum phase)
        {
            switch(phase)
            {
                case MegatankPhaseEnum.Intro:
                    _sideGunObject.ChangePartStateToAll("inactive");
                    _miniGunObject.ChangePartStateToAll("inactive");
                    _launcherObject.ChangePartStateToAll("inactive");
                    _heartObject.ChangePartStateToAll("inactive");
                break;

                case MegatankPhaseEnum.Basic:
                    if(_phase != MegatankPhaseEnum.Intro)
                    {
                        _sideGunObject.ChangePartStateToAll("inactive");
                        if(_miniGunObject.IsAlive)
                            _miniGunObject.ChangePartStateToAll("inactive");
                    }
                    if(_phase == MegatankPhaseEnum.Intro)
                    {
                        if(_launcherObject.IsAlive)
                            _launcherObject.ChangePartStateToAll("idle");
                    }
                break;

                // FlyingHeads follows the same rules as Basic except that the side gun is left as
                // it is.
                case MegatankPhaseEnum.FlyingHeads:
                    if(_phase == MegatankPhaseEnum.Intro)
                    {
                        if(_launcherObject.IsAlive)
                            _launcherObject.ChangePartStateToAll("idle");
                    }
                    
                    if(_phase != MegatankPhaseEnum.Intro)
                    {
                        if(_miniGunObject.IsAlive)
                            _miniGunObject.ChangePartStateToAll("inactive");
                    }
                break;
            }
            _phase = phase;
        }

        public override void Activate()
        {
            base.Activate();
        }

       

        public override void SetMoveState(MegatankHeadMoveStateEnum moveState)
        {
            base.SetMoveState(moveState);
            switch(MoveState)
            {
                case MegatankHeadMoveStateEnum.None:
                    _heartObject.ChangePartStateToAll("inactive");
                break;

                case MegatankHeadMoveStateEnum.Open:
                    _heartObject.ChangePartStateToAll("idle");
                break;

                case MegatankHeadMoveStateEnum.Start:
                    _heartObject.ChangePartStateToAll("idle");
                break;

                case MegatankHeadMoveStateEnum.MoveToScreenX:
                   // The cross-screen target is screen X 1700, 200 units above the parent's world
                   // Y; the base class converts only the X from screen space.
                   _targetPosition = new Vector2(1700f, MyObject.ParentObject.WorldPosition.Y - 200f);
                break;

                case MegatankHeadMoveStateEnum.MoveWait:
                    // While waiting before the cross, a living minigun is set to idle, and on Land
                    // it is deactivated.
                    if(_miniGunObject.IsAlive)
                        _miniGunObject.ChangePartStateToAll("idle");
                break;

                case MegatankHeadMoveStateEnum.Land:
                    if(_miniGunObject.IsAlive)
                        _miniGunObject.ChangePartStateToAll("deactivate");
                break;
            }
        }

        public override void UpdateMove(float elapsedTime)
        {
            base.UpdateMove(elapsedTime);

            switch(MoveState)
            {
                case MegatankHeadMoveStateEnum.MoveWait:
                    // The 50 units per second drift toward positive X is added after the base step
                    // has already placed the object, so it shows from the next frame.
                    _currentWorldPosition.X += 50f * elapsedTime;
                break;

                case MegatankHeadMoveStateEnum.MoveToScreenX:
                    // Ramps the speed toward 400 at 200 per second after the base step has moved,
                    // so the change affects the next frame; e.g. starting from 20 it takes 1.9 s
                    // to reach 400.
                    Utils.ChangeValueToTarget(ref _moveSpeed, 400f, 200f * elapsedTime);
                break;
            }
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
        }
    }
}
