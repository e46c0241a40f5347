/*
 * Two OnHitBehavior actions that act on a set of parts chosen by
 * ExitStateBehavior.GetExitPartList. OnHitExit moves the parts to a randomly picked exit state,
 * and OnHitKillPart kills them. Both check in order: the whole object through its main part when
 * the flag is set, else the listed parts, else just this object.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace SyreVel.Script
{
    public class OnHitExit : OnHitBehavior
    {
        protected bool _bExitStateToAll;
        protected List<GameObject> _exitPartListAll;

        public override void Init()
        {
            base.Init();

            // The out flag and the list are filled by the same call, driven by exit_all and
            // root_mode.
            _exitPartListAll = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, ParamInt("root_mode", 1));
        }

        protected override void DoAction(GameObject hittingObject)
        {
            // A new random pick is made on each action, so repeated actions can use different
            // states.
            string exitState = ParamRandomString("exit_state");
            if (exitState != null)
            {
                if (_bExitStateToAll)
                {
                    MyObject.GetMainPart().ChangePartStateToAll(exitState);
                }
                else
                {
                    if (_exitPartListAll == null)
                    {
                        MyObject.ChangePartState(exitState);
                    }
                    else
                    {
                        foreach( GameObject go in _exitPartListAll)
                        {
                            go.ChangePartState(exitState);
                        }
                    }
                }
            }
            else
            {
                // Without an exit_state, the hit only logs.
                LogErr("Undefined $exit_state");
            }
        }
    }

    public class OnHitKillPart : OnHitBehavior
    {
        protected bool _bExitStateToAll;
        protected List<GameObject> _exitPartListAll;

        public override void Init()
        {
            base.Init();

            // This variant passes main_mode rather than root_mode as the mode argument.
            _exitPartListAll = ExitStateBehavior.GetExitPartList(ParamStringArray("exit_all"), MyObject, out _bExitStateToAll, ParamInt("main_mode", 1));
            
        }

        protected override void DoAction(GameObject hittingObject)
        {
            
            if (_bExitStateToAll)
            {
                MyObject.GetMainPart().Kill();
            }
            else
            {
                if (_exitPartListAll == null)
                {
                    MyObject.Kill();
                }
                else
                {
                    foreach (GameObject go in _exitPartListAll)
                    {
                        go.Kill();
                    }
                }
            }            
        }
    }
}
