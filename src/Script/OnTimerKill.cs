/*
 * Kills the object, or its main part when $main is set, each time the timer fires. $main is read
 * again on every call.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
    public class OnTimerKill: OnTimerBehavior
    {
        protected override void DoAction()
        {
            if (ParamBool("main", false))
            {
                MyObject.GetMainPart().Kill();
            }
            else
            {
                MyObject.Kill();
            }
        }
    }
}
