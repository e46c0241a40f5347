/*
 * Front head of the Megatank: it finds its side laser, two turrets, bfg, side gun and plate
 * children, reports the weapons' re-registration to the Megatank's kill counter, and counts turret
 * kills to lift the plate's immortality. Phase changes switch the parts between inactive and idle.
 * Move-state changes toggle the heart, spawn a start child and set the cross-screen target, and
 * while moving the head drifts toward negative X and ramps its speed.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;


namespace SyreVel.Script.Boss
{
    public class MegatankHeadFront : MegatankHead
    {
        private GameObject _sideLaserObject;
        private GameObject _topTurretObject;
        private GameObject _bottomTurretObject;
        private GameObject _bfgObject;
        private GameObject _plateObject;


        private int _turretKillCount;

        public override void RegisterEvents()
        {
            base.RegisterEvents();
            _sideLaserObject.OnReRegisterEvents += MyMegatank.OnReRegisterEventsKillCounter;
            _topTurretObject.OnReRegisterEvents += MyMegatank.OnReRegisterEventsKillCounter;
            _bottomTurretObject.OnReRegisterEvents += MyMegatank.OnReRegisterEventsKillCounter;
            _bfgObject.OnReRegisterEvents += MyMegatank.OnReRegisterEventsKillCounter;
        
            // Each turret re-registration attaches the kill handler to the object passed in, so
            // the count follows the turret objects as they are re-registered.
            _topTurretObject.OnReRegisterEvents += OnReregisterTurret;
            _bottomTurretObject.OnReRegisterEvents += OnReregisterTurret;
        }

        public void OnReregisterTurret(GameObject go)
        {
            go.OnKill += RaiseTurretKillCount;
        }

        /// <summary>
        /// The plate becomes vulnerable once the count exceeds 1, that is on the second turret
        /// kill, and later kills leave it vulnerable.
        /// </summary>
        private void RaiseTurretKillCount()
        {
            _turretKillCount ++;
            if(_turretKillCount > 1)
                _plateObject.IsImmortal = false;
        }

        public MegatankHeadFront(GameObject go, Megatank megatank) : base(go, megatank)
        {
            _sideLaserObject = MyObject.GetChildByIdDeep("side_laser");
            _topTurretObject = MyObject.GetChildByIdDeep("turret_ft");
            _bottomTurretObject = MyObject.GetChildByIdDeep("turret_fb");
            _bfgObject = MyObject.GetChildByIdDeep("bfg");
            _sideGunObject = MyObject.GetChildByIdDeep("side_gun");
            _plateObject = MyObject.GetChildByIdDeep("hfplate");
            // The plate starts immortal and stays so until RaiseTurretKillCount clears the flag.
            _plateObject.IsImmortal = true;
        }


        /// <summary>
        /// No branch checks the previous _phase. Basic and FlyingHeads both set every living weapon
        /// to idle, and only Basic also switches the side gun to inactive.
        /// </summary>
        public override void SetPhase(MegatankPhaseEnum phase)
        {
            switch(phase)
            {
                case MegatankPhaseEnum.Intro:
                    _sideLaserObject.ChangePartStateToAll("inactive");
                    _topTurretObject.ChangePartStateToAll("inactive");
                    _bottomTurretObject.ChangePartStateToAll("inactive");
                    _bfgObject.ChangePartStateToAll("inactive");
                    _sideGunObject.ChangePartStateToAll("inactive");
                    _heartObject.ChangePartStateToAll("inactive");
                break;

                case MegatankPhaseEnum.Basic:
                    // IsAlive checks limit the idle switch to parts that are still alive.
                    if(_sideLaserObject.IsAlive)
                        _sideLaserObject.ChangePartStateToAll("idle");
                    
                    if(_topTurretObject.IsAlive)
                        _topTurretObject.ChangePartStateToAll("idle");

                    if(_bottomTurretObject.IsAlive)
                        _bottomTurretObject.ChangePartStateToAll("idle");
                    
                    if(_bfgObject.IsAlive)
                        _bfgObject.ChangePartStateToAll("idle");
                    
                    _sideGunObject.ChangePartStateToAll("inactive");
                break;

                case MegatankPhaseEnum.FlyingHeads:
                    if(_sideLaserObject.IsAlive)
                        _sideLaserObject.ChangePartStateToAll("idle");
                    
                    if(_topTurretObject.IsAlive)
                        _topTurretObject.ChangePartStateToAll("idle");

                    if(_bottomTurretObject.IsAlive)
                        _bottomTurretObject.ChangePartStateToAll("idle");
                    
                    if(_bfgObject.IsAlive)
                        _bfgObject.ChangePartStateToAll("idle");
                break;
            }
            _phase = phase;
        }

        public override void Activate()
        {
            base.Activate();
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
        }

        public override void SetMoveState(MegatankHeadMoveStateEnum moveState)
        {
            base.SetMoveState(moveState);
            switch(MoveState)
            {
                case MegatankHeadMoveStateEnum.None:
                    _heartObject.ChangePartStateToAll("inactive");
                break;

                case MegatankHeadMoveStateEnum.StartPrepare:
                    // Spawns a child from the megatank_head_start part data at local offset (-20,
                    // 140) and keeps no reference to it.
                    GameObject heartStartObject = MyObject.CreateChildByPartData("megatank_head_start", false);
                    heartStartObject.SetPosition(-20f, 140f);
                break;

                case MegatankHeadMoveStateEnum.Start:
                    _heartObject.ChangePartStateToAll("idle");
                break;

                case MegatankHeadMoveStateEnum.MoveToScreenX:
                    // The cross-screen target is screen X 1500, 500 units above the parent's world
                    // Y, which is higher than the back head's 200.
                    _targetPosition = new Vector2(1500f, MyObject.ParentObject.WorldPosition.Y - 500f);
                break;
            }
        }

        public override void UpdateMove(float elapsedTime)
        {
            base.UpdateMove(elapsedTime);
             switch(MoveState)
            {
                case MegatankHeadMoveStateEnum.MoveWait:
                    // Drifts at 50 units per second toward negative X, the opposite way to the
                    // back head, after the base step has placed the object.
                    _currentWorldPosition.X -=  50f * elapsedTime;
                break;

                case MegatankHeadMoveStateEnum.MoveToScreenX:
                    // Uses the same ramp toward 400 at 200 per second as the back head.
                    Utils.ChangeValueToTarget(ref _moveSpeed, 400f, 200f * elapsedTime);
                    
                break;
            }
        }
    }
}
