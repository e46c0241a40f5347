/*
 * Sets the object's z-order to $zorder (default 0) each time the timer fires, then runs the base
 * DoAction, which does nothing.
 */
using Microsoft.Xna.Framework;
using SyreVel;

namespace SyreVel.Script
{
    public class OnTimerZOrder: OnTimerBehavior
    {
        int _zorder;

        public override void Init()
        {
            base.Init();
            _zorder = ParamInt("zorder", 0);
        }

        protected override void DoAction()
        {
            MyObject.ZOrder = _zorder;
            base.DoAction();
        }

    }
}
